/*
 * Pulls text from a PDF through four extractors that run concurrently on the thread pool: an
 * HTML-based extractor, the Syncfusion and PDFium extractors and the OcrSpaceAPI service. Their
 * outputs are concatenated with no separator, in that fixed order. An extractor that throws is
 * logged and adds nothing, and the total elapsed time is logged at debug level.
 */
using obletec.DocumentRecognition.PDFTextExtraction;
using obletec.DocumentRecognition.PDFTextExtraction.OcrSpaceAPI;
using obletec.DocumentRecognition.PDFTextExtraction.SandwichPDF;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace obletec.DocumentRecognition.InvoiceRecognition
{
    public static class TextExtraction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        public static async Task<StringBuilder> GetTextFromPDFAsync(byte[] fileBytes, List<int> pageNumbersToExtract)
        {
            var sb = new StringBuilder();

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            var spirePDFhtml = Task.Run(() => HtmlExtraction.GetTextFromHtmlConvertedPDFviaSpirePDF(fileBytes, pageNumbersToExtract));
            var syncFusion = Task.Run(() => PDFTextExtraction.Extraction.GetTextviaSyncfusion(fileBytes, pageNumbersToExtract));
            var pDFiumwithDML = Task.Run(() => PDFTextExtraction.Extraction.GetTextviaPDFium(fileBytes, pageNumbersToExtract));

            // Task.Run unwraps the async call's task, so ocrSpaceTask is a Task<StringBuilder>
            // like the other three and fits in the same array.
            var ocrSpaceTask = Task.Run(() => obletec.DocumentRecognition.PDFTextExtraction.OcrSpaceAPI.Service.GetTextAsync(fileBytes, pageNumbersToExtract, true));

            var tasks = new[] { spirePDFhtml, syncFusion, pDFiumwithDML, ocrSpaceTask }.ToList().Select(AwaitAndProcessAsync);

            // WhenAll returns results in input order, so the text is appended in array order
            // regardless of which extractor finishes first.
            var results = await Task.WhenAll(tasks).ConfigureAwait(false);

            foreach(var stringBuilder in results)
                sb.Append(stringBuilder);

            stopwatch.Stop();

            log.Debug($"Text Extraction Time {stopwatch.ElapsedMilliseconds} ms");

            return sb;
        }

        /// <summary>
        /// Turns a faulted extractor into an empty StringBuilder after logging, so one failure does
        /// not discard the other extractors' text.
        /// </summary>
        private static async Task<StringBuilder> AwaitAndProcessAsync(Task<StringBuilder> task)
        {
            try
            {
                return await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return new StringBuilder();
            }
        }
    }
}
