using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using log4net;

using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

namespace obletec.DocumentRecognition.InvoiceRecognition
{
    public static class IBAN
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Two letters of country, two check digits, then the account in blocks of four that may be
        /// split by single spaces, ending in a block of one to four, so "DE89 3704 0044 0532 0130 00"
        /// matches.
        /// </summary>
        private static readonly string _IBANPattern = @"(?<IBAN>[A-Z]{2}[0-9]{2}\s?([0-9A-Z]{4}\s?){2,7}[0-9A-Z]{1,4})";

        private static readonly List<string> _IBANLabelPattern = new List<string>() { @"IBAN\s*", @"IBAN\s*:\s*", @"IBAN\s*-?\s*Nr\.?\s*", @"IBAN\s*-?\s*Nr\.?\s*:\s*", @"(?i)IBAN-Code(?-i)\s*:?\s*" };

        public static List<IBANRecognitionResult> GetData(StringBuilder sb) => GetData(sb, true);

        public static List<IBANRecognitionResult> GetData(StringBuilder sb, bool withLabel)
        {
            HashSet<IBANRecognitionResult> lines = new HashSet<IBANRecognitionResult>();

            try
            {
                log.Debug("Trying to get IBANs");

                foreach ((var m, string filterExp) in LabelPatternMatcher.GetMatches(sb, withLabel, _IBANLabelPattern, _IBANPattern))
                {
                    // The value is kept without the spaces that split its blocks.
                    IBANRecognitionResult tmpIban = new IBANRecognitionResult(m.Groups["IBAN"].Value.Replace(" ", "").Trim(), filterExp);

                    log.Info($"Match found: {tmpIban}");
                    lines.Add(tmpIban);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);

                throw;
            }

            // Valid IBANs first.
            return lines.OrderBy(i => i.IsCrappy).ToList();
        }
    }
}
