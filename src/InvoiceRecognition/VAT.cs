/*
 * Finds VAT amounts in text line by line by combining label regexes with a currency-value pattern.
 * Each match is stored with the currency symbols it captured, and those symbols are then
 * normalized to ISO codes where possible. The static sub-patterns are assembled on every call into
 * clones of the label list. When exactly one currency appears, results without a symbol inherit
 * it, and the deduplicated results come back ranked.
 */
#region

using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;
using log4net;
using log4net.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

#endregion

namespace obletec.DocumentRecognition.InvoiceRecognition
    {
    public static class VAT
        {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Amount with an optional sign and optional comma groups that must end in a dot or comma
        /// plus 2 to 5 digits; for "1,234.56" the optional dot group backtracks so that ".56" fills
        /// the required tail.
        /// </summary>
        private static readonly string _SimpleCurrencyValuePattern = @"(?<CURRENCYVALUE>[+-]?\d+(,\d+)*(\.\d+(\d+)?)?[\.,]\d{2,5})\s*";

        /// <summary>
        /// Optional trailing currency: a Unicode currency symbol or three capitals such as EUR. It
        /// shares the CURRENCYSYMBOL name with the front pattern, so one match can hold several
        /// captures.
        /// </summary>
        private static readonly string _CurrencySymbolBack = @"(?<CURRENCYSYMBOL>((?!\\r\\n)\p{Sc}|[A-Z]{3})?)";

        /// <summary>
        /// Rate with an optional decimal part and a percent sign, e.g. "19 %" or "7,5%".
        /// </summary>
        private static readonly string _VATRate = @"(?<VATRATE>(\d+[\.\,]?\d*\s*%))";

        /// <summary>
        /// Sits right after the leading whitespace and rejects a label preceded by "ohne" or
        /// "Berechnungsgrundlage für", as in "ohne MwSt".
        /// </summary>
        private static readonly string _LookBehindNegative = @"(?<!(ohne|Berechnungsgrundlage\s*für)\s*)";

        /// <summary>
        /// Label variants, all with severity 100. (?-i)M(?i)wst keeps the first letter capitalized
        /// while the rest ignores case, since matching uses no global ignore-case option.
        /// </summary>
        private static readonly List<RegexSeverity> _VATLabelPattern =
            new List<RegexSeverity>
                {
                    new RegexSeverity(@"(?-i)M(?i)wst\.-\s*Betrag\s*", 100),
                    new RegexSeverity(_VATRate + @"\s+(?-i)M(?i)wSt\.?\s*", 100),
                    new RegexSeverity(@"Ust\.\s+" + _VATRate + @"\s*", 100),
                    new RegexSeverity(@"(?-i)M(?i)ehrwertsteuer(?-i)\s*\(" + _VATRate + @"\)\s*", 100),
                    new RegexSeverity(@"(?-i)M(?i)ehrwertsteuer(?-i)\s*" + _VATRate + @"\s*", 100),
                    new RegexSeverity(_VATRate + @"\s+(?-i)M(?i)ehrwertsteuer(?-i)\s*", 100),
                    new RegexSeverity(@"(?-i)M(?i)wst\.?(?-i)\s*\(" + _VATRate + @"\)\s*", 100),
                    new RegexSeverity(@"(?-i)M(?i)wst\.?(?-i)\s*" + _VATRate + @"\s+.*?", 100),
                    new RegexSeverity(@"(?-i)M(?i)ehrwertsteuer(?-i)\s*:\s*", 100),
                    new RegexSeverity(@"(?-i)M(?i)wst(?-i)\s*\.:\s*", 100),
                    new RegexSeverity(_VATRate + @"\s*(?-i)U(?i)st\.\s*", 100),
                    new RegexSeverity(_VATRate + @"\s*(?-i)U(?i)St\..*?", 100),
                    new RegexSeverity(@"(?-i)U(?i)St\.\s*" + _VATRate + @"\s*.*?", 100),
                    new RegexSeverity(@"VAT\s+\(" + _VATRate + @"\)\s*", 100),
                    new RegexSeverity(_VATRate + @"\s+VAT\s*", 100),
                    new RegexSeverity(@"VAT\s(?!\bBase\b)\s*", 100),
                    new RegexSeverity(@"VAT\s+Amount\s*", 100),
                    new RegexSeverity(@"Umsatzsteuer\s+" + _VATRate + @".*?", 100),
                    new RegexSeverity(_VATRate + @"\s*Umsatzsteuer.*?", 100),
                    new RegexSeverity(@"(?-i)U(?i)St\.\s+gesamt.*?", 100),
                    new RegexSeverity(@"(?-i)M(?i)wst\.(?-i)\s*Betrag\s*:" + _VATRate + @"\s*", 100),
                    new RegexSeverity(@"(?-i)M(?i)wst\.?(?-i)\s*" + _VATRate + @"\s+auf.*?", 100)
                };

        /// <summary>
        /// Skips text up to a currency symbol, three capitals, a digit or a sign, then takes any
        /// number of symbols followed by letters, brackets, dots, whitespace or colons before the
        /// amount.
        /// </summary>
        private static string _CurrencySymbolFront = @"((?!\p{Sc}|[A-Z]{3}|\d|[+-]).)*(?<CURRENCYSYMBOL>\p{Sc}|[A-Z]{3})*([a-zA-Z()\.\s:])*";

        public static List<CurrencyRecognitionResult> GetData(StringBuilder sb)
            {
            // The default search requires a label.
            return GetData(sb, true);
            }

        public static List<CurrencyRecognitionResult> GetData(StringBuilder sb, bool withLabel)
            {
            HashSet<CurrencyRecognitionResult> resultSet = new HashSet<CurrencyRecognitionResult>();


            try
                {
                log.Debug("Trying to get VAT");
                string sbString = sb.ToString();

                // The clones are rewritten, so the static label list keeps its bare patterns
                // across calls.
                List<RegexSeverity> resultPattern = _VATLabelPattern.Select(item => (RegexSeverity) item.Clone()).ToList();

                // apply label access if needed
                if (withLabel)
                    {
                    foreach (RegexSeverity regexSeverity in resultPattern)
                        {
                        // With a label, the match must start the line or follow whitespace and
                        // must end at the line end, so the amount is the last thing on the line
                        // apart from an optional symbol.
                        regexSeverity.Pattern = $@"(^|\s){_LookBehindNegative}{regexSeverity.Pattern}{_CurrencySymbolFront}{_SimpleCurrencyValuePattern}{_CurrencySymbolBack}$";
                        }
                    }
                else
                    {
                    foreach (RegexSeverity regexSeverity in resultPattern)
                        {
                        // Without a label, every clone gets the same unanchored pattern, so each
                        // line is scanned once per list entry with identical regexes.
                        regexSeverity.Pattern = $@"{_CurrencySymbolFront}{_SimpleCurrencyValuePattern}{_CurrencySymbolBack}";
                        }
                    }

                // work on every line
                string[] lines = sbString.Split(new[] {Environment.NewLine, "\r", "\n"}, StringSplitOptions.RemoveEmptyEntries);

                foreach (string line in lines)
                    {
                    foreach (RegexSeverity regexSeverity in resultPattern)
                        {
                        foreach (Match match in Regex.Matches(line.Trim(), regexSeverity.Pattern))
                            {
                            string value = match.Groups["CURRENCYVALUE"].Value;

                            string currencySymbol = string.Empty;
                            string separator = string.Empty;

                            // Front and back captures are deduplicated, blank ones are dropped,
                            // and the rest are joined with " | "; for example, "€" and "EUR" give
                            // "€ | EUR".
                            foreach (string captureValue in match.Groups["CURRENCYSYMBOL"].Captures.Select(c => c.Value).ToList().Distinct())
                                {
                                if (string.IsNullOrWhiteSpace(captureValue)) continue;

                                currencySymbol += separator + captureValue;

                                if (string.IsNullOrEmpty(separator))
                                    separator = " | ";
                                }

                            CurrencyRecognitionResult result = new CurrencyRecognitionResult(value, regexSeverity.Pattern, currencySymbol, regexSeverity.Severity);

                            if (result == null)
                                {
                                log.Warn("Cannot convert Match to currency! Match found : '" + match.Value + "'");
                                }
                            else
                                {
                                log.Info("Match found: " + result);
                                resultSet.Add(result);
                                }
                            }
                        }
                    }

                // check found currency symbols
                foreach (CurrencyRecognitionResult result in resultSet.Where(i => !string.IsNullOrWhiteSpace(i.CurrencySymbol)))
                    {
                    // The parts of the joined symbol are tried in order: a recognized symbol is
                    // converted to its ISO code, an ISO code is taken trimmed, and the first
                    // success ends the loop. If no part passes, the joined text stays.
                    foreach (string s in result.CurrencySymbol.Split('|'))
                        {
                        if (InvoiceTotalHelper.CheckCurrencySymbol(s))
                            {
                            // A symbol whose ISO lookup fails moves on to the next part without
                            // reaching the ISO check.
                            if (!InvoiceTotalHelper.TryGetISOCurrencySymbol(s, out string iso)) continue;
                            result.CurrencySymbol = iso;
                            break;
                            }

                        if (InvoiceTotalHelper.CheckISOCurrencySymbol(s))
                            {
                            result.CurrencySymbol = s.Trim();
                            break;
                            }
                        }
                    }

                // if only one currency symbol is found, set it to items without it
                if (resultSet.Distinct().Where(i => !string.IsNullOrWhiteSpace(i.CurrencySymbol)).GroupBy(i => i.CurrencySymbol).Count() == 1)
                    {
                    // This runs only when exactly one distinct symbol exists among the results;
                    // symbols EUR, EUR and blank turn the blank one into EUR, while EUR plus USD
                    // leaves blanks as they are.
                    if (resultSet.Any(i => string.IsNullOrWhiteSpace(i.CurrencySymbol)))
                        {
                        string currencySymbol = resultSet.First(i => !string.IsNullOrWhiteSpace(i.CurrencySymbol)).CurrencySymbol;
                        foreach (CurrencyRecognitionResult result in resultSet.Where(i => string.IsNullOrWhiteSpace(i.CurrencySymbol)))
                            {
                            result.CurrencySymbol = currencySymbol;
                            }
                        }
                    }
                }
            catch (Exception ex)
                {
                // Errors are logged and rethrown, so callers get the exception rather than partial
                // results.
                log.Error(ex);
                throw;
                }

            // Ranking: by IsCrappy, then highest severity, then highest Currency value, then
            // results with a symbol ahead of those without.
            return resultSet.Distinct().OrderBy(i => i.IsCrappy).ThenByDescending(i => i.Severity).ThenByDescending(i => i.Currency).ThenByDescending(i => !string.IsNullOrWhiteSpace(i.CurrencySymbol)).ToList();
            }
        }
    }
