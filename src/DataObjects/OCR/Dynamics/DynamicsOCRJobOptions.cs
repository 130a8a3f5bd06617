using obletec.DocumentRecognition.Enums.InvoiceRecognition.DynamicsOCR;

namespace obletec.DocumentRecognition.DataObjects.OCR.Dynamics;

/// <summary>
/// The DynamicsJobOptions class contains the configuration to run the document recognition with individual locations of the fields to recognize
/// </summary>
public class DynamicsOCRJobOptions
{
    /// <summary>
    /// Gets or sets the document to recognize
    /// </summary>
    public byte[] FileBytes { get; set; }

    /// <summary>
    /// Gets or sets the requested format of the result
    /// </summary>
    public RequestedFormat RequestedFormat { get; set; }
}
