/*
 * Finds SWIFT/BIC-style codes in text, one line at a time. With labels on, each known label prefix
 * such as "SWIFT:" or "BIC" is joined to the shared code pattern, and every combination is run
 * against every line. With labels off, only the bare code pattern is run. Matches are gathered in
 * a set, and the list is returned ordered by IsCrappy. Any exception is logged and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using log4net;

using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;


namespace obletec.DocumentRecognition.InvoiceRecognition
{
    public static class SWIFT
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Four letters, two letters, two letters or digits, then an optional three letters or
        /// digits, with whitespace allowed between the parts. For example, "ABCD EF 12 X9Z" is
        /// captured whole in the SWIFT group.
        /// </summary>
        private static readonly string _SWIFTPattern = @"(?<SWIFT>([A-Z]){4}\s*([A-Z]){2}\s*([0-9A-Z]){2}\s*([0-9A-Z]{3})?)";
        /// <summary>
        /// Each label is used as a separate prefix. The first one uses a negative lookahead, so
        /// plain "SWIFT" is matched only when "Code" in any case does not follow it.
        /// </summary>
        private static readonly List<string> _SWIFTLabelPattern = new List<string>() { @"SWIFT\s*(?!(?i)Code(?-i))", @"SWIFT\s*:\s*", @"SWIFT\s*-\s*(?i)Code(?-i)\s*", @"SWIFT\s*-\s*(?i)Code(?-i)\s*:\s*", @"SWIFT\s*(?i)Code(?-i)\s*", @"SWIFT\s*(?i)Code(?-i)\s*:\s*", @"BIC\s*", @"BIC\s*:\s*", @"SWIFT\.(?i)Code(?-i)\s*:\s*" };


        public static List<SWIFTRecognitionResult> GetData(StringBuilder sb) => GetData(sb, true);

        public static List<SWIFTRecognitionResult> GetData(StringBuilder sb, bool withLabel)
        {
            // A HashSet drops any result that compares equal to one already added.
            HashSet<SWIFTRecognitionResult> results = new HashSet<SWIFTRecognitionResult>();

            try
            {
                log.Debug("Trying to get SWIFT Codes");

                string pdfText = sb.ToString();
                List<string> filterExpressions = new List<string>();

                if (withLabel)
                {
                    foreach (string f in _SWIFTLabelPattern)
                    {
                        filterExpressions.Add($"{f}{_SWIFTPattern}");
                    }
                }
                else
                {
                    filterExpressions.Add(_SWIFTPattern);
                }

                // The text is split on CR, LF and the platform newline, and empty pieces are
                // removed, so a code can never be matched across a line break.
                foreach (string pdfLine in pdfText.Split(new string[] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    foreach (string filterExp in filterExpressions)
                    {
                        foreach (Match m in Regex.Matches(pdfLine, filterExp))
                        {
                            // The stored value is only the trimmed SWIFT group, without the label.
                            // The pattern that matched is stored with it.
                            SWIFTRecognitionResult swiftResult = new SWIFTRecognitionResult(m.Groups["SWIFT"].Value.Trim(), filterExp);

                            log.Info($"Match found: {swiftResult}");
                            results.Add(swiftResult);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);

                throw;
            }

            // OrderBy on a bool puts false before true, so results whose IsCrappy is false come
            // first.
            return results.OrderBy(i => i.IsCrappy).ToList();
        }
    }
}
