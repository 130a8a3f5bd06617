namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition
{
    public class TextRecognitionResult : BaseRecognitionResult
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">The recognized value</param>
        /// <param name="pattern">The pattern which we used for matching</param>
        /// <param name="probablyCrap">The result may contain garbage</param>
        public TextRecognitionResult(string value, string pattern, bool probablyCrap) : base(value, pattern, probablyCrap) { }

        #endregion
    }
}
