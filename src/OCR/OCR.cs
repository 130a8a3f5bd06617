/*
 * Reads text from images: bytes are loaded with Magick.NET, short images are enlarged and
 * enhanced, then written to a stream and read by a German-language TesseractService. The async
 * entry point runs this path on a worker thread for the bytes in JobOptions, logging and
 * rethrowing failures. Wrappers accept an already loaded image or wrap the text in ExtractionData,
 * trimming trailing form feeds and newlines.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using obletec.DocumentRecognition.Tesseract;
using obletec.DocumentRecognition.DataObjects;
using obletec.DocumentRecognition.DataObjects.OCR;

using log4net;
using ImageMagick;

namespace obletec.DocumentRecognition.OCR
{
    internal class OCR
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public async Task<string> GetTextListFromImagesAsync(JobOptions options)
        {
            try
            {
                log.Debug("Starting Async Run to get Text from Images");

                // Task.Run keeps the blocking OCR work off the caller's thread, and
                // ConfigureAwait(false) lets the continuation resume without the captured context.
                return await Task.Run(() =>
                {
                    return GetTextFromImages(options.File).Text.ToString();
                }).ConfigureAwait(false);
            }
            catch (System.Exception ex)
            {
                log.Error(ex);
                // A bare throw rethrows after logging and keeps the original stack trace.
                throw;
            }
        }

        internal static ExtractionData GetExtractionDataFromImage(byte[] fileBytes)
        {
            ExtractionData extractionData = new ExtractionData();

            extractionData.Text.Append(GetTextFromImage(fileBytes));

            return extractionData;
        }

        internal static string GetTextFromImage(IMagickImage image)
        {
            using (var ms = new MemoryStream())
            {
                image.Write(ms);

                // The image is encoded to bytes and decoded again, so the byte overload applies
                // its scaling and enhancement here too.
                return GetTextFromImage(ms.ToArray()).TrimEnd('\f');
            }
        }
        
        internal static string GetTextFromImage(byte[] fileBytes)
        {
            string extractionResult = string.Empty;

            //Image enhancements
            using IMagickImage magickImage = new MagickImage(fileBytes);
            magickImage.Quality = 100;

            //Set Image Scale
            if (magickImage.Height < 80)
            {
                var scaleHeight = 80;
                // Width is scaled by the same factor as height, truncated to a whole number: a
                // 300x40 image becomes 600x80.
                var scaleWidth = decimal.ToInt32(Math.Truncate((decimal)magickImage.Width * scaleHeight / magickImage.Height));

                var geometry = new MagickGeometry((uint)scaleWidth, (uint)scaleHeight);
                magickImage.Resize(geometry);

                magickImage.Sharpen(10, 30);
                magickImage.BrightnessContrast(new Percentage(0), new Percentage(20));
            }
            using (MemoryStream imageStream = new MemoryStream())
            {
                magickImage.Write(imageStream);

                //==========================
                //Get image content as text
                TesseractService tesseract = new TesseractService("deu");
                // The form feed and newline characters that Tesseract leaves at either end of its
                // output are stripped.
                extractionResult = tesseract.GetText(new Stream[1] { imageStream }).Trim('\f', '\n');
            }

            return extractionResult;
        }

        internal static ExtractionData GetTextFromImages(byte[] image)
        {
            ExtractionData extractionData = new ExtractionData();
            string extractionResult = GetTextFromImage(image);

            // Every trailing carriage return or line feed is removed, in any order, before the
            // text is appended.
            extractionData.Text.Append(extractionResult.TrimEnd(Environment.NewLine.ToCharArray()));

            return extractionData;
        }
    }
}
