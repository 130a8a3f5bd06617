/*
 * One header column: its caption, its inferred value type, its character range in the header line
 * and its zero-based position among the columns.
 */
using obletec.DocumentRecognition.Enums.InvoiceRecognition.TableExtraction;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition.TableExtraction
{
    public class TableHeaderColumn
    {
        public string Caption { get; set; }
        public ColumnValueType ColumnType { get; set; }
        public int StartPosition { get; set; }
        public int EndPosition { get; set; }
        public int ColumnIndex { get; set; }
    }
}
