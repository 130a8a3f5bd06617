/*
 * Sends an image or single PDF pages to the OCR.Space parse/image endpoint and collects the parsed
 * text. GetTextFromImageAsync turns the image to grayscale, scales it under 2500 by 1800, and
 * lowers the JPEG quality in steps before a single upload. GetTextAsync splits a PDF into one-page
 * documents and posts them one after another. Both build a new RestClient for each request, with
 * the base URL taken from OCRSPACE_API_URL when it is set. Both return null instead of partial
 * text when a request fails.
 */
using OcrSpaceAPIResponse = obletec.DocumentRecognition.DataObjects.OcrSpaceAPIResponse;
using ByteSizeLib;
using ImageMagick;
using log4net;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace obletec.DocumentRecognition.PDFTextExtraction.OcrSpaceAPI
{
    public static class Service
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly string _OCRSpacePageSeparator = $"{Environment.NewLine} ***** ***** OCRSPACE PAGE {{0}} ***** ***** {Environment.NewLine}";

        /// <summary>
        /// Sent as the apikey header on every request in both methods.
        /// </summary>
        private static string _APIKEY = "YOUR_OCRSPACE_API_KEY";

        public static async Task<StringBuilder> GetTextFromImageAsync(IMagickImage image, bool isTable)
        {
            // Start the clock.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            var result = new StringBuilder();

            // The header is written before the request, but a failure returns null, so callers
            // only see it together with the text.
            result.AppendLine($"{Environment.NewLine} ***** ***** Image to Text (OCR.Space - Table: {isTable}) ***** ***** {Environment.NewLine}");

            try
            {
                log.Debug($"Open connection to OCR.Space...");

                log.Debug($"OCR.Space Timeout {Consts.InvoiceRecognition.WebRequestSettings.Timeout.TotalMilliseconds}");
                // Reads the base URL from the environment on each call and falls back to the
                // public endpoint when the variable is unset.
                var client = new RestClient(Environment.GetEnvironmentVariable("OCRSPACE_API_URL") ?? "https://api.ocr.space");
                client.UseNewtonsoftJson();

                var request = new RestRequest
                {
                    Method = Method.Post,
                    Resource = "parse/image",
                    Timeout = Convert.ToInt32(Consts.InvoiceRecognition.WebRequestSettings.Timeout.TotalMilliseconds),
                    AlwaysMultipartFormData = true,
                    RequestFormat = DataFormat.None
                };
                request.AddHeader("apikey", _APIKEY);

                // bool.ToString gives "True" or "False", and ToLower makes the field "true" or
                // "false".
                request.AddParameter("isTable", isTable.ToString().ToLower());
                // The image route fixes engine 1, while GetTextAsync lets the caller choose the
                // engine.
                request.AddParameter("OCREngine", "1");
                request.AddParameter("language", "ger");
                request.AddParameter("filetype", "JPG");

                // Setting the format means the later ToByteArray calls without a format argument
                // still write JPEG.
                image.Format = MagickFormat.Jpg;

                // reduce image quality

                image.Grayscale();

                var maxValuesOCRSpace = new
                {
                    height = 2500,
                    width = 1800
                };

                // The smaller of the two ratios sets the scale, so both limits hold. For example,
                // 3000x2000 gives min(2500/3000, 1800/2000) = 0.83, so the result is 2500x1666.
                if (image.Height >= maxValuesOCRSpace.height || image.Width >= maxValuesOCRSpace.width)
                {
                    // The casts give float division. Integer division would give 0 for any image
                    // over the limit.
                    float howMuchMustBeResized = Math.Min((float)maxValuesOCRSpace.height / image.Height, (float)maxValuesOCRSpace.width / image.Width);
                    // The casts to uint round each new side down.
                    image.Resize((uint)(howMuchMustBeResized * image.Width), (uint)(howMuchMustBeResized * image.Height));
                }

                // The loop below starts from the quality the image already carries.
                var quality = image.Quality;

                byte[] reducedImageByteArray = image.ToByteArray(MagickFormat.Jpg);

                var imageSize = ByteSize.FromBytes(reducedImageByteArray.Length);

                // Lowers the quality by 5 and re-encodes until the bytes are within 1024 kilobytes
                // or the quality is 60 or less. Starting at 92 and staying too large, it tries 87,
                // 82 and so on down to 62 and 57, then stops, so the upload can still exceed the
                // size.
                while (quality > 60 && ByteSize.FromKiloBytes(1024) < imageSize)// sweetspot for quality/file
                {
                    quality = quality - 5;
                    log.Debug($"OCR.Space Image: Image to large for upload ... re-encode with poorer image quality {quality}");
                    image.Quality = quality;
                    reducedImageByteArray = image.ToByteArray();
                    imageSize = ByteSize.FromBytes(reducedImageByteArray.Length);
                }

                log.Debug($"OCR.Space Image: Finalsize: {ByteSize.FromBytes(reducedImageByteArray.Length)} bytes");

                string filename = $"{Guid.NewGuid()}.jpg";
                request.AddFile(name: "file", bytes: reducedImageByteArray, filename: filename, contentType: "image/jpeg");

                request.AddParameter("filetype", "jpg", true);

                OcrSpaceAPIResponse.Response restResultApiResponse;

                try
                {
                    log.Debug($"Query OCR.Space Rest API...");

                    // PostAsync deserializes the JSON body into the response type through the
                    // Newtonsoft serializer set on the client above.
                    restResultApiResponse = await client.PostAsync<OcrSpaceAPIResponse.Response>(request).ConfigureAwait(false);

                    // A null response or a non-empty ErrorMessage list counts as failure, and the
                    // messages are joined with " ; " for the log and the exception.
                    if (restResultApiResponse == null || (restResultApiResponse.ErrorMessage != null && restResultApiResponse.ErrorMessage.Any()))
                    {
                        string errorMessage = string.Empty;
                        if (restResultApiResponse != null && restResultApiResponse.ErrorMessage != null)
                        {
                            errorMessage = string.Join(" ; ", restResultApiResponse.ErrorMessage);
                        }

                        log.Error($"No Response or Error Exit Code from OCR.Space Rest API!! Throw exception: {errorMessage}");
                        throw new Exception($"No Result: {errorMessage}");
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                    // Wraps both the check above and transport errors. The outer catch then turns
                    // the exception into a null return.
                    throw new Exception("Cannot get Text from ocr.space! " + ex.Message);
                }

                log.Debug($"OCR.Space Try to get the parsed Text...");
                // Only the first parsed result is used. A missing or empty ParsedResults throws
                // here and also ends in null.
                result.Append(restResultApiResponse.ParsedResults[0].ParsedText);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // Callers must handle null. No error text is returned, unlike the Extraction
                // methods.
                return null;
            }
            finally
            {
                // The image is disposed on every path, success included, so the caller must not
                // use it after this call.
                image?.Dispose();

                stopwatch.Stop();
                // The format ss:fff shows only seconds and milliseconds, so any whole minutes do
                // not appear in the logged time.
                log.Debug($"Processing  https://ocr.space/OCRAPI in {stopwatch.Elapsed:ss':'fff} seconds");
            }

            return result;
        }

        public static async Task<StringBuilder> GetTextAsync(byte[] fileBytes, List<int> pageNumbersToExtract, bool isTable)
        {
            // Uses OCR engine 1, the same engine the image route fixes.
            return await GetTextAsync(fileBytes, pageNumbersToExtract, isTable, "1");
        }


        public static async Task<StringBuilder> GetTextAsync(byte[] fileBytes, List<int> pageNumbersToExtract, bool isTable, string engineToUse)
        {
            // Start the clock.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            var result = new StringBuilder();

            // Each page reloads the whole PDF from fileBytes and copies just that page into a new
            // document.
            foreach (int pageNumberToExtract in pageNumbersToExtract)
            {
                // The clock runs on from where the last page stopped it, so it shows the total.
                stopwatch.Start();

                using (PdfLoadedDocument loadedDocument = new PdfLoadedDocument(fileBytes))
                {
                    using (PdfDocument document = new PdfDocument())
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // ImportPage takes a 0-based index, hence the minus one.
                            document.ImportPage(loadedDocument, pageNumberToExtract - 1);
                            document.Save(ms);

                            // Written once per page, so these lines separate the text of several
                            // pages.
                            result.AppendLine($"{Environment.NewLine} ***** ***** PDF to Text (OCR.Space - Table: {isTable} / Engine: {engineToUse}) ***** ***** {Environment.NewLine}");

                            try
                            {
                                log.Debug($"Open connection to OCR.Space...");

                                log.Debug($"OCR.Space Timeout {Consts.InvoiceRecognition.WebRequestSettings.Timeout.TotalMilliseconds}");
                                var client = new RestClient(Environment.GetEnvironmentVariable("OCRSPACE_API_URL") ?? "https://api.ocr.space");
                                client.UseNewtonsoftJson();

                                var request = new RestRequest
                                {
                                    Resource = "parse/image",
                                    Method = Method.Post,
                                    Timeout = Convert.ToInt32(Consts.InvoiceRecognition.WebRequestSettings.Timeout.TotalMilliseconds),
                                    AlwaysMultipartFormData = true,
                                    RequestFormat = DataFormat.None
                                };
                                request.AddHeader("apikey", _APIKEY);

                                request.AddParameter("isTable", isTable.ToString().ToLower());
                                request.AddParameter("language", "ger");
                                // engineToUse is sent unchanged as the OCREngine field.
                                request.AddParameter("OCREngine", engineToUse);

                                string filename = $"{Guid.NewGuid()}.pdf";
                                // The one-page PDF goes up as a file part built from the stream's
                                // bytes.
                                request.AddFile(name: "file", bytes: ms.ToArray(), filename: filename, contentType: "application/pdf");

                                request.AddParameter("filetype", "pdf", true);

                                OcrSpaceAPIResponse.Response restResultApiResponse;

                                try
                                {
                                    log.Debug($"Query OCR.Space Rest API...");

                                    restResultApiResponse = await client.PostAsync<OcrSpaceAPIResponse.Response>(request).ConfigureAwait(false);

                                    if (restResultApiResponse == null || (restResultApiResponse.ErrorMessage != null && restResultApiResponse.ErrorMessage.Any()))
                                    {
                                        string errorMessage = string.Empty;
                                        if (restResultApiResponse != null && restResultApiResponse.ErrorMessage != null)
                                        {
                                            errorMessage = string.Join(" ; ", restResultApiResponse.ErrorMessage);
                                        }

                                        log.Error($"No Response or Error Exit Code from OCR.Space Rest API!! Throw exception: {errorMessage}");
                                        throw new Exception($"No Result: {errorMessage}");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error(ex);
                                    throw new Exception("Cannot get Content from ocr.space! " + ex.Message);
                                }

                                log.Debug($"OCR.Space Try to get the parsed Text...");
                                result.Append(restResultApiResponse.ParsedResults[0].ParsedText);
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex);
                                // A failure on any page discards the text of the pages already
                                // done and stops the remaining pages.
                                return null;
                            }
                            finally
                            {
                                // Stop and calculate elapsed time.
                                stopwatch.Stop();
                                // Logged once per page, including a page that failed.
                                log.Debug($"Processing  https://ocr.space/OCRAPI in {stopwatch.Elapsed:ss':'fff} seconds");
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
