/*
 * Tests the OCR.space client, aliased here as OcrSpace, and the extractor that merges every text
 * engine. Requests go to the URL in the OCRSPACE_API_URL environment variable, which the
 * collection fixture points at its own server. Tests that aim it elsewhere restore it in a finally
 * block, so later tests in the collection still reach the fixture. The returned text is a header
 * line between rows of asterisks, followed by the parsed text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ImageMagick;
using obletec.DocumentRecognition.Extraction;
using Xunit;
using OcrSpace = obletec.DocumentRecognition.PDFTextExtraction.OcrSpaceAPI.Service;

namespace obletec.DocumentRecognition.Tests;

[Collection("OcrSpace")]
public class OcrSpaceTests
{
    private readonly OcrSpaceServer _Server;

    /// <summary>
    /// xUnit passes in the shared fixture of the OcrSpace collection. Its Url is the one used to
    /// restore the setting.
    /// </summary>
    public OcrSpaceTests(OcrSpaceServer server) => _Server = server;

    [Fact]
    public async Task An_image_is_read_by_OCR_space()
    {
        MagickImage image = new MagickImage(await TestFiles.Png(300, 40, 200, "Lieferschein 12"));

        // The second argument is the table flag, and it appears in the header as "Table: False".
        string text = (await OcrSpace.GetTextFromImageAsync(image, false)).ToString();

        Assert.Matches(@"Image to Text \(OCR.Space - Table: False\) \*+ \*+\s+Lieferschein 12", text);
    }

    [Fact]
    public async Task Each_PDF_page_is_read_by_OCR_space_after_its_header()
    {
        byte[] pdf = TestFiles.Pdf(300, 40, new[] { "Seite eins" }, new[] { "Seite zwei" });

        // Pages 1 and 2 are read with the table flag on and engine "2". Each page gets its own
        // header showing both.
        string text = (await OcrSpace.GetTextAsync(pdf, new List<int> { 1, 2 }, true, "2")).ToString();

        Assert.Matches(@"PDF to Text \(OCR.Space - Table: True / Engine: 2\) \*+ \*+\s+Seite eins\s+\*+ \*+ PDF to Text \(OCR.Space - Table: True / Engine: 2\) \*+ \*+\s+Seite zwei", text);
    }

    [Fact]
    public async Task A_refused_request_gives_no_text()
    {
        byte[] pdf = TestFiles.Pdf(300, 40, new[] { "Seite eins" });
        // A path the server does not serve makes every request fail. The client then returns null
        // instead of throwing.
        Environment.SetEnvironmentVariable("OCRSPACE_API_URL", $"{_Server.Url}/no/such/api");
        try
        {
            Assert.Null(await OcrSpace.GetTextAsync(pdf, new List<int> { 1 }, false));
            Assert.Null(await OcrSpace.GetTextFromImageAsync(new MagickImage(MagickColors.White, 50, 50), false));
        }
        finally
        {
            Environment.SetEnvironmentVariable("OCRSPACE_API_URL", _Server.Url);
        }
    }

    [Fact]
    public async Task An_upload_is_shrunk_to_OCR_space_s_limits_and_leaves_no_temp_file()
    {
        // The uploads are caught here: the image must fit in 1800 x 2500.
        using HttpListener server = TestFiles.Listen(out string url);
        // A listener of the test's own captures the two upload bodies and answers each with a
        // minimal JSON result whose parsed text is "Seite".
        Task<List<byte[]>> uploads = Task.Run(async () =>
        {
            List<byte[]> bodies = new List<byte[]>();
            for (int i = 0; i < 2; i++)
            {
                HttpListenerContext context = await server.GetContextAsync();
                using MemoryStream body = new MemoryStream();
                await context.Request.InputStream.CopyToAsync(body);
                bodies.Add(body.ToArray());
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("{\"ParsedResults\":[{\"ParsedText\":\"Seite\"}]}"));
                context.Response.Close();
            }

            return bodies;
        });
        // This is a snapshot of the temp files named in the tmp*.tmp pattern before the uploads
        // run, for comparison at the end.
        string[] tempFiles = Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp");
        Environment.SetEnvironmentVariable("OCRSPACE_API_URL", url);
        try
        {
            // The image is 3000 pixels high, above the 2500 limit, so it must be scaled down
            // before upload.
            Assert.EndsWith("Seite", (await OcrSpace.GetTextFromImageAsync(new MagickImage(MagickColors.White, 1000, 3000), false)).ToString());
            Assert.EndsWith("Seite", (await OcrSpace.GetTextAsync(TestFiles.Pdf(300, 40, new[] { "Seite" }), new List<int> { 1 }, false)).ToString());
        }
        finally
        {
            Environment.SetEnvironmentVariable("OCRSPACE_API_URL", _Server.Url);
        }

        byte[] upload = (await uploads)[0];
        // The upload is a multipart body. The JPEG start-of-image marker FF D8 FF locates where
        // the image bytes begin, so their size can be read.
        MagickImageInfo image = new MagickImageInfo(upload.AsSpan(upload.AsSpan().IndexOf(new byte[] { 0xFF, 0xD8, 0xFF })).ToArray());
        Assert.InRange(image.Width, 1u, 1800u);
        Assert.InRange(image.Height, 1u, 2500u);
        // Any temp file created during the uploads must be gone afterwards.
        Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp").Except(tempFiles));
    }

    [Fact]
    public async Task The_text_of_a_PDF_holds_every_engine_and_the_key_value_pairs_of_its_tables()
    {
        byte[] pdf = TestFiles.Pdf(400, 60, new[] { "Kundennummer|Lieferdatum|Bearbeiter", "K-100|01.03.2024|Meier" });

        // A single page with a header row and a data row, read by every engine at once.
        string text = (await Extractor.GetExtractionDataAsync(pdf, new List<int> { 1 })).Text.ToString();

        Assert.Contains("(GetTextviaSyncfusion)", text);
        Assert.Contains("(GetTextviaPDFium)", text);
        // Splitting on a marker and subtracting one counts its occurrences: four PDF OCR headers
        // and two image OCR headers.
        Assert.Equal(4, text.Split("PDF to Text (OCR.Space").Length - 1);
        Assert.Equal(2, text.Split("Image to Text (OCR.Space").Length - 1);
        // Each header cell is paired with the cell below it as a key and value.
        Assert.Contains("Kundennummer: K-100", text);
        Assert.Contains("Lieferdatum: 01.03.2024", text);
    }
}
