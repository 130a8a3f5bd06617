/*
 * Tests the download helper and the collection and stream extension methods, with the downloads
 * served by an HttpListener on a loopback port. The server task answers exactly five requests,
 * each with the status and content type of the next tuple. Each download call in the test
 * therefore takes the next reply, so the calls must keep that order. Any failed assertion inside
 * the server task only surfaces when the task is awaited after all the downloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using obletec.DocumentRecognition.ExtensionMethods;
using obletec.DocumentRecognition.Helper;
using Xunit;

namespace obletec.DocumentRecognition.Tests;

public class HelperTests
{
    [Fact]
    public async Task Downloads_are_written_an_HTML_body_gets_its_extension_and_an_error_status_fails()
    {
        using HttpListener server = TestFiles.Listen(out string url);
        Task serve = Task.Run(async () =>
        {
            // The replies are, in order: an HTML body for the plain download, HTML for the
            // renaming download, plain text for the download that must fail, HTML with a
            // lower-case charset, and a 404.
            foreach ((int status, string contentType) in new[] { (200, "text/html; charset=UTF-8"), (200, "text/html; charset=UTF-8"), (200, "text/plain"), (200, "text/html; charset=utf-8"), (404, "text/html") })
            {
                HttpListenerContext context = await server.GetContextAsync();
                // Every request must send this user agent. A failure here stops the server loop,
                // so the client calls that follow get no reply.
                Assert.Equal("Mozilla/4.0 (compatible; MSIE 8.0)", context.Request.UserAgent);
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("<p>Rechnung</p>"));
                // Closing the response ends the body, so the waiting download completes.
                context.Response.Close();
            }
        });
        // A GUID name in the temp folder keeps this test's files apart from any other run.
        string file = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.pdf");

        await DownloadHelper.DownloadFileAsync(url, file);
        string html = await DownloadHelper.DownloadFileAndChangeExtensionAsync(url, file);
        // The third reply is text/plain, which the renaming download does not handle and reports
        // by throwing a plain Exception.
        Exception unknown = await Assert.ThrowsAsync<Exception>(() => DownloadHelper.DownloadFileAndChangeExtensionAsync(url, file));
        string lowerCase = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.pdf");
        // The fourth reply differs only in the case of its charset, and it still counts as HTML.
        string lowerCaseHtml = await DownloadHelper.DownloadFileAndChangeExtensionAsync(url, lowerCase);
        string notFound = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.pdf");
        // The fifth reply is a 404. The download throws before anything is written to its path.
        await Assert.ThrowsAsync<HttpRequestException>(() => DownloadHelper.DownloadFileAsync(url, notFound));
        await serve;

        Assert.Equal(Path.ChangeExtension(file, ".html"), html);
        Assert.Equal("<p>Rechnung</p>", File.ReadAllText(html));
        Assert.Equal("ContentType: 'text/plain' not handled!", unknown.Message);
        // The first call wrote to this exact path, keeping the .pdf extension it was given.
        Assert.True(File.Exists(file));
        Assert.Equal(Path.ChangeExtension(lowerCase, ".html"), lowerCaseHtml);
        Assert.False(File.Exists(notFound));
    }

    [Fact]
    public void Unique_adds_keep_the_first_and_streams_are_read_from_their_start()
    {
        List<int> list = new List<int> { 1 };
        // The list starts as {1}. The first 1 is skipped as already present, the first 2 is added,
        // and the second 2 is skipped, giving {1, 2}.
        list.AddUnique(new[] { 1, 2, 2 });
        Dictionary<string, int> dictionary = new Dictionary<string, int> { ["a"] = 1 };
        // The key already exists, so its first value, 1, is kept.
        dictionary.AddUnique("a", 2);
        MemoryStream stream = new MemoryStream();
        // After the write the stream's position is 3, at its end. ToByteArray still returns all
        // three bytes, so it reads from the start and not from the current position.
        stream.Write(new byte[] { 1, 2, 3 });

        Assert.Equal(new[] { 1, 2 }, list);
        Assert.Equal(1, dictionary["a"]);
        Assert.Equal(new byte[] { 1, 2, 3 }, stream.ToByteArray());
    }
}
