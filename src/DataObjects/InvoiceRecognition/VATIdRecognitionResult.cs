/*
 * Holds a recognized VAT id. Every space and period is removed from the raw value before it goes
 * to the base result, and the validation state starts as NotVerified until it is set.
 */
using System.Text.RegularExpressions;
using obletec.DocumentRecognition.Enums.InvoiceRecognition;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition
{

    public class VATIdRecognitionResult : BaseRecognitionResult
    {
        private VATIdValidationResult _Verified;
        public VATIdValidationResult Verified
        {
            get
            {
                return _Verified;
            }
            set
            {
                _Verified = value;
            }
        }

        /// <summary>
        /// Example: a raw value "AB 12.34" is stored as "AB1234".
        /// </summary>
        public VATIdRecognitionResult(string value, string pattern) : base(Regex.Replace(Regex.Replace(value, " ", ""), @"\.", ""), pattern)
        {
            _Verified = VATIdValidationResult.NotVerified;
        }

        public override string ToString()
        {
            // Puts the value, IsCrappy, the validation state and the pattern on one tab-separated
            // line.
            return $"\t{Value}\t\t[IsCrappy: {IsCrappy}]\t[ValidationResult: >{Verified}<]\t[Pattern: >{Pattern}<]";
        }
    }
}
