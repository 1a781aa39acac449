/*
 * Row shape that Dapper fills from the mapping procedure by matching column names to properties.
 */
namespace Trace.Common.AutomatedDocumentIndexing
{
    public class DocumentTypeMapping
    {
        public int DocumentIndexingDocumentTypeMappingID { get; set; }
        public string ClassifierName { get; set; }
        public string TraceName { get; set; }
    }
}
