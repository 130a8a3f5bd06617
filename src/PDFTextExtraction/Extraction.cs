/*
 * Pulls text from chosen pages of a PDF held in memory, using either the Syncfusion parser or
 * PDFium. Each comes as a blocking method and as a Task.Run wrapper with the same body. Page
 * numbers are 1-based and are read in list order. Each page with non-whitespace text is appended
 * after a separator naming the page and the method. Errors are not rethrown: the message is
 * appended to the text built so far and the exception is logged, so callers get partial text plus
 * an error line.
 */
using log4net;
using PdfiumViewer;
using Syncfusion.Pdf.Parsing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace obletec.DocumentRecognition.PDFTextExtraction
{
    public static class Extraction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// {0} is the page number and {1} the method name, and the doubled braces keep them as
        /// placeholders inside the interpolated string. For page 3 through Syncfusion, the
        /// separator reads "PAGE 3 (GetTextviaSyncfusion)" between new lines.
        /// </summary>
        private static readonly string _PDFPageSeparator = $"{Environment.NewLine} ***** ***** PAGE {{0}} ({{1}}) ***** ***** {Environment.NewLine}";

        /// <summary>
        /// Get Text via Syncfusion
        /// </summary>
        /// <param name="fileBytes">Byte Array of PDF File</param>
        /// <param name="pageNumbersToExtract">Page Numbers to analyze</param>
        /// <returns>Extracted Text</returns>
        public static StringBuilder GetTextviaSyncfusion(byte[] fileBytes, List<int> pageNumbersToExtract)
        {
            log.Debug($"Get Text via SyncFusion");
            StringBuilder stringbuilderResult = new StringBuilder();

            try
            {
                using (PdfLoadedDocument loadedDocument = new PdfLoadedDocument(fileBytes))
                {
                    // Pages are visited in the given order, so a duplicate is extracted twice and
                    // an unsorted list gives text out of page order.
                    foreach (int pageNumberToExtract in pageNumbersToExtract)
                    {
                        // break ends the whole loop at the first number past the last page, so
                        // later numbers are skipped even if valid. With 5 pages and the list 2, 7,
                        // 3, only page 2 is read.
                        if (pageNumberToExtract > loadedDocument.PageCount)
                        {
                            break;
                        }

                        log.Debug($"GetText for Page: {pageNumberToExtract}");

                        // Turns the 1-based number into the 0-based index. The check above only
                        // bounds the number from above.
                        string pageText = loadedDocument.Pages[pageNumberToExtract - 1].ExtractText(true);
                        // Blank pages add neither text nor a separator, so they leave nothing in
                        // the result.
                        if (!string.IsNullOrWhiteSpace(pageText))
                        {
                            stringbuilderResult.Append(string.Format(_PDFPageSeparator, pageNumberToExtract, "GetTextviaSyncfusion"));
                            stringbuilderResult.Append(pageText);
                        }
                    }

                    loadedDocument.Close(true);
                }
            }
            catch (Exception ex)
            {
                // Text from pages read before the failure stays in the builder, with this line
                // appended after it.
                stringbuilderResult.AppendLine($"[SyncFusion] Error while getting Text from PDF -> {ex.Message}");
                log.Error(ex);
            }

            return stringbuilderResult;
        }

        /// <summary>
        /// Get Text via Syncfusion Async
        /// </summary>
        /// <param name="fileBytes">Byte Array of PDF File</param>
        /// <param name="pageNumbersToExtract">Page Numbers to analyze</param>
        /// <returns>Extracted Text</returns>
        public static async Task<StringBuilder> GetTextviaSyncfusionAsync(byte[] fileBytes, List<int> pageNumbersToExtract)
        {
            // Same body as GetTextviaSyncfusion, run on a thread pool thread so the caller is not
            // blocked. Errors are still caught inside, so they come back as text rather than as a
            // faulted task.
            return await Task.Run<StringBuilder>(() =>
            {
                log.Debug($"Get Text via SyncFusion");
                StringBuilder stringbuilderResult = new StringBuilder();

                try
                {
                    using (PdfLoadedDocument loadedDocument = new PdfLoadedDocument(fileBytes))
                    {
                        foreach (int pageNumberToExtract in pageNumbersToExtract)
                        {
                            if (pageNumberToExtract > loadedDocument.PageCount)
                            {
                                break;
                            }

                            log.Debug($"GetText for Page: {pageNumberToExtract}");

                            string pageText = loadedDocument.Pages[pageNumberToExtract - 1].ExtractText(true);
                            if (!string.IsNullOrWhiteSpace(pageText))
                            {
                                stringbuilderResult.Append(string.Format(_PDFPageSeparator, pageNumberToExtract, "GetTextviaSyncfusion"));
                                stringbuilderResult.Append(pageText);
                            }
                        }

                        loadedDocument.Close(true);
                    }
                }
                catch (Exception ex)
                {
                    stringbuilderResult.AppendLine($"[SyncFusion] Error while getting Text from PDF -> {ex.Message}");
                    log.Error(ex);
                }

                return stringbuilderResult;
            });
        }

        /// <summary>
        /// Get Text via PDFium
        /// </summary>
        /// <param name="fileBytes">Byte Array of PDF File</param>
        /// <param name="pageNumbersToExtract">Page Numbers to analyze</param>
        /// <returns>Extracted Text</returns>
        public static StringBuilder GetTextviaPDFium(byte[] fileBytes, List<int> pageNumbersToExtract)
        {
            log.Debug($"Get Text via PDFium");
            StringBuilder stringbuilderResult = new StringBuilder();

            try
            {
                // Subscribes Resolver.PdfiumResolver_Resolve to PdfiumResolver.Resolve on each
                // call, before loading. That handler picks which pdfium.dll to load from the App
                // Service check and the process bitness.
                PdfiumResolver.Resolve += new PdfiumResolveEventHandler(PDFium.Resolver.PdfiumResolver_Resolve);

                // PdfDocument.Load reads from a stream, so the bytes are wrapped in a
                // MemoryStream, which is disposed after the document.
                using (MemoryStream ms = new MemoryStream(fileBytes))
                {
                    using (PdfDocument pdfDocument = PdfDocument.Load(ms))
                    {
                        foreach (int pageNumberToExtract in pageNumbersToExtract)
                        {
                            if (pageNumberToExtract > pdfDocument.PageCount)
                            {
                                break;
                            }

                            log.Debug($"GetText for Page via PDFium: {pageNumberToExtract}");

                            // GetPdfText takes the 0-based page index.
                            string pageText = pdfDocument.GetPdfText(pageNumberToExtract - 1);
                            if (!string.IsNullOrWhiteSpace(pageText))
                            {
                                stringbuilderResult.Append(string.Format(_PDFPageSeparator, pageNumberToExtract, "GetTextviaPDFium"));
                                stringbuilderResult.Append(pageText);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any text gathered before the failure is kept, with the error line appended after
                // it.
                stringbuilderResult.AppendLine($"[PDFium] Error while getting Text from PDF -> {ex.Message}");
                log.Error(ex);
            }

            return stringbuilderResult;
        }

        /// <summary>
        /// Get Text via PDFium Async
        /// </summary>
        /// <param name="fileBytes">Byte Array of PDF File</param>
        /// <param name="pageNumbersToExtract">Page Numbers to analyze</param>
        /// <returns>Extracted Text</returns>
        public static async Task<StringBuilder> GetTextviaPDFiumAsync(byte[] fileBytes, List<int> pageNumbersToExtract)
        {
            // Same body as GetTextviaPDFium inside Task.Run, so the resolver subscription and the
            // native load happen on the pool thread.
            return await Task.Run<StringBuilder>(() =>
            {
                log.Debug($"Get Text via PDFium");
                StringBuilder stringbuilderResult = new StringBuilder();

                try
                {
                    PdfiumResolver.Resolve += new PdfiumResolveEventHandler(PDFium.Resolver.PdfiumResolver_Resolve);

                    using (MemoryStream ms = new MemoryStream(fileBytes))
                    {
                        using (PdfDocument pdfDocument = PdfDocument.Load(ms))
                        {
                            foreach (int pageNumberToExtract in pageNumbersToExtract)
                            {
                                if (pageNumberToExtract > pdfDocument.PageCount)
                                {
                                    break;
                                }

                                log.Debug($"GetText for Page via PDFium: {pageNumberToExtract}");

                                string pageText = pdfDocument.GetPdfText(pageNumberToExtract - 1);
                                if (!string.IsNullOrWhiteSpace(pageText))
                                {
                                    stringbuilderResult.Append(string.Format(_PDFPageSeparator, pageNumberToExtract, "GetTextviaPDFium"));
                                    stringbuilderResult.Append(pageText);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    stringbuilderResult.AppendLine($"[PDFium] Error while getting Text from PDF -> {ex.Message}");
                    log.Error(ex);
                }

                return stringbuilderResult;
            });
        }
    }
}
