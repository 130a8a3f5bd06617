/*
 * Runs invoice recognition for one set of job options and returns a RecognitionResult stamped with
 * the elapsed time. Both constructors log and register the Syncfusion license. Only the options
 * constructor stores the JobOptions that StartInvoiceRecognitionAsync needs. Failures are returned
 * as an Error result rather than thrown.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

using obletec.DocumentRecognition.DataObjects;
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;
using obletec.DocumentRecognition.DataObjects.PDFToHtmlAPIResponse;
using obletec.DocumentRecognition.Enums.InvoiceRecognition;

using Newtonsoft.Json;
using System.Diagnostics;
using obletec.DocumentRecognition.InvoiceRecognition;
using Syncfusion.Licensing;

namespace obletec.DocumentRecognition
{
    public class Service
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set only by the one-argument constructor. After the parameterless one it stays null,
        /// which StartInvoiceRecognitionAsync reports as an error.
        /// </summary>
        private JobOptions _InvoiceRecognitionJobOptions;

        public Service()
        {
            log.Info($"Init DocumentRecognition Service");

            // Registering Syncfusion license key
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so logging and license registration
        /// happen before the options are stored.
        /// </summary>
        public Service(JobOptions invoiceRecognitionJobOptions) : this()
        {
            _InvoiceRecognitionJobOptions = invoiceRecognitionJobOptions;
        }

        public async Task<RecognitionResult> StartInvoiceRecognitionAsync()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            RecognitionResult result = null;
            try
            {
                // The catch below handles this throw, so callers get an Error result naming the
                // missing options instead of an exception.
                if (_InvoiceRecognitionJobOptions == null)
                    throw new ArgumentNullException("InvoiceRecognitionJobOptions");

                log.Info($"**** Start processing job ****" + Environment.NewLine + Environment.NewLine);

                log.Debug("Starting Invoice Document Recognition");
                InvoiceRecognition.InvoiceRecognition invoiceRecognition = new InvoiceRecognition.InvoiceRecognition();
                result = await invoiceRecognition.GetRecognizedDataAsync(_InvoiceRecognitionJobOptions).ConfigureAwait(false);

                log.Info($"**** Processing completed ****" + Environment.NewLine + Environment.NewLine);
            }
            catch (Exception e)
            {
                log.Error(e);

                result = new RecognitionResult();
                result.State = ResultState.Error;
                // The message and stack trace are joined into one string, separated by a marker
                // line.
                result.ExceptionMessage = $"{e.Message}{Environment.NewLine}************* STACK *************{Environment.NewLine}{e.StackTrace}";
            }
            finally
            {
                stopwatch.Stop();
                // Runs after success and failure alike, so the timing also covers any error
                // handling.
                result.ProcessingTimeInMilliseconds = stopwatch.ElapsedMilliseconds;
            }

            return result;
        }

    }
}
