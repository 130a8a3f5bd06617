/*
 * Runs OCR over a whole image or PDF and converts the recognized text into the requested format,
 * reusing the same conversion method as invoice recognition. Failures never propagate: they are
 * captured in the result's exception message, and the elapsed processing time is recorded on every
 * result.
 */
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;
using obletec.DocumentRecognition.DataObjects.OCR.Dynamics;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace obletec.DocumentRecognition
{
    public class DynamicsOCRService
    {
        #region Fields

        private static readonly log4net.ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DynamicsOCRJobOptions DynamicsOCRJobOptions { get; set; }

        #endregion Fields

        #region Constructor

        public DynamicsOCRService()
        {
            log.Info("Init Dynamics OCR Service");
        }

        public DynamicsOCRService(DynamicsOCRJobOptions options) : this()
        {
            DynamicsOCRJobOptions = options;
        }

        #endregion Constructor

        /// <summary>
        /// Performs a OCR on the given image or PDF document.
        /// </summary>
        public async Task<DynamicsOCRResult> StartOCRAsync()
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            var result = new DynamicsOCRResult();

            try
            {
                if (DynamicsOCRJobOptions == null)
                {
                    // Thrown inside the try, so a missing configuration comes back as a result
                    // carrying this message and a stack trace.
                    throw new ArgumentNullException("DynamicsJobOptions");
                }

                log.Info($"**** Start processing job ****{Environment.NewLine}{Environment.NewLine}");

                log.Debug("Starting to get BaseRecognitionResult from Image (OCR)");
                var ocr = new OCR.OCR();
                
                var text = await ocr.GetTextListFromImagesAsync(new DataObjects.OCR.JobOptions
                { File = DynamicsOCRJobOptions.FileBytes }).ConfigureAwait(false);

                var sb = new StringBuilder().Append(text);
                
                // A null return means conversion failed; an empty list means OCR produced no text.
                var convertedText = DynamicsInvoiceRecognitionService.ConvertToTargetFormat(sb,
                    DynamicsOCRJobOptions.RequestedFormat, out var exception);

                result.RecognitionResults = new List<BaseRecognitionResult>();
                
                if (convertedText != null)
                {
                    result.RecognitionResults.AddRange(convertedText);
                }
                else
                {
                    result.ExceptionMessage = exception?.Message;
                }

                log.Info($"**** Processing completed ****{Environment.NewLine}{Environment.NewLine}");
            }
            catch (Exception e)
            {
                log.Error(e);
                // The partial result is replaced, so RecognitionResults is left null on this path,
                // while the finally block still sets the processing time on the new object.
                result = new DynamicsOCRResult()
                {
                    ExceptionMessage = $"{e.Message}{Environment.NewLine}************* STACK *************{Environment.NewLine}{e.StackTrace}"
                };
            }
            finally
            {
                stopwatch.Stop();
                // Set in finally so the elapsed time is recorded on both the success result and
                // the error result.
                result.ProcessingTimeInMilliseconds = stopwatch.ElapsedMilliseconds;
            }
            
            return result;
        }
    }
}
