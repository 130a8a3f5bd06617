/*
 * Value type that GetColumnValueType assigns to a header column from its caption.
 */
namespace obletec.DocumentRecognition.Enums.InvoiceRecognition.TableExtraction
{
    public enum ColumnValueType
    {
        Number, String, Price
    }
}
