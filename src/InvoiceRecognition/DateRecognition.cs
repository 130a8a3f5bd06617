using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

namespace obletec.DocumentRecognition.InvoiceRecognition
{
    /// <summary>
    /// The date matching that InvoiceDate and DueDate share; they differ only in their labels.
    /// </summary>
    internal static class DateRecognition
    {
        /// <summary>
        /// Each date pattern with the format and culture that read what it matches: "05.03.2024",
        /// "March 5, 2024" and "05/03/2024".
        /// </summary>
        private static readonly List<RegexDateInfo> _DatePatterns = new List<RegexDateInfo>()
        {
            new RegexDateInfo(@"(?<DATE>[0-9]{2}\.[0-9]{2}\.[0-9]{4})", new DatePatternInfo { DateFormat = "dd.MM.yyyy", CultureInfo = new CultureInfo("de-DE") }),
            new RegexDateInfo(@"(?<DATE>[A-Z][a-z]+\s[0-9]{1,2},\s[0-9]{4})", new DatePatternInfo { DateFormat = "MMMM d, yyyy", CultureInfo = new CultureInfo("en-US") }),
            new RegexDateInfo(@"(?<DATE>[0-9]{2}/[0-9]{2}/[0-9]{4})", new DatePatternInfo { DateFormat = "dd/MM/yyyy", CultureInfo = new CultureInfo("en-GB") })
        };

        /// <summary>
        /// Dates that could not be read, or lie in a later year, come last.
        /// </summary>
        internal static List<DateRecognitionResult> GetData(StringBuilder sb, bool withLabel, List<string> labelPatterns)
        {
            return _DatePatterns
                .SelectMany(dateInfo => LabelPatternMatcher.GetData(sb, withLabel, labelPatterns, dateInfo.Pattern,
                    (m, filterExp) => new DateRecognitionResult(m.Groups["DATE"].Value, dateInfo.DatePatternInfo, filterExp)))
                .Distinct().OrderBy(i => i.IsCrappy).ToList();
        }
    }
}
