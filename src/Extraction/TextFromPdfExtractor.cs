/*
 * Collects text from a PDF by running many engines and concatenating all their output, so the same
 * content can appear several times. Two parsers and four OCR.space variants run on the raw PDF
 * first. Only after all of them finish are the selected pages rendered to images, and each image
 * then goes through the three image engines. Both stages append results in task order, not in
 * completion order.
 */
using obletec.DocumentRecognition.PDFTextExtraction.OcrSpaceAPI;
using obletec.DocumentRecognition.Tesseract;
using obletec.Pdf.Common;
using obletec.DocumentRecognition.DataObjects.PDFtoImage;
using ImageMagick;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static obletec.DocumentRecognition.Helper.AsyncHelper;

namespace obletec.DocumentRecognition.Extraction
{
    using Service = PDFTextExtraction.OcrSpaceAPI.Service;

    internal class TextFromPdfExtractor
    {
        internal static async Task<StringBuilder> GetText(byte[] fileBytes, List<int> pageNumbersToExtract, string language = "deu")
        {
            StringBuilder sb = new StringBuilder();

            Task<StringBuilder> taskSyncfusion = Task.Run(() => PDFTextExtraction.Extraction.GetTextviaSyncfusionAsync(fileBytes, pageNumbersToExtract));
            Task<StringBuilder> taskPDFium = Task.Run(() => PDFTextExtraction.Extraction.GetTextviaPDFiumAsync(fileBytes, pageNumbersToExtract));
            // The four OCR.space calls cover each combination of the bool flag with and without
            // the "2" argument.
            Task<StringBuilder> taskOCR = Task.Run(() => Service.GetTextAsync(fileBytes, pageNumbersToExtract, false));
            Task<StringBuilder> taskOCRv1 = Task.Run(() => Service.GetTextAsync(fileBytes, pageNumbersToExtract, true));
            Task<StringBuilder> taskOCR2v2 = Task.Run(() => Service.GetTextAsync(fileBytes, pageNumbersToExtract, false, "2"));
            Task<StringBuilder> taskOCR2v1 = Task.Run(() => Service.GetTextAsync(fileBytes, pageNumbersToExtract, true, "2"));

            List<Task<StringBuilder>> list = new List<Task<StringBuilder>>()
                {
                    taskSyncfusion,
                    taskPDFium,
                    taskOCR,
                    taskOCRv1,
                    taskOCR2v2,
                    taskOCR2v1,
                };

            foreach (var res in await Task.WhenAll(list.Select(AwaitAndProcessAsync)).ConfigureAwait(false))
                sb.Append(res);

            // Rendering uses the same page list, so the text and image stages cover the same
            // pages.
            ConvertResult result = await new PdfToImageService(new JobOptions() { FileBytes = fileBytes, PagesToConvert = pageNumbersToExtract }).StartConvertionAsync();

            list = new List<Task<StringBuilder>>();
            // The page images are disposed once all their engines are done.
            List<MagickImage> images = result.Files.Select(file => new MagickImage(file.Data)).ToList();
            foreach (var image in images)
            {
                list.AddRange(TextFromImageExtractor.GetTasks(image, language: language));
            }

            foreach (var res in await Task.WhenAll(list.Select(AwaitAndProcessAsync)).ConfigureAwait(false))
                sb.Append(res);

            // Disposal waits for Task.WhenAll because the image tasks clone each page image only
            // when they start. Each page yields three tasks, so two pages give six.
            images.ForEach(image => image.Dispose());

            return sb;
        }       
    }
}
