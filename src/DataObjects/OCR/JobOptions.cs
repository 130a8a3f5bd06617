using obletec.DocumentRecognition.Model.OCR;

namespace obletec.DocumentRecognition.DataObjects.OCR;

/// <summary>
/// The JobOptions class contains the configuration to run the document recognition
/// </summary>
public class JobOptions : IRequest
{
    /// <summary>
    /// Gets or sets the document to recognize
    /// </summary>
    public byte[] File { get; set; }
}
