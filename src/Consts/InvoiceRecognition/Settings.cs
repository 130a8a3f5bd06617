/*
 * Holds the target date format: two-digit day and month, four-digit year, separated by dots.
 */
namespace obletec.DocumentRecognition.Consts.InvoiceRecognition
{
    public static class Settings
    {
        public static readonly string DateTimeTargetFormat = "dd.MM.yyyy";
    }
}
