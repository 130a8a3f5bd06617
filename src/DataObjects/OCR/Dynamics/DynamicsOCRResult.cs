using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;
using System.Collections.Generic;

namespace obletec.DocumentRecognition.DataObjects.OCR.Dynamics;

public class DynamicsOCRResult
{
    /// <summary>
    /// Gets or sets the ExceptionMessage if IsErrorOnProcessing is true
    /// </summary>
    public string ExceptionMessage { get; set; }

    /// <summary>
    /// Gets or sets the time the OCR has run in milliseconds
    /// </summary>
    public long ProcessingTimeInMilliseconds { get; set; }

    /// <summary>
    /// Entries can be any BaseRecognitionResult subtype.
    /// </summary>
    public List<BaseRecognitionResult> RecognitionResults { get; set; }
}
