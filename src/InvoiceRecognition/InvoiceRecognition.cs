/*
 * Runs one recognition job. It checks the JobOptions, then uses Extractor to get text and a
 * line-item table from the file bytes. It hands the extracted text to each recognizer whose flag
 * is set in RecognitionModules and gathers their outputs into one RecognitionResult.
 * ValidateOptions must pass before extraction starts. Each recognizer receives only the extracted
 * text and never another recognizer's output.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Threading.Tasks;

using log4net;

using obletec.DocumentRecognition.Extraction;
using obletec.DocumentRecognition.Helper;

using obletec.DocumentRecognition.Enums.InvoiceRecognition;
using obletec.DocumentRecognition.DataObjects;
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

namespace obletec.DocumentRecognition.InvoiceRecognition
{
    public class InvoiceRecognition
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public async Task<RecognitionResult> GetRecognizedDataAsync(JobOptions options)
        {
            // Validation comes first, so a bad job throws before any extraction work is done, and
            // its exceptions reach the caller unchanged.
            this.ValidateOptions(options);

            RecognitionResult result = new RecognitionResult();
            

            ExtractionData extractedData = await Extractor.GetExtractionDataAsync(options.FileBytes, options.PagesToExtract);

            // RecognitionModules is a flag set, so each module is tested on its own and several
            // can run in one job. Properties for modules that are not selected keep whatever
            // RecognitionResult sets them to.
            if (options.RecognitionModules.HasFlag(RecognitionModules.InvoiceNumber))
            {
                result.InvoiceNumbers = InvoiceNumber.GetData(extractedData.Text);
            }

            if (options.RecognitionModules.HasFlag(RecognitionModules.InvoiceDate))
            {
                result.InvoiceDates = InvoiceDate.GetData(extractedData.Text);
            }
            if (options.RecognitionModules.HasFlag(RecognitionModules.DueDate))
            {
                result.DueDates = DueDate.GetData(extractedData.Text);
            }

            if (options.RecognitionModules.HasFlag(RecognitionModules.InvoiceTotal))
            {
                result.InvoiceTotals = InvoiceTotal.GetData(extractedData.Text);
            }

            if (options.RecognitionModules.HasFlag(RecognitionModules.VATId))
            {
                // VAT ID recognition is the only asynchronous module here, and it is awaited in
                // place, so the modules run one after another.
                result.VATIds = await VATId.GetDataAsync(extractedData.Text);
            }

            if (options.RecognitionModules.HasFlag(RecognitionModules.IBAN))
            {
                result.IBANs = IBAN.GetData(extractedData.Text);
            }

            if (options.RecognitionModules.HasFlag(RecognitionModules.SWIFT))
            {
                result.SWIFTCodes = SWIFT.GetData(extractedData.Text);
            }

            if (options.RecognitionModules.HasFlag(RecognitionModules.VAT))
            {
                result.VATs = VAT.GetData(extractedData.Text);
            }

            if (options.RecognitionModules.HasFlag(RecognitionModules.InvoiceLineItemTable))
            {
                // The line-item table is not recognized from text; it is taken as it is from the
                // extraction result.
                result.InvoicePositionTableList = extractedData.InvoicePositionTable;
            }
            // Completed is set only after every selected module has returned, because an exception
            // from any of them leaves this method without a result.
            result.State = Enums.InvoiceRecognition.ResultState.Completed;


            return result;
        }

        private void ValidateOptions(JobOptions options)
        {
            // Comparing against None rejects a job that has no module flag set.
            if (options.RecognitionModules.Equals(RecognitionModules.None))
            {
                throw new Exception("RecognitionModules not set!");
            }

            if (options.FileBytes == null)
            {
                throw new Exception("No file!");
            }

            // Only PDF input needs page numbers, and PagesToExtract is not checked here for other
            // file types.
            if (options.FileBytes != null && PDFHelper.IsPDFMimeType(options.FileBytes))
            {
                if (options.PagesToExtract == null || options.PagesToExtract.Count == 0)
                {
                    throw new Exception("Pages to extract List is not definied or empty, specified page numbers!");
                }
            }

        }
    }
}
