using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using obletec.DocumentRecognition.DataObjects.PDFtoImage;
using obletec.Pdf.Common;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace obletec.DocumentRecognition.Tests;

internal static class TestFiles
{
    /// <summary>
    /// One line a row, each at 20 points below the last from the top; "|" splits a line into cells
    /// 115 points apart, as the columns of a table.
    /// </summary>
    internal static readonly string[] Invoice =
    {
        "Muster GmbH, Hauptstraße 1, 10115 Berlin",
        "Rechnungsnummer: RE-2024-0815",
        "Rechnungsdatum: 05.03.2024",
        "Zahlbar bis: 19.03.2024",
        "USt-IdNr: DE123456789",
        "VAT No: DE811569869",
        "Steuernummer: DE136695976",
        "",
        "Kundennummer|Lieferdatum|Bearbeiter",
        "K-100|01.03.2024|Meier",
        "",
        "Pos|Bezeichnung|Menge|Einzelpreis|Gesamtpreis",
        "1|Beratung|2|100,00 EUR|200,00 EUR",
        "2|Schulung|1|50,00 EUR|50,00 EUR",
        "",
        "Nettobetrag: 250,00 EUR",
        "Mehrwertsteuer 19% 47,50 EUR",
        "Gesamtbetrag: 297,50 EUR",
        "IBAN: DE89 3704 0044 0532 0130 00",
        "BIC: COBADEFFXXX"
    };

    internal static byte[] Pdf(double width, double height, params string[][] pages)
    {
        using PdfDocumentBuilder builder = new PdfDocumentBuilder();
        var font = builder.AddTrueTypeFont(File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"));
        foreach (string[] lines in pages)
        {
            var page = builder.AddPage(width, height);
            for (int row = 0; row < lines.Length; row++)
            {
                string[] cells = lines[row].Split('|');
                for (int column = 0; column < cells.Length; column++)
                {
                    page.AddText(cells[column], 12, new PdfPoint(15 + 115 * column, height - 25 - 20 * row), font);
                }
            }
        }

        return builder.Build();
    }

    internal static byte[] A4(params string[][] pages) => Pdf(595, 842, pages);

    /// <summary>
    /// A damaged PDF: no cross-reference table, and a page of "Seite" with 5000 unknown operators,
    /// over which the PDF tools write more than 200 KB of warnings.
    /// </summary>
    internal static byte[] Damaged()
    {
        string content = "BT /F1 12 Tf 20 20 Td (Seite) Tj ET\n" + string.Concat(Enumerable.Repeat("foo\n", 5000));
        return Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n2 0 obj << /Type /Pages /Kids [3 0 R] /Count 1 >> endobj\n"
            + "3 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 200 50] /Contents 4 0 R /Resources << /Font << /F1 << /Type /Font /Subtype /Type1 /BaseFont /Helvetica >> >> >> >> endobj\n"
            + $"4 0 obj << /Length {content.Length} >> stream\n{content}\nendstream endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n");
    }

    /// <summary>An HTTP server of the test's own, on a free loopback port.</summary>
    internal static HttpListener Listen(out string url)
    {
        url = $"http://127.0.0.1:{FreePort()}/";
        HttpListener server = new HttpListener { Prefixes = { url } };
        server.Start();
        return server;
    }

    /// <summary>A loopback port that nothing listens on.</summary>
    internal static int FreePort()
    {
        TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
        portFinder.Start();
        int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
        portFinder.Stop();
        return port;
    }

    /// <summary>A PNG of the lines, made by the project's own PDF-to-image service.</summary>
    internal static async Task<byte[]> Png(double width, double height, int dpi, params string[] lines)
    {
        ConvertResult result = await new PdfToImageService(new JobOptions { FileBytes = Pdf(width, height, lines), DpiX = dpi, DpiY = dpi }).StartConvertionAsync();
        return result.Files[0].Data;
    }
}

/// <summary>
/// Starts the OCR.space stand-in on a loopback port and points the OCRSPACE_API_URL setting at it.
/// The tests that use it, or change the settings, run one after the other in its collection.
/// </summary>
public sealed class OcrSpaceServer : IDisposable
{
    private readonly Process _Process;

    public string Url { get; }

    public OcrSpaceServer()
    {
        int port = TestFiles.FreePort();
        Url = $"http://127.0.0.1:{port}";

        // The stand-in is built beside the tests: bin/<Configuration>/net10.0 of its own project.
        DirectoryInfo output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        string root = output.Parent.Parent.Parent.Parent.Parent.FullName;
        string server = Path.Combine(root, "stubs", "OcrSpace", "bin", output.Parent.Name, output.Name, "OcrSpace.dll");
        ProcessStartInfo startInfo = new ProcessStartInfo("dotnet") { ArgumentList = { server, "--urls", Url } };
        startInfo.Environment["Logging__LogLevel__Default"] = "Warning";
        _Process = Process.Start(startInfo);

        for (int i = 0; !Listens(port); i++)
        {
            Assert.True(i < 300, "the OCR.space stand-in did not start");
            Thread.Sleep(100);
        }

        Environment.SetEnvironmentVariable("OCRSPACE_API_URL", Url);
    }

    private static bool Listens(int port)
    {
        try
        {
            using TcpClient client = new TcpClient("127.0.0.1", port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public void Dispose() => _Process.Kill(true);
}

[CollectionDefinition("OcrSpace")]
public class OcrSpaceCollection : ICollectionFixture<OcrSpaceServer>
{
}
