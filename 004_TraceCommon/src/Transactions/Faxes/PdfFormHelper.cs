/*
 * Finds ABCpdf form fields by a partial name match that ignores case, and sets their values. Both
 * setters swallow every exception, so a missing field or a failed write leaves the document
 * unchanged without any signal.
 */
using System.Data;
using System.Linq;
using WebSupergoo.ABCpdf12;
using WebSupergoo.ABCpdf12.Objects;

namespace Trace.Common.Transactions.Faxes
{
    public static class PdfFormHelper
    {
        public static void SetFormFieldValue(ref Doc doc, string fieldname, string fieldvalue)
        {
            try
            {
                var cfield = GetFormField(doc, fieldname);
                // When no field matches, nothing is written.
                if (cfield != null)
                {
                    cfield.Focus();
                    cfield.Value = fieldvalue;
                }
            }
            catch { }
        }

        public static void SetFormFieldValue(ref Doc doc, DataColumn column)
        {
            // A null column is ignored. A table with no rows throws on Rows[0], and the catch
            // swallows it.
            if (column == null) return;

            try
            {
                var cfield = GetFormField(doc, column.ColumnName);
                if(cfield != null)
                {
                    cfield.Focus();
                    // Uses the cell value from the first row of the column's table.
                    cfield.Value = System.Convert.ToString(column.Table.Rows[0][column]);
                }
            }
            catch { }
        }

        public static Field GetFormField(Doc doc, string fieldname)
        {
            // Returns the first field name, in GetFieldNames order, that contains fieldname
            // ignoring case. "FaxTo" can therefore match "FaxToLocation" if that name comes first.
            // A null fieldname throws.
            string field = doc.Form.GetFieldNames().FirstOrDefault(x => x.ToUpperInvariant().Contains(fieldname.ToUpperInvariant()));
            if (!string.IsNullOrWhiteSpace(field))
            {
                return doc.Form[field];
            }
            else
            {
                return null;
            }
        }
    }
}
