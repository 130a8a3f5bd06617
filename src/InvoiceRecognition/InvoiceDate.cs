using System.Collections.Generic;
using System.Text;

using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

namespace obletec.DocumentRecognition.InvoiceRecognition
{
    public static class InvoiceDate
    {
        /// <summary>
        /// "Datum" and "Date" count only as words of their own, so "Fälligkeitsdatum" and "Due date"
        /// are left to DueDate.
        /// </summary>
        private static readonly List<string> _InvoiceDateLabelPattern = new List<string>()
        {
            @"(?i)Rechnungsdatum(?-i)\s*:?\s*",
            @"(?i)Rechnungs-Datum(?-i)\s*:?\s*",
            @"(?i)Belegdatum(?-i)\s*:?\s*",
            @"\bDatum\s*:?\s*",
            @"(?i)Invoice\s+date(?-i)\s*:?\s*",
            @"(?i)Date\s+of\s+invoice(?-i)\s*:?\s*",
            @"(?<!Due\s)\bDate\s*:?\s*"
        };

        public static List<DateRecognitionResult> GetData(StringBuilder sb) => GetData(sb, true);

        public static List<DateRecognitionResult> GetData(StringBuilder sb, bool withLabel) => DateRecognition.GetData(sb, withLabel, _InvoiceDateLabelPattern);
    }
}
