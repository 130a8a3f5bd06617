namespace obletec.DocumentRecognition.Model.PdfToImage;

/// <summary>
/// Marks the result of a PDF to image conversion.
/// </summary>
public interface IResponse
{
}
