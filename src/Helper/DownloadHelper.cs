/*
 * Downloads a URI to a local file with a GET request that carries the configured User-Agent,
 * reusing one static HttpClient for all calls. The second method then renames the file by the
 * response media type and returns the new path. Files are opened with FileMode.Create, so an
 * existing file of that name is overwritten.
 */
using obletec.DocumentRecognition.Consts.InvoiceRecognition;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace obletec.DocumentRecognition.Helper;

public static class DownloadHelper
{
    private static HttpClient _Client = new HttpClient();

    public static async Task DownloadFileAsync(string uri, string fileName)
    {
        using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
        {
            request.Headers.Add("User-Agent", WebRequestSettings.UserAgent);
            // An error status throws before the file is written.
            using (var response = await _Client.SendAsync(request).ConfigureAwait(false))
            using (var contentStream = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync().ConfigureAwait(false))
            {
                // Asynchronous file stream with a 4096-byte buffer; FileShare.None blocks other
                // access while the body is copied.
                using (Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                {
                    await contentStream.CopyToAsync(stream).ConfigureAwait(false);
                }
            }
        }
    }

    public static async Task<string> DownloadFileAndChangeExtensionAsync(string uri, string fileName)
    {
        using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
        {
            request.Headers.Add("User-Agent", WebRequestSettings.UserAgent);
            using (var response = await _Client.SendAsync(request).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                // The media type alone, in lower case, or null when the header is missing.
                string contentType = response.Content.Headers.ContentType?.MediaType?.ToLowerInvariant();
                using (var contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                {
                    using (Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                    {
                        await contentStream.CopyToAsync(stream).ConfigureAwait(false);
                    }
                }

                // Any other media type reaches the default branch and throws after the file has
                // already been written.
                switch (contentType)
                {
                    // The rename runs after the file stream is closed. For example, "invoice.tmp"
                    // sent as text/html becomes "invoice.html", and that path is returned.
                    case "text/html":
                        // File.Move throws when a file with the new name already exists.
                        File.Move(fileName, Path.ChangeExtension(fileName, ".html"));
                        fileName = Path.ChangeExtension(fileName, ".html");
                        break;
                    case "application/zip":
                        File.Move(fileName, Path.ChangeExtension(fileName, ".html"));  // handle as html because there is no pdf but html included                        
                        fileName = Path.ChangeExtension(fileName, ".html");
                        break;
                    default:
                        // A missing Content-Type header yields an empty name in this message.
                        throw new Exception("ContentType: '" + contentType + "' not handled!");
                }
            }
        }
        return fileName;
    }
}
