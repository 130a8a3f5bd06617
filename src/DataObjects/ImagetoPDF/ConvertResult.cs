/*
 * Holds one output File, an exception message and a processing time in milliseconds, exposed
 * through the IResponse contract.
 */
using obletec.DocumentRecognition.Model.ImageToPDF;
using obletec.WebApi.BaseModel.Common.v2;

namespace obletec.DocumentRecognition.DataObjects.ImagetoPDF
{
    public class ConvertResult : IResponse
    {
        public string ExceptionMessage { get; set; }
        public File File { get; set; }
        public long ProcessingTimeInMilliseconds { get; set; }
    }
}
