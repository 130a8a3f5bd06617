/*
 * Runs one OCR job over images and returns the extracted text in an OCRResult. The options given
 * to the constructor are checked only when StartOCRAsync runs, and are then passed to
 * OCR.GetTextListFromImagesAsync. Any exception replaces the result with a new one that holds the
 * message and stack trace. The elapsed time is set on the result in the finally block.
 */
using obletec.DocumentRecognition.DataObjects.OCR;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;

namespace obletec.DocumentRecognition
{
    public class OCRService
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Null when the parameterless constructor is used, and StartOCRAsync then returns an error
        /// result.
        /// </summary>
        private JobOptions _OCRJobOptions;

        public OCRService()
        {
            log.Info($"Init OCR Service");
        }

        public OCRService(JobOptions options) : this()
        {
            _OCRJobOptions = options;
        }

        public async Task<OCRResult> StartOCRAsync()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Created before the try so that the finally block has a non-null object to set the
            // time on, whichever path is taken.
            OCRResult result = new OCRResult();

            try
            {
                if (_OCRJobOptions == null)
                {
                    throw new ArgumentNullException("OCRJobOptions");
                }

                log.Info($"**** Start processing job ****{Environment.NewLine}{Environment.NewLine}");

                log.Debug($"Starting to get Text from Image (OCR)");
                OCR.OCR ocr = new OCR.OCR();
                // ConfigureAwait(false) lets the rest of the method continue on a thread pool
                // thread rather than on the caller's context.
                result.ExtractedText = await ocr.GetTextListFromImagesAsync(_OCRJobOptions).ConfigureAwait(false);

                log.Info($"**** Processing completed ****{Environment.NewLine}{Environment.NewLine}");
            }
            catch (Exception ex)
            {
                log.Error(ex);

                // The result is replaced rather than amended, so any text already set is dropped
                // on failure.
                result = new OCRResult
                {
                    ExceptionMessage = $"{ex.Message}{Environment.NewLine}************* STACK *************{Environment.NewLine}{ex.StackTrace}"
                };
            }
            finally
            {
                // Stop and calculate elapsed time.
                stopwatch.Stop();
                result.ProcessingTimeInMilliseconds = stopwatch.ElapsedMilliseconds;
            }

            return result;
        }
    }
}
