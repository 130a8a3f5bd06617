/*
 * Overall outcome of a recognition job: no text, error or completed.
 */
namespace obletec.DocumentRecognition.Enums.InvoiceRecognition
{
    public enum ResultState
    {
        NoText,
        Error,
        Completed
    }
}
