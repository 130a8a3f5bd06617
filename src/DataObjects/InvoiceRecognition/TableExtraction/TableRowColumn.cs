/*
 * One cell of a row line: its trimmed text and its character range.
 */
namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition.TableExtraction
{
    public class TableRowColumn
    {
        public string Value { get; set; }
        public int StartPosition { get; set; }
        public int EndPosition { get; set; }
    }
}
