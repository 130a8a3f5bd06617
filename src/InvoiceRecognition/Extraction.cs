/*
 * Gathers text from a PDF for invoice recognition and checks whether a PDF has any extractable
 * text. ExtractDataAsync appends the combined text from TextExtraction.GetTextFromPDFAsync, a
 * newline and then the key-value text from table extraction, and it stores the detected position
 * tables. IsNotSearchablePDFAsync runs the Syncfusion and PDFium extractors in parallel and treats
 * a failure in either as empty text. It returns true when nothing remains after line breaks are
 * removed.
 */
using obletec.DocumentRecognition.DataObjects;
using obletec.DocumentRecognition.Model.TableExtraction;
using obletec.DocumentRecognition.PDFTextExtraction;
using obletec.DocumentRecognition.PDFTextExtraction.OcrSpaceAPI;
using log4net;
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace obletec.DocumentRecognition.InvoiceRecognition
{
    public static class Extraction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        public static async Task<ExtractionData> ExtractDataAsync(byte[] fileBytes, System.Collections.Generic.List<int> pagesToExtract)
        {
            System.Collections.Generic.List<InvoicePositionTable> positionTables = null;

            ExtractionData data = new ExtractionData();

            // text and data.Text are the same StringBuilder, so every append below lands in one
            // buffer.
            var text = data.Text;

            var pdftext = await TextExtraction.GetTextFromPDFAsync(fileBytes, pagesToExtract).ConfigureAwait(false);

            text.Append(pdftext);

            data.Text.Append(Environment.NewLine);

            // The out argument fills positionTables during this call, so the assignment on the
            // next line sees the tables found.
            data.Text.Append(TableExtraction.GetInvoicePositionTableAndKeyValuePairs(fileBytes, pagesToExtract, out positionTables));

            data.InvoicePositionTable = positionTables;

            return data;
        }

        internal static async Task<bool> IsNotSearchablePDFAsync(byte[] fileBytes, System.Collections.Generic.List<int> pagesToExtract)
        {
            var sbtext = new StringBuilder();

            var syncFusionExtractionTask = Task.Run(() => PDFTextExtraction.Extraction.GetTextviaSyncfusion(fileBytes, pagesToExtract));
            var pdfiumExtractionTask = Task.Run(() => PDFTextExtraction.Extraction.GetTextviaPDFium(fileBytes, pagesToExtract));

            // Each task is wrapped so that a failing extractor logs its exception and contributes
            // empty text instead of faulting WhenAll.
            var tasks = new Task<StringBuilder>[] { syncFusionExtractionTask, pdfiumExtractionTask }.ToList().Select(AwaitAndProcessAsync);
            var results = await Task.WhenAll(tasks).ConfigureAwait(false);

            foreach (var stringBuilder in results)
                sbtext.Append(stringBuilder);

            var text = sbtext.ToString()
                             .Replace(Environment.NewLine, string.Empty)
                             .Replace("\n", string.Empty)
                             .Replace("\r", string.Empty);

            // Only line breaks are removed, so text made only of spaces still returns false. If
            // both extractors fail or find nothing, the result is true.
            return text.Length == 0;
        }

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
