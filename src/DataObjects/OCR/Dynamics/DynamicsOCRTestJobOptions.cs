using obletec.DocumentRecognition.DataObjects.InvoiceRecognition.Dynamics;

namespace obletec.DocumentRecognition.DataObjects.OCR.Dynamics;

/// <summary>
/// The DynamicsJobOptions class contains the configuration to run the document recognition with individual locations of the fields to recognize
/// </summary>
public class DynamicsOCRTestJobOptions
{
    /// <summary>
    /// Gets or sets the document to recognize
    /// </summary>
    public byte[] FileBytes { get; set; }

    /// <summary>
    /// Gets or sets the settings of the area to recognize
    /// </summary>
    public OCRSettings OCRSettings { get; set; }
}
