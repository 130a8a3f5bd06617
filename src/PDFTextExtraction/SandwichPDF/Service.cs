/*
 * Sends a PDF to the sandwichpdf.com web form for conversion and extracts text from the PDF it
 * returns. GetPDFAsync posts the file as a multipart form and pulls a result URL out of the
 * returned page with a regex. It polls that URL once a second until the body is neither empty nor
 * the wait marker, or until the configured timeout, and then downloads the linked PDF to a temp
 * file. GetTextAsync reads and deletes that file and runs TextExtraction on its bytes. A null
 * result from GetPDFAsync yields empty text.
 */
using obletec.DocumentRecognition.Consts.InvoiceRecognition;
using obletec.DocumentRecognition.Helper;
using obletec.DocumentRecognition.InvoiceRecognition;
using System;
using System.Net;
using System.Threading.Tasks;
using log4net;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace obletec.DocumentRecognition.PDFTextExtraction.SandwichPDF
{
    public static class Service
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// One client is created on first use by InitHttpClient and reused for every later post.
        /// </summary>
        private static HttpClient _Client = null;
        public static async Task<StringBuilder> GetTextAsync(byte[] fileBytes, List<int> pageNumbersToExtract)
        {
            log.Debug("Trying to get Data from Sandwich PDF...");

            var convertedFile = await GetPDFAsync(fileBytes).ConfigureAwait(false);

            // GetPDFAsync returns null on any failure, including a poll that timed out before a
            // download link appeared.
            if (string.IsNullOrWhiteSpace(convertedFile))
            {
                log.Debug("Sandwich PDF: Timeout reached or an other error! No data returned");
                return new StringBuilder();
            }

            var convertedBytes = File.ReadAllBytes(convertedFile);
            // The temp file is deleted only after its bytes have been read, and before the
            // extraction starts.
            File.Delete(convertedFile);

            // The converted PDF goes through the same four concurrent extractors as any other PDF.
            return await TextExtraction.GetTextFromPDFAsync(convertedBytes, pageNumbersToExtract).ConfigureAwait(false);
        }

        private static async Task<string> GetPDFAsync(byte[] fileBytes)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            // The path is chosen up front: its file name doubles as the upload file name, and the
            // path is returned once the download succeeds.
            var outputFile = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.pdf");
            try
            {
                log.Debug("Open connection to sandwichpdf.com...");
                log.Debug($"sandwichpdf.com Timeout {WebRequestSettings.Timeout.TotalMilliseconds}");

                var hostName = @"https://www.sandwichpdf.com/";
                var responseString = string.Empty;

                InitHttpClient();

                using var multiPartContent = new MultipartFormDataContent();

                multiPartContent.Add(new StringContent("deu"), "lang[]");
                multiPartContent.Add(new StringContent("980"), "user_screen_width");
                // The PDF bytes are sent in the userfile field under the temp file's name.
                multiPartContent.Add(new ByteArrayContent(fileBytes, 0, fileBytes.Length), "userfile", Path.GetFileName(outputFile));

                log.Debug("Sandwichpdf.com Post Http Request...");

                // Post the request
                using HttpResponseMessage response = await _Client.PostAsync(hostName, multiPartContent).ConfigureAwait(false);

                // A non-success status throws HttpRequestException, which the catch turns into a
                // null result.
                response.EnsureSuccessStatusCode();

                responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);


                // Group 1 captures the relative result path without its leading slash, for example
                // FW/result.php?name followed by the rest of the query, and is appended to the
                // host.
                var responseResult = Regex.Match(responseString, @"var url = '/(FW/(result).php\?(name).+)';");

                log.Debug("Sandwichpdf.com Trying to get Result URI from response...");

                if (responseResult.Success)
                {
                    var responseProgress = string.Empty;

                    var requestDuration = new Stopwatch();
                    requestDuration.Start();

                    // Polls while the body is empty or equals the wait marker and the elapsed time
                    // is under WebRequestSettings.Timeout. A 30 s timeout allows at most about 30
                    // polls. On timeout the last body still fails the link regex below, so the
                    // method throws and returns null.
                    while ((responseProgress == string.Empty || responseProgress == "__wait__123")
                        && requestDuration.ElapsedMilliseconds < Convert.ToInt32(WebRequestSettings.Timeout.TotalMilliseconds))
                    {
                        // Polling uses HttpWebRequest rather than the shared HttpClient, so
                        // GetResponse blocks the thread and sends no configured User-Agent.
                        var webRequest = (HttpWebRequest)WebRequest.Create(hostName + responseResult.Groups[1].Value);

                        webRequest.Method = "GET";

                        using var webResponse = (HttpWebResponse)webRequest.GetResponse();

                        using var dataStream = webResponse.GetResponseStream();

                        using var reader = new StreamReader(dataStream);

                        responseProgress = await reader.ReadToEndAsync().ConfigureAwait(false);

                        if (string.IsNullOrEmpty(responseProgress) || responseProgress == "__wait__123")
                        {
                            log.Debug("Sandwichpdf.com Conversion not finished yet, sleep well, before the next attempt ...");
                            // A one-second pause between attempts; a body with content ends the
                            // loop without waiting.
                            await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
                        }
                    }

                    requestDuration.Stop();

                    log.Debug($"Sandwichpdf.com Response Wait Time: {requestDuration.Elapsed:ss\':\'fff} seconds");

                    // The first href in the final body is taken as the download path relative to
                    // the host.
                    var regexGet = Regex.Match(responseProgress, @"href=""/(.+)"">"); //url get result file

                    if (!regexGet.Success)
                    {
                        log.Debug("Sandwichpdf.com Cannot get the download link of sandwichpdf.com ...");
                        throw new Exception("Cannot get the download link of sandwichpdf.com");
                    }

                    var pdfDownlandLink = hostName + regexGet.Groups[1].Value;

                    log.Debug($"Sandwichpdf.com Result Download URI '{pdfDownlandLink}'");

                    await DownloadHelper.DownloadFileAsync(pdfDownlandLink, outputFile).ConfigureAwait(false);
                }
                else
                {
                    throw new Exception("Cannot get the result link of sandwichpdf.com");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // Every failure, including the link errors thrown above, ends as null, and the
                // finally block still logs the elapsed time.
                return null;
            }
            finally
            {
                stopwatch.Stop();

                log.Debug($"Processing https://www.sandwichpdf.com/ in {stopwatch.Elapsed:ss\':\'fff} seconds");
            }
            // Reached only after the download finished without throwing.
            return outputFile;
        }

        /// <summary>
        /// Later calls return at once, so changes to the timeout or User-Agent in
        /// WebRequestSettings after the first call have no effect on the client.
        /// </summary>
        private static void InitHttpClient()
        {
            if (_Client != null)
                return;

            _Client = new HttpClient() { Timeout = WebRequestSettings.Timeout };
            _Client.DefaultRequestHeaders.Add("User-Agent", WebRequestSettings.UserAgent);
        }

    }
}
