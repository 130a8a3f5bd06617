using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace obletec.DocumentRecognition.InvoiceRecognition
{
    /// <summary>
    /// The matching the label recognizers share: every label pattern is put in front of the value
    /// pattern (without labels the value pattern stands alone) and matched line by line, so a label
    /// and its value must stand on the same line.
    /// </summary>
    internal static class LabelPatternMatcher
    {
        internal static IEnumerable<(Match Match, string Pattern)> GetMatches(StringBuilder sb, bool withLabel, List<string> labelPatterns, string valuePattern)
        {
            List<string> filterExpressions = withLabel ? labelPatterns.Select(label => $"{label}{valuePattern}").ToList() : new List<string> { valuePattern };

            foreach (string line in sb.ToString().Split(new string[] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                foreach (string filterExp in filterExpressions)
                {
                    foreach (Match m in Regex.Matches(line, filterExp))
                    {
                        yield return (m, filterExp);
                    }
                }
            }
        }
    }
}
