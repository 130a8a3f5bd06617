/*
 * Finds VAT identification numbers in text by building one alternation of European ID formats and
 * matching it over the whole text. In labelled mode the alternation is placed behind each of many
 * label patterns in turn. Every match becomes a result, which is then checked: its whitespace-free
 * value must fit the format alternation and then pass VatValidator.CheckVat to count as Valid. The
 * checks are awaited one after another, and the results come back ordered by IsCrappy.
 */
#region

using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;
using obletec.DocumentRecognition.Enums.InvoiceRecognition;
using obletec.VAT;
using log4net;
using log4net.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

#endregion

namespace obletec.DocumentRecognition.InvoiceRecognition
    {
    public static class VATId
        {
        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Multi-line verbatim alternation of country formats whose line breaks are stripped before
        /// use. The DE forms at the end cover grouped spellings such as "DE 123 456 789".
        /// </summary>
        private static readonly string _VATIdPattern = @"((AT)?(\s)?U[0-9]{8}|
(BE)?(\s)?0([0-9]{9}|[0-9]{3}\.[0-9]{3}\.[0-9]{3})|
(BG)?(\s)?[0-9]{9,10}|
(CY)?(\s)?[0-9]{8}L|
(CZ)?(\s)?[0-9]{8,10}|
(DE)?(\s)?[0-9]{9}|
(DK)?(\s)?[0-9]{8}|
(EE)?(\s)?[0-9]{9}|
(EL|GR)?(\s)?[0-9]{9}|
(ES)?(\s)?[0-9A-Z][0-9]{7}[0-9A-Z]|
(FI)?(\s)?[0-9]{8}|
(FR)?(\s)?[0-9A-Z]{2}[0-9]{9}|
(GB)?(\s)?([0-9]{9}([0-9]{3})?|
[A-Z]{2}(\s)?[0-9]{3})|
(HU)?(\s)?[0-9]{8}|
(IE)?(\s)?([0-9]{7}[A-Z]{1,2}|[0-9][A-Z][0-9]{5}[A-Z])|
(IT)?(\s)?[0-9]{11}|
(LT)?(\s)?([0-9]{9}|[0-9]{12})|
(LU)?(\s)?[0-9]{8}|
(LV)?(\s)?[0-9]{11}|
(MT)?(\s)?[0-9]{8}|
(NL)?(\s)?[0-9]{9}B[0-9]{2}|
(PL)?(\s)?[0-9]{10}|
(PT)?(\s)?[0-9]{9}|
(RO)?(\s)?[0-9]{2,10}|
(SE)?(\s)?[0-9]{12}|
(SI)?(\s)?[0-9]{8}|
(SK)?(\s)?[0-9]{10}|

DE(\s)?[0-9]{3}\s[0-9]{3}\s[0-9]{3}|
DE(\s)?[0-9]{2}\.[0-9]{2}\.[0-9]{2}\.[0-9]{3}|
DE(\s)?[0-9]{4}\s[0-9]{2}\s[0-9]{3}|
DE-[0-9]{9}|
EU(\s)?[0-9]{9})";

        /// <summary>
        /// Label variants tried one by one. Only those starting with (?i) ignore case; the others
        /// must match their spelling exactly. Each label is followed directly by the ID pattern, so
        /// the ID must come right after the label and its trailing whitespace or colon.
        /// </summary>
        private static readonly List<string> _VATIdLabelPattern =
            new List<string>
                {
                    @"(?i)USt-IDNr\s*",
                    @"(?i)USt-IDNr\.\s*",
                    @"(?i)USt-IDNr\.\s*:\s*",
                    @"(?i)USt-IDNr\s*:\s*",
                    @"(?i)USt\.-IDNr\s*",
                    @"(?i)USt\.-IDNr\.\s*",
                    @"(?i)USt\.-IDNr\.\s*:\s*",
                    @"(?i)USt\.-IDNr\s*:\s*",
                    @"Umsatzsteuer-ID Nr\s*",
                    @"Umsatzsteuer-ID Nr\.\s*",
                    @"Umsatzsteuer-ID Nr\.\s*:\s*",
                    @"Umsatzsteuer-ID Nr\s*:\s*",
                    @"Ust-IdNr\s*",
                    @"Ust-IdNr\.\s*",
                    @"Ust-IdNr\.\s*:\s*",
                    @"Ust-IdNr\s*:\s*",
                    @"UStIDNr\s*",
                    @"UStIDNr\.\s*",
                    @"UStIDNr\.\s*:\s*",
                    @"UStIDNr\s*:\s*",
                    @"USt-Id-Nummer\s*",
                    @"USt-Id-Nummer:\s*",
                    @"USt-ID-Nummer\s*",
                    @"USt-ID-Nummer\s*:\s*",
                    @"UStIDnr\s*",
                    @"UStIDnr\.\s*",
                    @"UStIDnr\s*:\s*",
                    @"UStIDnr\.\s*:\s*",
                    @"(?i)USt-ID\s*",
                    @"(?i)USt-ID\.\s*",
                    @"(?i)USt-ID\s*:\s*",
                    @"(?i)USt-ID\.\s*:\s*",
                    @"(?i)Ust\.-ID\s*",
                    @"(?i)Ust\.-ID\.\s*",
                    @"(?i)Ust\.-ID\s*:\s*",
                    @"(?i)Ust\.-ID\.\s*:\s*",
                    @"Ust-ID\s*(?!Nr)",
                    @"Ust-ID\.\s*",
                    @"Ust-ID\s*:\s*",
                    @"Ust-ID\.\s*:\s*",
                    @"UStID\s*(?!Nr)",
                    @"UStID\.\s*",
                    @"UStID\s*:\s*",
                    @"UStID\.\s*:\s*",
                    @"(?i)Ust-Id\.-Nr\s*",
                    @"(?i)Ust-Id\.-Nr\.\s*",
                    @"(?i)Ust-Id\.-Nr\s*:\s*",
                    @"(?i)Ust-Id\.-Nr\.\s*:\s*",
                    @"Steuernummer\s*",
                    @"Steuernummer\s*:\s*",
                    @"MwSt\.-Nummer\s*",
                    @"MwSt\.-Nummer\s*:\s*",
                    @"Steuernr\s*",
                    @"Steuernr\.\s*",
                    @"Steuernr\s*:\s*",
                    @"Steuernr\.\s*:\s*",
                    @"VAT\s*#\s*",
                    @"VAT\s*#\s*:\s*",
                    @"VAT\s*:\s*#\s*",
                    @"VAT\s*",
                    @"VAT\s*:\s*",
                    @"VAT No\s*",
                    @"VAT No\.\s*",
                    @"VAT No\s*:\s*",
                    @"VAT No\.\s*:\s*",
                    @"VAT Nr\s*",
                    @"VAT Nr\.\s*",
                    @"VAT Nr\s*:\s*",
                    @"VAT Nr\.\s*:\s*",
                    @"VAT-Nr\s*",
                    @"VAT-Nr\.\s*",
                    @"VAT-Nr\s*:\s*",
                    @"VAT-Nr\.\s*:\s*",
                    @"(?i)VAT ID\s*",
                    @"(?i)VAT ID\.\s*",
                    @"(?i)VAT ID\s*:\s*",
                    @"(?i)VAT ID\.\s*:\s*",
                    @"VAT number\s*",
                    @"VAT number\s*:\s*",
                    @"VAT Number\s*",
                    @"VAT Number\s*:\s*",
                    @"VAT Regn No\s*",
                    @"VAT Regn No\.\s*",
                    @"VAT Regn No\s*:\s*",
                    @"VAT Regn No\.\s*:\s*",
                    @"VAT Registration No\s*",
                    @"VAT Registration No\.\s*",
                    @"VAT Registration No\s*:\s*",
                    @"VAT Registration No\.\s*:\s*",
                    @"USt\./MwSt\.-IdNr\s*",
                    @"USt\./MwSt\.-IdNr\.\s*",
                    @"USt\./MwSt\.-IdNr\s*:\s*",
                    @"USt\./MwSt\.-IdNr\.\s*:\s*",
                    @"Ust\.-ID-Nr\s*",
                    @"Ust\.-ID-Nr\.\s*",
                    @"Ust\.-ID-Nr\s*:\s*",
                    @"Ust\.-ID-Nr\.\s*:\s*",
                    @"VatID\s*",
                    @"VatID\.\s*",
                    @"VatID\s*:\s*",
                    @"VatID\.\s*:\s*",
                    @"USt-Id\s*",
                    @"USt\.ID-Nr\.\s*:\s*",
                    @"UID\s*Nr\s*:\s*",
                    @"UID\s*",
                    @"UID\s*:\s*"
                };

        public static async Task<List<VATIdRecognitionResult>> GetDataAsync(StringBuilder sb)
            {
            // The default search requires a label.
            return await GetDataAsync(sb, true);
            }

        public static async Task<List<VATIdRecognitionResult>> GetDataAsync(StringBuilder sb, bool withLabel)
            {
            HashSet<VATIdRecognitionResult> resultSet = new HashSet<VATIdRecognitionResult>();

            try
                {
                log.Debug("Trying to get VAT Ids");

                string vatIdPattern = string.Empty;

                // combine sub patterns
                vatIdPattern = Regex.Replace(_VATIdPattern, @"\r\n?|\n", "");
                // Turns each optional country prefix into a required one, so "(AT)?(\s)?U" becomes
                // "(AT)(\s)?U". The DE and EU forms have no "?" before "(\s)?" and stay unchanged.
                // Inserting "?<VATID>" after the first "(" then names the outermost group, so the
                // capture excludes the label.
                vatIdPattern = vatIdPattern.Replace("?(\\s)?", "(\\s)?");

                // put named capture block into pattern
                vatIdPattern = vatIdPattern.Insert(1, "?<VATID>");

                string sbString = sb.ToString();
                List<string> vatIdRegexStringSet = new List<string>();

                // apply label access if needed
                if (withLabel)
                    {
                    // Builds one regex per label, each made of the label followed by the ID
                    // pattern.
                    foreach (string s in _VATIdLabelPattern)
                        {
                        vatIdRegexStringSet.Add(s + vatIdPattern);
                        }
                    }
                else
                    {
                    // Without a label, the bare pattern matches any text fitting a format,
                    // including plain digit runs; validation runs on these results as well.
                    vatIdRegexStringSet.Add(vatIdPattern);
                    }

                foreach (string labelPattern in vatIdRegexStringSet)
                    {
                    // Matching runs over the whole text rather than line by line, with default
                    // case-sensitive options.
                    MatchCollection matches = Regex.Matches(sbString, labelPattern);

                    foreach (Match match in matches)
                        {
                        VATIdRecognitionResult result = new VATIdRecognitionResult(match.Groups["VATID"].Value, labelPattern);

                        log.Info("Match found: " + result);
                        // Duplicates collapse only as far as the result type's equality allows.
                        resultSet.Add(result);
                        }
                    }

                // Validation receives the pattern with required prefixes and the VATID group name.
                await ValidateVATIds(resultSet, vatIdPattern);
                }
            catch (Exception ex)
                {
                log.Error(ex);
                throw;
                }

            // Results are ordered by IsCrappy; exceptions above are logged and rethrown.
            return resultSet.OrderBy(i => i.IsCrappy).ToList();
            }

        /// <summary>
        /// Sets Verified on every result in place. The format test runs on the value with all
        /// whitespace removed, and only a value passing it is sent to VatValidator.CheckVat, whose
        /// Valid flag decides between Valid and Invalid.
        /// </summary>
        private static async Task ValidateVATIds(HashSet<VATIdRecognitionResult> resultSet, string vatIdPattern)
            {
            foreach (VATIdRecognitionResult vatResult in resultSet)
                {
                // Whitespace parts are removed from the pattern and from the value, so the check
                // applies to the captured value as a whole; Replace returns the same string after
                // the first pass, so repeating it per result changes nothing.
                vatIdPattern = vatIdPattern.Replace(@"(\s)?", "");
                vatIdPattern = vatIdPattern.Replace(@"\s", "");
                string vatId = Regex.Replace(vatResult.Value, @"\s", "");

                // IsMatch is unanchored, so the value only needs to contain a format match
                // somewhere.
                if (Regex.IsMatch(vatId, vatIdPattern))
                    {
                    // Each check is awaited before the next result is handled.
                    if ((await VatValidator.CheckVat(vatId)).Valid)
                        {
                        vatResult.Verified = VATIdValidationResult.Valid;
                        }
                    else
                        {
                        vatResult.Verified = VATIdValidationResult.Invalid;
                        }
                    }
                else
                    {
                    // Values failing the format are marked Invalid without calling the validator.
                    vatResult.Verified = VATIdValidationResult.Invalid;
                    }
                }
            }
        }
    }
