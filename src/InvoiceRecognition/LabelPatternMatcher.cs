using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using log4net;

using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

namespace obletec.DocumentRecognition.InvoiceRecognition
{
    /// <summary>
    /// The matching the label recognizers share: every label pattern is put in front of the value
    /// pattern (without labels the value pattern stands alone) and matched line by line, so a label
    /// and its value must stand on the same line.
    /// </summary>
    internal static class LabelPatternMatcher
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each match becomes a result together with the expression that matched it; a result found
        /// through several expressions is kept once, and results not marked IsCrappy come first.
        /// </summary>
        internal static List<T> GetData<T>(StringBuilder sb, bool withLabel, List<string> labelPatterns, string valuePattern, Func<Match, string, T> toResult) where T : BaseRecognitionResult
        {
            HashSet<T> results = new HashSet<T>();

            try
            {
                List<string> filterExpressions = withLabel ? labelPatterns.Select(label => $"{label}{valuePattern}").ToList() : new List<string> { valuePattern };

                foreach (string line in sb.ToString().Split(new string[] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    foreach (string filterExp in filterExpressions)
                    {
                        foreach (Match m in Regex.Matches(line, filterExp))
                        {
                            T result = toResult(m, filterExp);

                            log.Info($"Match found: {result}");
                            results.Add(result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);

                throw;
            }

            return results.OrderBy(i => i.IsCrappy).ToList();
        }
    }
}
