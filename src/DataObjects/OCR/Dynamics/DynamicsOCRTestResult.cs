using obletec.DocumentRecognition.Model.OCR;

namespace obletec.DocumentRecognition.DataObjects.OCR.Dynamics;

/// <summary>
/// Same fields as OCRResult, but it does not implement IResponse.
/// </summary>
public class DynamicsOCRTestResult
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
    /// Gets or sets the Text that has been recognized by OCR
    /// </summary>
    public string ExtractedText { get; set; }
}
