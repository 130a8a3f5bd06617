/*
 * Builds one PDF from a list of encoded images, one image per page, inside a thread-pool task. It
 * maps the requested page-size enum onto Syncfusion's page size. It decodes each image with
 * SkiaSharp only to read its pixel dimensions, then draws it with Syncfusion at the top-left
 * corner, scaled down to fit the page's client area. The document is then saved to memory and
 * returned as an application/pdf file. An exception is logged and rethrown to the caller.
 */
using obletec.DocumentRecognition.DataObjects.ImagetoPDF;
using obletec.WebApi.BaseModel.Common.v2;
using log4net;
using SkiaSharp;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using DOModel = obletec.DocumentRecognition.Model.Enums.ImagetoPDF;

namespace obletec.DocumentRecognition.ImagetoPDF
{
    internal class ImagetoPDF
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The build runs inside Task.Run, so the caller awaits it without blocking its own thread.
        /// A null options.Files throws NullReferenceException in the foreach, which is logged and
        /// rethrown like any other failure.
        /// </summary>
        public async Task<WebApi.BaseModel.Common.v2.File> ConvertImagesToPDFAsync(JobOptions options)
        {
            try
            {
                return await Task.Run(() =>
                    {
                        var outPut = new PdfDocument();

                        // The size is set on the document's PageSettings before any page is added,
                        // so every page created in the loop below takes this size.
                        var pagesettings = outPut.PageSettings;

                        // Each enum member maps to the Syncfusion size of the same name. A value
                        // with no case, such as an out-of-range integer cast to the enum, throws
                        // NotImplementedException before any page is drawn.
                        switch (options.Size)
                        {
                            case DOModel.PDFPageSize.Letter:
                                pagesettings.Size = PdfPageSize.Letter;
                                break;
                            case DOModel.PDFPageSize.HalfLetter:
                                pagesettings.Size = PdfPageSize.HalfLetter;
                                break;
                            case DOModel.PDFPageSize.Flsa:
                                pagesettings.Size = PdfPageSize.Flsa;
                                break;
                            case DOModel.PDFPageSize.ArchA:
                                pagesettings.Size = PdfPageSize.ArchA;
                                break;
                            case DOModel.PDFPageSize.ArchB:
                                pagesettings.Size = PdfPageSize.ArchB;
                                break;
                            case DOModel.PDFPageSize.ArchC:
                                pagesettings.Size = PdfPageSize.ArchC;
                                break;
                            case DOModel.PDFPageSize.ArchD:
                                pagesettings.Size = PdfPageSize.ArchD;
                                break;
                            case DOModel.PDFPageSize.ArchE:
                                pagesettings.Size = PdfPageSize.ArchE;
                                break;
                            case DOModel.PDFPageSize.B5:
                                pagesettings.Size = PdfPageSize.B5;
                                break;
                            case DOModel.PDFPageSize.B4:
                                pagesettings.Size = PdfPageSize.B4;
                                break;
                            case DOModel.PDFPageSize.B3:
                                pagesettings.Size = PdfPageSize.B3;
                                break;
                            case DOModel.PDFPageSize.B2:
                                pagesettings.Size = PdfPageSize.B2;
                                break;
                            case DOModel.PDFPageSize.B1:
                                pagesettings.Size = PdfPageSize.B1;
                                break;
                            case DOModel.PDFPageSize.Letter11x17:
                                pagesettings.Size = PdfPageSize.Letter11x17;
                                break;
                            case DOModel.PDFPageSize.B0:
                                pagesettings.Size = PdfPageSize.B0;
                                break;
                            case DOModel.PDFPageSize.A9:
                                pagesettings.Size = PdfPageSize.A9;
                                break;
                            case DOModel.PDFPageSize.A8:
                                pagesettings.Size = PdfPageSize.A8;
                                break;
                            case DOModel.PDFPageSize.A7:
                                pagesettings.Size = PdfPageSize.A7;
                                break;
                            case DOModel.PDFPageSize.A6:
                                pagesettings.Size = PdfPageSize.A6;
                                break;
                            case DOModel.PDFPageSize.A5:
                                pagesettings.Size = PdfPageSize.A5;
                                break;
                            case DOModel.PDFPageSize.A4:
                                pagesettings.Size = PdfPageSize.A4;
                                break;
                            case DOModel.PDFPageSize.A3:
                                pagesettings.Size = PdfPageSize.A3;
                                break;
                            case DOModel.PDFPageSize.A2:
                                pagesettings.Size = PdfPageSize.A2;
                                break;
                            case DOModel.PDFPageSize.A1:
                                pagesettings.Size = PdfPageSize.A1;
                                break;
                            case DOModel.PDFPageSize.A0:
                                pagesettings.Size = PdfPageSize.A0;
                                break;
                            case DOModel.PDFPageSize.Legal:
                                pagesettings.Size = PdfPageSize.Legal;
                                break;
                            case DOModel.PDFPageSize.Note:
                                pagesettings.Size = PdfPageSize.Note;
                                break;
                            case DOModel.PDFPageSize.A10:
                                pagesettings.Size = PdfPageSize.A10;
                                break;
                            case DOModel.PDFPageSize.Ledger:
                                pagesettings.Size = PdfPageSize.Ledger;
                                break;
                            default:
                                throw new NotImplementedException($"Unknown PDF Page Size '{options.Size}'");
                        }

                        foreach (var image in options.Files)
                        {

                            // One new page per image, in list order.
                            var page = outPut.Pages.Add();
                            var graphics = page.Graphics;

                            
                            // The same bytes are read twice: SkiaSharp decodes them only for the
                            // pixel width and height, and Syncfusion's PdfBitmap supplies the
                            // image that is drawn. If SkiaSharp cannot decode the data,
                            // FromEncodedData returns null and reading Width throws.
                            using (var stream = new MemoryStream(image.Data))
                            using (var skImage = SKImage.FromEncodedData(stream))
                            using (var pdfImage = new PdfBitmap(new MemoryStream(image.Data)))
                            {
                                // Pixel dimensions are compared directly with the client size, so
                                // one image pixel is treated as one page unit.
                                var clientSize = page.Graphics.ClientSize;

                                // façonnage
                                float imageClientWidth = clientSize.Width;
                                float imageClientHeight = clientSize.Height;

                                float imageWidth = skImage.Width;
                                float imageHeight = skImage.Height;

                                // Shrinks to fit the width first and keeps the aspect ratio: a
                                // 1200x900 image on a 500x750 area gives a ratio of 2.4 and a size
                                // of 500x375.
                                if (imageWidth > imageClientWidth)
                                {
                                    double ratio = imageWidth / imageClientWidth;

                                    imageWidth = imageClientWidth;

                                    imageHeight = (float)(imageHeight / ratio);
                                }

                                // Then fits the height, starting from the size already reduced
                                // above: 400x1500 on a 500x750 area skips the width step, gives a
                                // ratio of 2 and a size of 200x750. Images smaller than the area
                                // are never enlarged.
                                if (imageHeight > imageClientHeight)
                                {
                                    double ratio = imageHeight / imageClientHeight;

                                    imageHeight = imageClientHeight;

                                    imageWidth = (float)(imageWidth / ratio);
                                }

                                // on insère l'image
                                graphics.DrawImage(pdfImage, 0, 0, imageWidth, imageHeight);
                            }

                        }

                        // The document is saved to memory, then Close(true) releases it. ToArray
                        // copies the whole buffer whatever Position is, so the returned bytes are
                        // the complete PDF.
                        using (var outPutMem = new MemoryStream())
                        {
                            outPut.Save(outPutMem);

                            outPutMem.Position = 0;

                            outPut.Close(true);

                            return new WebApi.BaseModel.Common.v2.File { Data = outPutMem.ToArray(), Mime = "application/pdf" };
                        }
                    }
                );
            }
            catch (Exception ex)
            {
                // Awaiting Task.Run unwraps the task's exception, so the original exception type
                // is logged here and the bare throw rethrows it with its stack trace.
                log.Error(ex);
                throw;
            }
        }
    }
}
