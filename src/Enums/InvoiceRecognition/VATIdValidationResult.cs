/*
 * Validation state of a VAT id; every VATIdRecognitionResult starts as NotVerified.
 */
namespace obletec.DocumentRecognition.Enums.InvoiceRecognition
{
    public enum VATIdValidationResult
    {
        NotVerified,
        Invalid,
        Valid
    }
}
