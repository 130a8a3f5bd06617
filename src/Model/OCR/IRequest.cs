namespace obletec.DocumentRecognition.Model.OCR;

/// <summary>
/// Marks the options of an OCR job.
/// </summary>
public interface IRequest
{
}
