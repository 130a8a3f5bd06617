/*
 * Input to ConvertImagesToPDFAsync: the image files, each drawn onto its own page, and the one
 * page size used for every page.
 */
using DOModel = obletec.DocumentRecognition.Model.Enums.ImagetoPDF;
using System.Collections.Generic;
using obletec.WebApi.BaseModel.Common.v2;

namespace obletec.DocumentRecognition.DataObjects.ImagetoPDF
{
    public class JobOptions
    {
        public List<File> Files { get; set; }
        public DOModel.PDFPageSize Size { get; set; }
    }
}
