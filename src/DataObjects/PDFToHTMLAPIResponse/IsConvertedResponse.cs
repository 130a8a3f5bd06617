/*
 * Carries a status string and a download URL as settable properties.
 */
namespace obletec.DocumentRecognition.DataObjects.PDFToHtmlAPIResponse
{
    public class IsConvertedResponse
    {
        public string status { get; set; }
        public string download_url { get; set; }
    }
}
