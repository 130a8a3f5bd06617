/*
 * Finds candidate invoice totals in extracted text. Each line is matched against label regexes
 * that end in a money amount, which may be framed by currency signs or three-letter codes. GetData
 * builds the full patterns on each call from the bare labels and collects matches as
 * CurrencyRecognitionResult objects carrying the label's severity. It flags results whose matched
 * text contains a block word, normalizes currency symbols to ISO codes through InvoiceTotalHelper,
 * and gives a single agreed currency to results that had none. The returned list puts unflagged,
 * higher-severity matches first.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Collections.Generic;

using System.Text.RegularExpressions;

using log4net;

using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

namespace obletec.DocumentRecognition.InvoiceRecognition
{
    public static class InvoiceTotal
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The amount is digits with optional comma groups and an optional dot group, always ending
        /// in a dot or comma plus exactly two digits. For example, "1.234,56" matches as "1",
        /// ".234", ",56", and "1,234.56" matches as "1", ",234", ".56". Trailing whitespace is
        /// consumed with it.
        /// </summary>
        private static readonly string _SimpleCurrencyValuePattern =
            @"(?<CURRENCYVALUE>[+-]?\d+(,\d+)*(\.\d+(\d+)?)?[\.,]\d{2})\s*";

        /// <summary>
        /// This is the optional currency after the amount: one Unicode currency sign or three
        /// capital letters. It is captured under the same group name as the symbols before the
        /// amount.
        /// </summary>
        private static readonly string _CurrencySymbolBack = @"(?<CURRENCYSYMBOL>((?!\\r\\n)\p{Sc}|[A-Z]{3})?)";

        /// <summary>
        /// Each label comes in two forms, one for the label not followed by a colon and one for the
        /// label followed by a colon. The number is the severity copied into each result and used
        /// for ranking; the weak "Preis" label has 50. The inline (?-i)/(?i) flags keep the first
        /// letter case-sensitive and make the rest case-insensitive.
        /// </summary>
        private static readonly List<RegexSeverity> _TotalLabelPattern = new List<RegexSeverity>
        {
            new RegexSeverity(@"Zu zahlender Betrag\s*(?!\:)", 100),
            new RegexSeverity(@"Zu zahlender Betrag\s*:\s*", 100),
            new RegexSeverity(@"(?-i)G(?i)esamtsumme(?-i)\s*(?!\:)", 98),
            new RegexSeverity(@"(?-i)G(?i)esamtsumme(?-i)\s*:\s*", 98),
            new RegexSeverity(@"(?-i)G(?i)esamtpreis(?-i)\s*(?!\:)", 100),
            new RegexSeverity(@"(?-i)G(?i)esamtpreis(?-i)\s*:\s*", 100),
            new RegexSeverity(@"(?-i)G(?i)esamtbetrag(?-i)\s*(?!\:)", 100),
            new RegexSeverity(@"(?-i)G(?i)esamtbetrag(?-i)\s*:\s*", 100),
            new RegexSeverity(@"(?-i)\bS(?i)umme\b(?-i)\s*(?!\:)", 99),
            new RegexSeverity(@"(?-i)\bS(?i)umme\b(?-i)\s*:\s*", 99),
            new RegexSeverity(@"(?-i)R(?i)echnungsbetrag(?-i)\s*(?!\:)", 100),
            new RegexSeverity(@"(?-i)R(?i)echnungsbetrag(?-i)\s*:\s*", 100),
            new RegexSeverity(@"(?-i)R(?i)echnungsendbetrag(?-i)\s*(?!\:)", 100),
            new RegexSeverity(@"(?-i)R(?i)echnungsendbetrag(?-i)\s*:\s*", 100),
            new RegexSeverity(@"(?-i)\bG(?i)esamt\b(?-i)\s+(?!(\:|\bnetto\b))", 99),
            new RegexSeverity(@"(?-i)\bG(?i)esamt\b(?-i)\s*:\s*", 99),
            new RegexSeverity(@"(?-i)\bG(?i)esamt\b(?-i).*?Brutto\s*", 100),
            new RegexSeverity(@"(?-i)E(?i)ndsumme(?-i)\s*(?!\:)", 100),
            new RegexSeverity(@"(?-i)E(?i)ndsumme(?-i)\s*:\s*", 100),
            new RegexSeverity(@"(?-i)E(?i)ndbetrag(?-i)\s*(?!\:)", 100),
            new RegexSeverity(@"(?-i)E(?i)ndbetrag(?-i)\s*:\s*", 100),
            new RegexSeverity(@"(?-i)Z(?i)ahlbetrag(?-i)\s*(?!\:)", 100),
            new RegexSeverity(@"(?-i)Z(?i)ahlbetrag(?-i)\s*:\s*", 100),
            new RegexSeverity(@"(?-i)P(?i)reis(?-i)\s*(?!\:)", 50),
            new RegexSeverity(@"(?-i)P(?i)reis(?-i)\s*:\s*", 50),
            new RegexSeverity(@"(?-i)R(?i)echnungsbetrag(?-i)\s*(?!\:)", 100),
            new RegexSeverity(@"(?-i)R(?i)echnungsbetrag(?-i)\s*:\s*", 100),
            new RegexSeverity(@"Total Amount\s*(?!\:)", 100),
            new RegexSeverity(@"Total Amount\s*:\s*", 100),
            new RegexSeverity(@"Invoice (?i)total\s*(?!\:)", 100),
            new RegexSeverity(@"Invoice (?i)total\s*:\s*", 100),
            new RegexSeverity(@"Total\s*(?!\:)", 99),
            new RegexSeverity(@"Total\s*:\s*", 99),
            new RegexSeverity(@"Amount paid\s*(?!\:)", 100),
            new RegexSeverity(@"Amount paid\s*:\s*", 100),
			new RegexSeverity(@"Amount due\s*(?!\:)", 100),
			new RegexSeverity(@"Amount due\s*:\s*", 100)
		};

		/// <summary>
		/// These words mark an amount as net or as excluding something. A match containing any of
		/// them anywhere, in any case, is flagged IsCrappy and sorted last.
		/// </summary>
		private static List<string> _BlockWordList = new List<string>
        {
            "zzgl",
            "exkl",
            "netto",
            "without",
            "excl",
            "ohne"
        };

        /// <summary>
        /// Matches the text between label and amount. A tempered run of characters stops before a
        /// currency sign, three capitals, a digit, a sign or a block word; then come any number of
        /// currency symbols, each its own capture; then letters, parentheses, dots, whitespace or
        /// colons. BuildBlockWords starts with '|', which joins the words onto the first
        /// lookahead's alternation, and Remove(0,1) drops that '|' for the standalone second
        /// lookahead. This field must stay below _BlockWordList, because static fields initialize
        /// in textual order.
        /// </summary>
        private static string _CurrencySymbolFront =
            @"((?!\p{Sc}|[A-Z]{3}|\d|[+-]" +BuildBlockWords()+")" +
            $".)*(?!{BuildBlockWords().Remove(0,1)})(?<CURRENCYSYMBOL>\\p{{Sc}}|[A-Z]{{3}})*([a-zA-Z()\\.\\s:])*";

        public static List<CurrencyRecognitionResult> GetData(StringBuilder sb)
        {
            // The one-argument form always searches with labels.
            return GetData(sb, true);
        }

        public static List<CurrencyRecognitionResult> GetData(StringBuilder sb, bool withLabel)
        {
            // A set is used, so results that compare equal under CurrencyRecognitionResult's
            // equality are kept once even when several labels hit the same amount.
            var result = new HashSet<CurrencyRecognitionResult>();

            try
            {
                log.Debug("Trying to get Invoice Total");

                string builtString = sb.ToString();

                // The Pattern rewrite below is applied to the cloned entries rather than to the
                // entries of _TotalLabelPattern, so each call starts from the bare labels.
                var labelPatterns = _TotalLabelPattern.Select(item => (RegexSeverity) item.Clone()).ToList();

                if (withLabel)
                {
                    foreach (var i in labelPatterns)
                    {
                        // With labels, the label must start the line or follow whitespace, and the
                        // amount must follow it on the same line.
                        i.Pattern = $"(^|\\s){i.Pattern}{_CurrencySymbolFront}{_SimpleCurrencyValuePattern}{_CurrencySymbolBack}";
                    }
                }
                else
                {
                    foreach (var i in labelPatterns)
                    {
                        // Without labels, every entry becomes the same label-free pattern. Each
                        // line is then matched once per entry, and each match is tagged with that
                        // entry's severity.
                        i.Pattern = $"{_CurrencySymbolFront}{_SimpleCurrencyValuePattern}{_CurrencySymbolBack}";
                    }
                }


                // The text is split on NewLine, "\r" and "\n" with empty entries removed, so no
                // pattern can match across a line break.
                string[] lines = builtString.Split(new string[] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string s in lines)
                {
                    foreach (var item in labelPatterns)
                    {
                        var m = Regex.Matches(s, item.Pattern);

                        foreach (Match match in m)
                        {
                            var currencyValue = match.Groups["CURRENCYVALUE"].Value;
							var currencySymbol = string.Empty;
                            var separator = string.Empty;

                            // CURRENCYSYMBOL is captured both before and after the amount and may
                            // repeat, so all captures are read, deduplicated and joined with " | "
                            // while blank ones are skipped. For example, "€ 12,50 EUR" gives "€ |
                            // EUR".
                            string[] currencySymbols = match.Groups["CURRENCYSYMBOL"].Captures.ToList().Select(
                                c => c.Value).Distinct().ToArray();
                            foreach (var symbol in currencySymbols)
                            {
                                if (!string.IsNullOrWhiteSpace(symbol))
                                {
	                                currencySymbol = $"{currencySymbol}{separator}{symbol}";
                                    
									if (string.IsNullOrEmpty(separator))
                                    {
                                        separator = " | ";
                                    }
                                }
                            }

                            var res = new CurrencyRecognitionResult(currencyValue, item.Pattern, currencySymbol, item.Severity);

                            foreach (var blockWord in _BlockWordList)
                            {
                                // The check runs on the whole match, label included, because the
                                // letter class between label and amount can still take in a block
                                // word.
                                if (match.Value.IndexOf(blockWord, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    res.IsCrappy = true;
                                    break;
                                }
                            }

                            log.Info($"Match found: {res}");

                            result.Add(res);
                        }
                    }
                }

                // Each joined symbol is split on '|', and the first part that is a known currency
                // sign (mapped to its ISO code) or a known ISO code wins. For example, "€ | EUR"
                // becomes the code mapped for "€". If no part is known, the joined text stays as
                // it is.
                foreach (var item in result.Where(i => !string.IsNullOrWhiteSpace(i.CurrencySymbol)))
                {
                    var separatedCurrencySymbols = item.CurrencySymbol.Split('|'); // => '€ | EUR | $ => [€ , EUR , $]

                    foreach (var symbol in separatedCurrencySymbols) // [€ , EUR , $] => €
                    {
                        if (InvoiceTotalHelper.CheckCurrencySymbol(symbol))
                        {
                            if (!InvoiceTotalHelper.TryGetISOCurrencySymbol(symbol, out var isoCurrencySymbol))
                                continue;
                           item.CurrencySymbol = isoCurrencySymbol;
                           break;
                        }
                        if (InvoiceTotalHelper.CheckISOCurrencySymbol(symbol))
                        {
                            item.CurrencySymbol = symbol.Trim();
                            break;
                        }
                    }
                }

                // If all results that have a symbol agree on one currency, results without one
                // take it, so EUR, EUR and a blank give three EUR. With no currency or several
                // distinct ones, blanks stay blank.
                var rsWithCurrency = result.Where(
                    i => !string.IsNullOrWhiteSpace(i.CurrencySymbol));

                var distinctCurrencySymbolCount = 
                    rsWithCurrency.GroupBy(i => i.CurrencySymbol).Count();
                if (distinctCurrencySymbolCount == 1)
                {
                    var rsWithoutCurrencySymbol = result.Any(i => string.IsNullOrWhiteSpace(i.CurrencySymbol));
                    if (rsWithoutCurrencySymbol)
                    {
                        var currencySymbol = result.First(
                        i => !string.IsNullOrWhiteSpace(i.CurrencySymbol)).CurrencySymbol;
                    
                        foreach (var item in result.Where(
                        i => string.IsNullOrWhiteSpace(i.CurrencySymbol)))
                        {
                            item.CurrencySymbol = currencySymbol;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown with its original stack, and no partial list is
                // returned.
                log.Error(ex);
                throw;
            }
            // Results are ordered unflagged before IsCrappy (false sorts first), then by higher
            // severity, then by Currency descending, then with results that have a symbol first.
            return result.Distinct().OrderBy(i => i.IsCrappy).ThenByDescending(
                i => i.Severity).ThenByDescending(
                i => i.Currency).ThenByDescending(
                i => !string.IsNullOrWhiteSpace(i.CurrencySymbol)).ToList();
        }

        /// <summary>
        /// Yields "|(?i)zzgl(?-i)|(?i)exkl(?-i)..." with a leading '|', so it can be appended to an
        /// existing alternation. The inline flags make only the block words case-insensitive.
        /// </summary>
        private static string BuildBlockWords()
        {
            string result = "";
            string separator = "|";
            foreach (var s in _BlockWordList)
            {
                result += separator + "(?i)" + s + "(?-i)";
            }
            return result;
        }
    }
}
