using obletec.DocumentRecognition.Model.OCR;

namespace obletec.DocumentRecognition.DataObjects.OCR;

/// <summary>
/// The OCRResult contains the data of the optical character recognition from an image
/// </summary>
public class OCRResult : IResponse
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
