/*
 * Builds lookups between currency signs and ISO 4217 codes once, in the static constructor, from
 * the regions of all specific .NET cultures. It offers membership checks on these lookups plus a
 * decimal-place counter. InvoiceTotal uses the checks to turn recognized symbols into ISO codes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace obletec.DocumentRecognition.InvoiceRecognition
{
    public static class InvoiceTotalHelper
    {
        private static IDictionary<string, string> _CurrencySymbolToIsoCode;
        private static IDictionary<string, string> _IsoCodeToCurrencySymbol;

        /// <summary>
        /// Neutral cultures are skipped, and a culture with an empty name maps to null and is
        /// dropped before grouping, since RegionInfo is built from the name. ToDictionary never
        /// sees a duplicate key because grouping has already made each key unique.
        /// </summary>
        static InvoiceTotalHelper()
        {
            // When several regions share a sign, the first region in culture order decides.
            _CurrencySymbolToIsoCode = (from culture in CultureInfo.GetCultures(CultureTypes.AllCultures)
                    where !culture.IsNeutralCulture
                    select culture == null || string.IsNullOrWhiteSpace(culture.Name)
                               ? null
                               : new RegionInfo(culture.Name)
                        into ri
                        where ri != null
                        group ri by ri.CurrencySymbol
                        into x
                        select x).ToDictionary(x => x.Key, x => x.First().ISOCurrencySymbol);

            // "$" is shared by many regions, so whichever region came first is replaced. Remove
            // followed by Add works whether or not the key was present.
            _CurrencySymbolToIsoCode.Remove("$");
            _CurrencySymbolToIsoCode.Add("$", "USD");

            // Used here only to test whether an ISO code is known.
            _IsoCodeToCurrencySymbol = (from culture in CultureInfo.GetCultures(CultureTypes.AllCultures)
                     where !culture.IsNeutralCulture
                     select culture == null || string.IsNullOrWhiteSpace(culture.Name)
                                ? null
                                : new RegionInfo(culture.Name)
                        into ri
                        where ri != null
                        group ri by ri.ISOCurrencySymbol
                        into x
                        select x).ToDictionary(x => x.Key, x => x.First().CurrencySymbol);
        }

        public static int GetDecimalPlaces(decimal number)
        {
            // Formats with the invariant culture so the separator is always '.', then counts the
            // characters after it. Because decimal keeps its scale, 12.50m gives "12.50" and
            // returns 2, while 5m returns 0.
            return number.ToString(CultureInfo.InvariantCulture).SkipWhile(c => c != '.').Skip(1).Count();
        }

        public static bool TryGetISOCurrencySymbol(string symbol, out string ISOCurrencySymbol)
        {
            // The symbol is trimmed first, which lets callers pass the space-padded parts of "€ |
            // EUR". A null symbol throws on Trim.
            return _CurrencySymbolToIsoCode.TryGetValue(symbol.Trim(), out ISOCurrencySymbol);
        }

        public static bool CheckCurrencySymbol(string currencySymbol)
        {
            // Uses the same trimmed key lookup as the method above, without returning the code.
            return _CurrencySymbolToIsoCode.ContainsKey(currencySymbol.Trim());
        }

        public static bool CheckISOCurrencySymbol(string isoCurrencySymbol)
        {
            // Uses the same trimming, checked against the ISO code keys.
            return _IsoCodeToCurrencySymbol.ContainsKey(isoCurrencySymbol.Trim());
        }
    }

}
