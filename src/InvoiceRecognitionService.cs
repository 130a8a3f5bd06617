/*
 * Runs one invoice recognition job and reports it as a RecognitionResult. The constructor that
 * takes JobOptions first chains to the parameterless one, which logs and calls
 * Init.RegisterLicense, and then stores the options. AutomaticInvoiceRecognitionAsync passes those
 * options to InvoiceRecognition.GetRecognizedDataAsync. It catches exceptions from the job and
 * returns them as an error result, and it stamps the elapsed time on the result it returns.
 */
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;
using obletec.DocumentRecognition.Enums.InvoiceRecognition;
using obletec.DocumentRecognition.InvoiceRecognition;
using obletec.SyncFusion.License;
using log4net;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;

namespace obletec.DocumentRecognition
{
    public class InvoiceRecognitionService
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public InvoiceRecognitionService()
        {
            log.Info($"Init DocumentRecognition Service");
            // This runs once per instance, and also when the options constructor is used, because
            // that constructor chains here through this().
            Init.RegisterLicense();
        }

        /// <summary>
        /// Stays null when the parameterless constructor is used, and
        /// AutomaticInvoiceRecognitionAsync then reports that as an error result.
        /// </summary>
        private JobOptions _InvoiceRecognitionJobOptions;

        public InvoiceRecognitionService(JobOptions invoiceRecognitionJobOptions) : this()
        {
            _InvoiceRecognitionJobOptions = invoiceRecognitionJobOptions;
        }

        public async Task<RecognitionResult> AutomaticInvoiceRecognitionAsync()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            RecognitionResult result = null;

            try
            {
                // The missing-options case is thrown inside the try, so the catch below turns it
                // into an Error result with the ArgumentNullException message and stack.
                if (_InvoiceRecognitionJobOptions == null)
                {
                    throw new ArgumentNullException("InvoiceRecognitionJobOptions");
                }

                log.Info($"**** Start processing job ****{Environment.NewLine}{Environment.NewLine}");

                log.Debug($"Starting Invoice Document Recognition");
                InvoiceRecognition.InvoiceRecognition invoiceRecognition = new InvoiceRecognition.InvoiceRecognition();

                result = await invoiceRecognition.GetRecognizedDataAsync(_InvoiceRecognitionJobOptions).ConfigureAwait(false);

                log.Info($"**** Processing completed ****{Environment.NewLine}{Environment.NewLine}");
            }
            catch (Exception ex)
            {
                log.Error(ex);

                // Message and stack trace are joined with a marker line so that both fit in the
                // single ExceptionMessage string.
                result = new RecognitionResult
                {
                    State = ResultState.Error,
                    ExceptionMessage = $"{ex.Message}{Environment.NewLine}************* STACK *************{Environment.NewLine}{ex.StackTrace}"
                };
            }
            finally
            {
                // Stop and calculate elapsed time.
                stopwatch.Stop();
                // Runs on both the success and the error path, so the time covers the options
                // check, the recognition and the error handling.
                result.ProcessingTimeInMilliseconds = stopwatch.ElapsedMilliseconds;
            }

            return result;
        }
    }
}
