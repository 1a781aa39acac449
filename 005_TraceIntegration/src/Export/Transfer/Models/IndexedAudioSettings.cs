/*
 * Holds the queue entry, output path, stylesheet, tag-file name, patient transaction XML and
 * exported item file name for an indexed audio export, as plain properties with no logic.
 */
using Trace.Integration.Export.Admin.Profiles;
using Trace.Integration.Export.Transfer.DataAccess;

namespace Trace.Integration.Export.Transfer.Models
{
    class IndexedAudioSettings
    {
        public TransferQueue transferQueue { get; set; }
        public int transferQueueId { get; set; }
        public string outputPath { get; set; }
        public string styleSheetPath { get; set; }
        public string selectedStyleSheetName { get; set; }
        public string tagFileName { get; set; }
        public System.Xml.XmlDocument transactionPatient { get; set; }
        public string exportedItemFileName { get; set; }
    }
}
