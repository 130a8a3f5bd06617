/*
 * Carries an OCR run's error message, elapsed time in milliseconds and its recognition results.
 */
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;
using System.Collections.Generic;

namespace obletec.DocumentRecognition.DataObjects.OCR {
    public class DynamicsOCRResult {
        public string ExceptionMessage { get; set; }
        public long ProcessingTimeInMilliseconds { get; set; }

        /// <summary>
        /// The list is typed as the base class, so any subclass of it can be stored here.
        /// </summary>
        public List<BaseRecognitionResult> RecognitionResults { get; set; }
    }
}
