/*
 * Carries a status string and a job identifier as settable properties.
 */
namespace obletec.DocumentRecognition.DataObjects.PDFToHtmlAPIResponse
{
    public class ConvertingResponse
    {
        public string status { get; set; }
        public string jobId { get; set; }
    }
}
