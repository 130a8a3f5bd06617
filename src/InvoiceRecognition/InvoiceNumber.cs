using System.Collections.Generic;
using System.Text;

using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

namespace obletec.DocumentRecognition.InvoiceRecognition
{
    public static class InvoiceNumber
    {
        /// <summary>
        /// Letters and digits, joined by "-", "/" or ".", holding at least one digit and ending in a
        /// letter or digit, so "RE-2024-0815" matches and a plain word does not.
        /// </summary>
        private static readonly string _InvoiceNumberPattern = @"(?<INVOICENUMBER>(?=[0-9A-Za-z\-/\.]*[0-9])[0-9A-Za-z]([0-9A-Za-z\-/\.]*[0-9A-Za-z])?)";

        private static readonly List<string> _InvoiceNumberLabelPattern = new List<string>()
        {
            @"(?i)Rechnungsnummer(?-i)\s*:?\s*",
            @"(?i)Rechnungs-?Nr\.?(?-i)\s*:?\s*",
            @"(?i)Rechnung\s+Nr\.?(?-i)\s*:?\s*",
            @"(?i)Beleg-?Nr\.?(?-i)\s*:?\s*",
            @"(?i)Belegnummer(?-i)\s*:?\s*",
            @"(?i)Invoice\s*(No\.?|Number|Nr\.?|#)(?-i)\s*:?\s*"
        };

        public static List<TextRecognitionResult> GetData(StringBuilder sb) => GetData(sb, true);

        public static List<TextRecognitionResult> GetData(StringBuilder sb, bool withLabel)
        {
            return LabelPatternMatcher.GetData(sb, withLabel, _InvoiceNumberLabelPattern, _InvoiceNumberPattern,
                (m, filterExp) => new TextRecognitionResult(m.Groups["INVOICENUMBER"].Value, filterExp, false));
        }
    }
}
