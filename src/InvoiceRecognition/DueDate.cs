/*
 * Reads due dates from text: each label below is put in front of the date patterns shared with
 * InvoiceDate, so a label and its date must stand on one line.
 */
using System.Collections.Generic;
using System.Text;

using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

namespace obletec.DocumentRecognition.InvoiceRecognition
{
    public static class DueDate
    {
        private static readonly List<string> _DueDateLabelPattern = new List<string>()
        {
            @"(?i)Fällig\s+(am|bis)(?-i)\s*:?\s*",
            @"(?i)Fälligkeitsdatum(?-i)\s*:?\s*",
            @"(?i)Fälligkeit(?-i)\s*:?\s*",
            @"(?i)Zahlbar\s+bis(?-i)\s*:?\s*",
            @"(?i)Zahlungsziel(?-i)\s*:?\s*",
            @"(?i)Due\s+date(?-i)\s*:?\s*",
            @"(?i)Payable\s+by(?-i)\s*:?\s*",
            @"(?i)Payment\s+due(?-i)\s*:?\s*"
        };

        public static List<DateRecognitionResult> GetData(StringBuilder sb) => GetData(sb, true);

        /// <summary>
        /// With withLabel false the labels are dropped and every date on any line is returned,
        /// invoice dates included.
        /// </summary>
        public static List<DateRecognitionResult> GetData(StringBuilder sb, bool withLabel) => DateRecognition.GetData(sb, withLabel, _DueDateLabelPattern);
    }
}
