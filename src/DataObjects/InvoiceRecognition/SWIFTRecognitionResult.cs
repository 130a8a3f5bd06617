/*
 * Holds a recognized SWIFT/BIC code and flags it doubtful when the IBAN4Net BIC validation rejects
 * it. Equality and hashing come from the base class.
 */
using SinKien.IBAN4Net;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition
{
    public class SWIFTRecognitionResult : BaseRecognitionResult
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">The recognized value</param>
        /// <param name="pattern">The pattern which we used for matching</param>
        public SWIFTRecognitionResult(string value, string pattern) : base(value, pattern)
        {
            ValidateResult();
        }
        private void ValidateResult()
        {
            // Spaces are removed only for the check, so "AAAA BB CC" is validated as "AAAABBCC"
            // while Value keeps the spaces.
            IsCrappy = !BicUtils.IsValid(Value.Replace(" ", ""), out BicFormatViolation _);
        }

        public override string ToString()
        {
            return "\t" + Value + "\t\t[IsCrappy: " + IsCrappy + "]\t[Pattern: >" + Pattern + "<]";
        }

        #endregion
    }
}
