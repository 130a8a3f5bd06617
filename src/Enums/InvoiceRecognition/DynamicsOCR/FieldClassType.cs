/*
 * Field classes a FieldRequestItem can name, from invoice number and dates to bank and tax ids,
 * plus Custom.
 */
namespace obletec.DocumentRecognition.Enums.InvoiceRecognition.DynamicsOCR
{
    public enum FieldClassType
    {
        InvoiceNumber,
        InvoiceDate,
        InvoiceTotal,
        DueDate,
        VATId,
        IBAN,
        SWIFT,
        ValueAddedTax,
        Custom
    }
}
