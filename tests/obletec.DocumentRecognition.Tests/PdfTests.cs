/*
 * Tests the PDF side of the project: page text from the Syncfusion and PDFium engines, the default
 * pages to extract, PDF-to-PNG conversion, table extraction and the Xpdf command-line tools. The
 * PDFs are generated by TestFiles with one line of text per page, so each page's text is known.
 * Unreadable input is reported as error text or as an ExceptionMessage, while the Xpdf wrapper
 * throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ImageMagick;
using obletec.DocumentRecognition.DataObjects.PDFtoImage;
using obletec.DocumentRecognition.InvoiceRecognition;
using obletec.DocumentRecognition.Xpdf;
using obletec.Pdf.Common;
using Xunit;
using PDFExtraction = obletec.DocumentRecognition.PDFTextExtraction.Extraction;

namespace obletec.DocumentRecognition.Tests;

public class PdfTests
{
    /// <summary>
    /// Three A4 pages shared by several tests, each holding the German word for its page number.
    /// </summary>
    private static readonly byte[] _ThreePages = TestFiles.A4(new[] { "Seite eins" }, new[] { "Seite zwei" }, new[] { "Seite drei" });

    [Fact]
    public async Task Syncfusion_text_of_the_pages_asked_for_each_after_its_separator()
    {
        string text = PDFExtraction.GetTextviaSyncfusion(_ThreePages, new List<int> { 1, 3 }).ToString();

        // Only the requested pages appear, each after its own "PAGE n" header. The trailing $
        // shows nothing follows the last page's text.
        Assert.Matches(@"PAGE 1 \(GetTextviaSyncfusion\) \*+ \*+\s+Seite eins\s+\*+ \*+ PAGE 3 \(GetTextviaSyncfusion\) \*+ \*+\s+Seite drei$", text);
        // The async variant must return the identical text.
        Assert.Equal(text, (await PDFExtraction.GetTextviaSyncfusionAsync(_ThreePages, new List<int> { 1, 3 })).ToString());
        // The first page past the end stops the loop.
        Assert.DoesNotContain("Seite drei", PDFExtraction.GetTextviaSyncfusion(_ThreePages, new List<int> { 1, 4, 3 }).ToString());
        // Bytes that are not a PDF give error text in the result instead of an exception.
        Assert.StartsWith("[SyncFusion] Error while getting Text from PDF", PDFExtraction.GetTextviaSyncfusion(new byte[] { 1, 2, 3 }, new List<int> { 1 }).ToString());
    }

    [Fact]
    public async Task PDFium_text_of_the_pages_asked_for_each_after_its_separator()
    {
        byte[] twoPages = TestFiles.A4(new[] { "Seite eins" }, new[] { "Seite zwei" });

        string text = PDFExtraction.GetTextviaPDFium(twoPages, new List<int> { 1, 2 }).ToString();

        Assert.Matches(@"PAGE 1 \(GetTextviaPDFium\) \*+ \*+\s+Seite eins\s+\*+ \*+ PAGE 2 \(GetTextviaPDFium\) \*+ \*+\s+Seite zwei$", text);
        Assert.Equal(text, (await PDFExtraction.GetTextviaPDFiumAsync(twoPages, new List<int> { 1, 2 })).ToString());
        Assert.StartsWith("[PDFium] Error while getting Text from PDF", PDFExtraction.GetTextviaPDFium(new byte[] { 1, 2, 3 }, new List<int> { 1 }).ToString());
    }

    [Fact]
    public void Pages_to_extract_default_to_the_first_and_the_last()
    {
        // The defaults are the first and the last page. Three pages give {1, 3}, and a single page
        // gives {1} without repeating it.
        Assert.Equal(new[] { 1, 3 }, new DataObjects.InvoiceRecognition.JobOptions { FileBytes = _ThreePages }.PagesToExtract);
        Assert.Equal(new[] { 1 }, new DataObjects.InvoiceRecognition.JobOptions { FileBytes = TestFiles.A4(new[] { "Seite" }) }.PagesToExtract);
    }

    [Fact]
    public async Task Pages_become_PNG_images_at_the_resolution_asked_for()
    {
        // An A4 page is 595 × 842 points. At 100 dpi that is 595 / 72 × 100 ≈ 826.4 by 842 / 72 ×
        // 100 ≈ 1169.4 pixels, hence the ranges that allow for rounding.
        ConvertResult result = await new PdfToImageService(new JobOptions { FileBytes = TestFiles.A4(new[] { "Seite eins" }, new[] { "Seite zwei" }), DpiX = 100, DpiY = 100 }).StartConvertionAsync();

        Assert.Null(result.ExceptionMessage);
        Assert.Equal(2, result.Files.Count);
        foreach (var file in result.Files)
        {
            using MagickImage image = new MagickImage(file.Data);
            Assert.Equal(MagickFormat.Png, image.Format);
            Assert.InRange(image.Width, 825u, 829u);
            Assert.InRange(image.Height, 1167u, 1171u);
        }

        // Page 7 of a three-page file cannot be converted and yields an error message.
        Assert.NotNull((await new PdfToImageService(new JobOptions { FileBytes = _ThreePages, PagesToConvert = new List<int> { 7 } }).StartConvertionAsync()).ExceptionMessage);
    }

    [Fact]
    public async Task A_table_with_prices_becomes_a_line_item_table_and_a_one_row_table_key_value_pairs()
    {
        var result = await TableExtraction.GetInvoicePositionTableAndKeyValuePairsAsync(TestFiles.A4(TestFiles.Invoice), new List<int> { 1 });

        var table = Assert.Single(result.DataTableList).DataTable;
        // The header row of the priced table supplies the column names.
        Assert.Equal(new[] { "Pos", "Bezeichnung", "Menge", "Einzelpreis", "Gesamtpreis" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
        // Rows[1] is the second position. Its cells stay strings, with their currency text kept.
        Assert.Equal(new object[] { "2", "Schulung", "1", "50,00 EUR", "50,00 EUR" }, table.Rows[1].ItemArray);
        Assert.Equal(2, table.Rows.Count);
        // The one-row table above the positions is not returned as a table. It becomes "header:
        // value" pairs.
        Assert.Contains("Kundennummer: K-100", result.KeyValuePairs.ToString());
        Assert.Contains("Bearbeiter: Meier", result.KeyValuePairs.ToString());
    }

    [Fact]
    public async Task Xpdf_tools_write_a_page_as_text_and_as_html()
    {
        // The Xpdf tools work on file paths, so the PDFs are written to the temp folder first.
        string pdf = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.pdf");
        File.WriteAllBytes(pdf, TestFiles.A4(new[] { "Seite eins" }));
        string damaged = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.pdf");
        File.WriteAllBytes(damaged, TestFiles.Damaged());
        XpdfService xpdf = new XpdfService();

        Assert.Contains("Seite eins", File.ReadAllText(xpdf.GenerateTableTextFile(pdf, 1)));
        // Page 2 of a one-page file makes the tool fail, surfacing as an InvalidOperationException
        // with the tool's message.
        Assert.Contains("Wrong page range", Assert.Throws<InvalidOperationException>(() => xpdf.GenerateTableTextFile(pdf, 2)).Message);
        string html = xpdf.GenerateHtmlFiles(pdf);
        // The HTML output may encode the space as a non-breaking entity, so either form is
        // accepted.
        Assert.Contains(Directory.GetFiles(html), f => File.ReadAllText(f).Contains("Seite&#160;eins") || File.ReadAllText(f).Contains("Seite eins"));
        // The tool's many warnings are read while it runs, so it finishes.
        Assert.Contains("Seite", File.ReadAllText(await Task.Run(() => xpdf.GenerateTableTextFile(damaged, 1)).WaitAsync(TimeSpan.FromSeconds(60))));
    }
}
