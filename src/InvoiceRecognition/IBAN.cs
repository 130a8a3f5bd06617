using System.Collections.Generic;
using System.Text;

using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

namespace obletec.DocumentRecognition.InvoiceRecognition
{
    public static class IBAN
    {
        /// <summary>
        /// Two letters of country, two check digits, then the account in blocks of four that may be
        /// split by single spaces, ending in a block of one to four, so "DE89 3704 0044 0532 0130 00"
        /// matches.
        /// </summary>
        private static readonly string _IBANPattern = @"(?<IBAN>[A-Z]{2}[0-9]{2}\s?([0-9A-Z]{4}\s?){2,7}[0-9A-Z]{1,4})";

        private static readonly List<string> _IBANLabelPattern = new List<string>() { @"IBAN\s*", @"IBAN\s*:\s*", @"IBAN\s*-?\s*Nr\.?\s*", @"IBAN\s*-?\s*Nr\.?\s*:\s*", @"(?i)IBAN-Code(?-i)\s*:?\s*" };

        public static List<IBANRecognitionResult> GetData(StringBuilder sb) => GetData(sb, true);

        /// <summary>
        /// The value is kept without the spaces that split its blocks; valid IBANs come first.
        /// </summary>
        public static List<IBANRecognitionResult> GetData(StringBuilder sb, bool withLabel)
        {
            return LabelPatternMatcher.GetData(sb, withLabel, _IBANLabelPattern, _IBANPattern,
                (m, filterExp) => new IBANRecognitionResult(m.Groups["IBAN"].Value.Replace(" ", "").Trim(), filterExp));
        }
    }
}
