/*
 * Tests the general OCR service and the Dynamics OCR service on PNGs that TestFiles.Png renders
 * from generated PDFs. The general service returns the recognised lines as one string. The
 * Dynamics service converts the same kind of text into a text, date or currency result, depending
 * on the requested format. A missing options object or an unknown format is reported through
 * ExceptionMessage.
 */
using System;
using System.Threading.Tasks;
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;
using obletec.DocumentRecognition.DataObjects.OCR;
using JobOptions = obletec.DocumentRecognition.DataObjects.OCR.JobOptions;
using DynamicsOCRResult = obletec.DocumentRecognition.DataObjects.OCR.Dynamics.DynamicsOCRResult;
using obletec.DocumentRecognition.DataObjects.OCR.Dynamics;
using obletec.DocumentRecognition.Enums.InvoiceRecognition.DynamicsOCR;
using Xunit;

namespace obletec.DocumentRecognition.Tests;

public class OcrTests
{
    [Fact]
    public async Task OCR_reads_the_lines_of_an_image()
    {
        byte[] png = await TestFiles.Png(420, 70, 200, "Sehr geehrte Damen und Herren,", "vielen Dank für Ihren Auftrag.");

        // JobOptions is aliased to the OCR namespace's type, not to the invoice recognition one.
        OCRResult result = await new OCRService(new JobOptions { File = png }).StartOCRAsync();

        Assert.Null(result.ExceptionMessage);
        // The recognised lines are joined with a single "\n".
        Assert.Equal("Sehr geehrte Damen und Herren,\nvielen Dank für Ihren Auftrag.", result.ExtractedText);
    }

    [Fact]
    public async Task OCR_scales_an_image_under_80_pixels_high_and_reads_it()
    {
        // A height of 32 points at 150 dpi is 32 / 72 × 150 ≈ 67 pixels, below 80, so the scaling
        // path is taken.
        byte[] png = await TestFiles.Png(200, 32, 150, "Rechnung 4711");

        OCRResult result = await new OCRService(new JobOptions { File = png }).StartOCRAsync();

        Assert.Equal("Rechnung 4711", result.ExtractedText);
    }

    [Fact]
    public async Task OCR_without_options_returns_the_error()
    {
        OCRResult result = await new OCRService().StartOCRAsync();

        // The message has the form of an ArgumentNullException for the missing options.
        Assert.StartsWith("Value cannot be null. (Parameter 'OCRJobOptions')", result.ExceptionMessage);
    }

    [Fact]
    public async Task Dynamics_OCR_converts_the_text_into_the_format_asked_for()
    {
        byte[] text = await TestFiles.Png(300, 40, 200, "Lieferung 12");
        byte[] date = await TestFiles.Png(300, 40, 200, "Rechnungsdatum: 05.03.2024");
        byte[] currency = await TestFiles.Png(300, 40, 200, "Gesamtbetrag: 297,50 EUR");

        var textResult = Assert.Single((await OCR(text, RequestedFormat.Text)).RecognitionResults);
        var dateResult = Assert.IsType<DateRecognitionResult>(Assert.Single((await OCR(date, RequestedFormat.Date)).RecognitionResults));
        var currencyResult = Assert.IsType<CurrencyRecognitionResult>(Assert.Single((await OCR(currency, RequestedFormat.Currency)).RecognitionResults));
        // DefinedByFieldClassType is not handled by the conversion, so the result has no entries
        // and an error message.
        DynamicsOCRResult unknown = await OCR(text, RequestedFormat.DefinedByFieldClassType);

        Assert.Equal("Lieferung 12", Assert.IsType<TextRecognitionResult>(textResult).Value);
        Assert.Equal("05.03.2024", dateResult.FormatedDate);
        Assert.Equal(297.50m, currencyResult.Currency);
        Assert.Equal("EUR", currencyResult.CurrencySymbol);
        Assert.Equal("Unknown TargetFormat", unknown.ExceptionMessage);
        Assert.Empty(unknown.RecognitionResults);
    }

    /// <summary>
    /// Builds a one-off Dynamics job for the image and the requested format and starts it.
    /// </summary>
    private static Task<DynamicsOCRResult> OCR(byte[] image, RequestedFormat format)
    {
        return new DynamicsOCRService(new DynamicsOCRJobOptions { FileBytes = image, RequestedFormat = format }).StartOCRAsync();
    }
}
