namespace obletec.DocumentRecognition.Model.OCR;

/// <summary>
/// Marks the result of an OCR job.
/// </summary>
public interface IResponse
{
}
