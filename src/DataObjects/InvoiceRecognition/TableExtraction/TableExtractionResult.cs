/*
 * Pairs key-value text, built up in a StringBuilder, with the list of item tables found.
 */
using System.Collections.Generic;
using System.Text;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition.TableExtraction
{
    public class TableExtractionResult
    {
        public StringBuilder KeyValuePairs { get; set; }
        public List<InvoicePositionTable> DataTableList { get; set; }
    }
}
