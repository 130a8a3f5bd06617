using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using log4net;

using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

namespace obletec.DocumentRecognition.InvoiceRecognition
{
    /// <summary>
    /// The date matching that InvoiceDate and DueDate share; they differ only in their labels.
    /// </summary>
    internal static class DateRecognition
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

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

        internal static List<DateRecognitionResult> GetData(StringBuilder sb, bool withLabel, List<string> labelPatterns)
        {
            HashSet<DateRecognitionResult> dates = new HashSet<DateRecognitionResult>();

            try
            {
                foreach (RegexDateInfo dateInfo in _DatePatterns)
                {
                    foreach ((var m, string filterExp) in LabelPatternMatcher.GetMatches(sb, withLabel, labelPatterns, dateInfo.Pattern))
                    {
                        DateRecognitionResult tmpDate = new DateRecognitionResult(m.Groups["DATE"].Value, dateInfo.DatePatternInfo, filterExp);

                        log.Info($"Match found: {tmpDate}");
                        dates.Add(tmpDate);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);

                throw;
            }

            // Dates that could not be read, or lie in a later year, come last.
            return dates.OrderBy(i => i.IsCrappy).ToList();
        }
    }
}
