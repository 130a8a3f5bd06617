// Stand-in for SinKien.IBAN4Net, which is not served here. Only the members the project calls: IBAN
// validity is handed on to IbanNet; the BIC check is this file's own.
using System.Globalization;
using System.Linq;
using IbanNet;
using IbanNet.Validation.Results;

namespace SinKien.IBAN4Net
{
    /// <summary>
    /// IbanUtils maps IbanNet's error type to the violation enum, and any error type not listed
    /// gives IBAN_NOT_VALID. BicUtils tests length, bank letters, country, location and branch in
    /// that order and reports only the first rule broken, taking a country code as valid when
    /// RegionInfo accepts it.
    /// </summary>
    public enum IbanFormatViolation
    {
        NO_VIOLATION,
        ILLEGAL_CHARACTERS,
        UNKNOWN_COUNTRY_CODE,
        INVALID_LENGTH,
        INVALID_STRUCTURE,
        INVALID_CHECK_DIGITS,
        IBAN_NOT_VALID
    }

    public static class IbanUtils
    {
        private static readonly IbanValidator _Validator = new IbanValidator();

        public static bool IsValid(string iban, out IbanFormatViolation validationResult)
        {
            ValidationResult result = _Validator.Validate(iban);
            validationResult = result.Error switch
            {
                null => IbanFormatViolation.NO_VIOLATION,
                IllegalCharactersResult or IllegalCountryCodeCharactersResult => IbanFormatViolation.ILLEGAL_CHARACTERS,
                UnknownCountryCodeResult => IbanFormatViolation.UNKNOWN_COUNTRY_CODE,
                InvalidLengthResult => IbanFormatViolation.INVALID_LENGTH,
                InvalidStructureResult => IbanFormatViolation.INVALID_STRUCTURE,
                InvalidCheckDigitsResult => IbanFormatViolation.INVALID_CHECK_DIGITS,
                _ => IbanFormatViolation.IBAN_NOT_VALID
            };
            return result.IsValid;
        }
    }

    public enum BicFormatViolation
    {
        NO_VIOLATION,
        BIC_LENGTH_8_OR_11,
        BANK_CODE_ONLY_LETTERS,
        COUNTRY_CODE_UNKNOWN,
        LOCATION_CODE_ONLY_LETTERS_OR_DIGITS,
        BRANCH_CODE_ONLY_LETTERS_OR_DIGITS
    }

    public static class BicUtils
    {
        /// <summary>
        /// A BIC is four letters of bank, a country code that exists, two letters or digits of
        /// location and an optional branch of three letters or digits.
        /// </summary>
        public static bool IsValid(string bic, out BicFormatViolation validationResult)
        {
            validationResult =
                bic?.Length is not (8 or 11) ? BicFormatViolation.BIC_LENGTH_8_OR_11 :
                !bic.Take(4).All(char.IsAsciiLetterUpper) ? BicFormatViolation.BANK_CODE_ONLY_LETTERS :
                !IsCountryCode(bic.Substring(4, 2)) ? BicFormatViolation.COUNTRY_CODE_UNKNOWN :
                !bic.Substring(6, 2).All(IsLetterOrDigit) ? BicFormatViolation.LOCATION_CODE_ONLY_LETTERS_OR_DIGITS :
                !bic.Substring(8).All(IsLetterOrDigit) ? BicFormatViolation.BRANCH_CODE_ONLY_LETTERS_OR_DIGITS :
                BicFormatViolation.NO_VIOLATION;

            return validationResult == BicFormatViolation.NO_VIOLATION;
        }

        private static bool IsLetterOrDigit(char c) => char.IsAsciiLetterUpper(c) || char.IsAsciiDigit(c);

        private static bool IsCountryCode(string code)
        {
            if (!code.All(char.IsAsciiLetterUpper))
                return false;
            try
            {
                return new RegionInfo(code).TwoLetterISORegionName == code;
            }
            catch (System.ArgumentException)
            {
                return false;
            }
        }
    }
}
