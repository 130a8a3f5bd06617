using SinKien.IBAN4Net;
using System;
using System.Linq;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition
{
    public class IBANRecognitionResult : BaseRecognitionResult
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">The recognized value</param>
        /// <param name="pattern">The pattern which we used for matching</param>
        public IBANRecognitionResult(string value, string pattern) : base(value, pattern)
        {
            ValidateResult();
        }

        private void ValidateResult()
        {
            // IBAN4Net decides validity. The local checksum method below is not called in this
            // class.
            IsCrappy = !IbanUtils.IsValid(Value, out IbanFormatViolation _);
        }

        /// <summary>
        /// Checks if the given IBAN is valid
        /// </summary>
        /// <param name="iban">The IBAN</param>
        /// <returns>True if its valid - False if not</returns>
        private static bool IbanChecksumCheck(string iban)
        {
            bool valid = false;

            try
            {
                string trimmedIban = iban.ToUpperInvariant().Replace(" ", "").Replace("-", "");
                // The first four characters move to the end and letters become 10 to 35, as in
                // A=65-55. Since decimal holds about 28 digits, IBANs over roughly 28 digits after
                // this expansion fail TryParse.
                if (decimal.TryParse((trimmedIban.Substring(4) + trimmedIban.Substring(0, 4))
                    .Aggregate("", (current, c) => current + (char.IsLetter(c) ? (c - 55).ToString() : c.ToString())), out decimal parsedValue))
                    valid = parsedValue % 97 == 1;
            }
            catch (Exception)
            {
                valid = false;
            }

            return valid;
        }

        public override string ToString()
        {
            return $"\t{Value}\t\t[IsCrappy: {IsCrappy}]\t[Pattern: >{Pattern}<]";
        }

        #endregion
    }
}
