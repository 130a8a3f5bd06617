/*
 * Response object carrying a list of files, an exception message and a processing time in
 * milliseconds, exposed through the IResponse contract.
 */
using obletec.DocumentRecognition.Model.PdfToImage;
using obletec.WebApi.BaseModel.Common.v2;
using System.Collections.Generic;

namespace obletec.DocumentRecognition.DataObjects.PDFtoImage
{
    public class ConvertResult : IResponse
    {
        public string ExceptionMessage { get; set; }
        public List<WebApi.BaseModel.Common.v2.File> Files{ get; set; }
        public long ProcessingTimeInMilliseconds { get; set; }
    }
}
