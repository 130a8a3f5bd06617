/*
 * Runs the full invoice recognition on a generated PDF invoice and on a PNG, then checks how a job
 * that cannot run is reported. The class belongs to the OcrSpace collection, so its OCR calls go
 * to the server started by that fixture. It also runs one at a time with the other tests that
 * change the server's address. Errors come back as a result whose State is Error, with a message,
 * and not as exceptions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;
using obletec.DocumentRecognition.Enums.InvoiceRecognition;
using Xunit;

namespace obletec.DocumentRecognition.Tests;

[Collection("OcrSpace")]
public class InvoiceRecognitionTests
{
    [Fact]
    public async Task Every_module_reads_its_value_from_a_PDF_invoice()
    {
        // The PDF is one A4 page built from TestFiles.Invoice, and every recognition module is
        // requested.
        RecognitionResult result = await new InvoiceRecognitionService(new JobOptions { FileBytes = TestFiles.A4(TestFiles.Invoice), RecognitionModules = RecognitionModules.All }).AutomaticInvoiceRecognitionAsync();

        Assert.Equal(ResultState.Completed, result.State);
        Assert.Equal("RE-2024-0815", result.InvoiceNumbers.First().Value);
        Assert.Equal("05.03.2024", result.InvoiceDates.First().FormatedDate);
        // The invoice carries an invoice date and a due date. Each list must hold its own date and
        // not the other one.
        Assert.DoesNotContain(result.InvoiceDates, d => d.FormatedDate == "19.03.2024");
        Assert.Equal("19.03.2024", result.DueDates.First().FormatedDate);
        Assert.DoesNotContain(result.DueDates, d => d.FormatedDate == "05.03.2024");
        // The net amount is 250.00 and 19% VAT on it is 47.50, so the total is 297.50.
        Assert.Equal(297.50m, result.InvoiceTotals.First().Currency);
        Assert.Equal("EUR", result.InvoiceTotals.First().CurrencySymbol);
        Assert.Equal(47.50m, result.VATs.First().Currency);
        // The invoice holds several DE tax numbers under different labels. Only this one is
        // required to be found somewhere in the list.
        Assert.Contains(result.VATIds, v => v.Value == "DE811569869");
        // Candidates can be marked IsCrappy, so the first unmarked one is compared.
        Assert.Equal("DE89370400440532013000", result.IBANs.First(i => !i.IsCrappy).Value);
        Assert.Equal("COBADEFFXXX", result.SWIFTCodes.First(s => !s.IsCrappy).Value);
        // Exactly one line item table is found, with its two priced positions as rows.
        Assert.Equal(2, Assert.Single(result.InvoicePositionTableList).DataTable.Rows.Count);
    }

    [Fact]
    public async Task The_older_entry_reads_an_image_with_the_modules_asked_for()
    {
        byte[] png = await TestFiles.Png(420, 60, 200, "IBAN: DE89 3704 0044 0532 0130 00", "BIC: COBADEFFXXX");

        // The older Service entry point is given two modules combined as flags.
        RecognitionResult result = await new Service(new JobOptions { FileBytes = png, RecognitionModules = RecognitionModules.IBAN | RecognitionModules.SWIFT }).StartInvoiceRecognitionAsync();

        Assert.Equal(ResultState.Completed, result.State);
        Assert.Equal("DE89370400440532013000", result.IBANs.First().Value);
        Assert.Equal("COBADEFFXXX", result.SWIFTCodes.First().Value);
        // Modules that were not requested leave their lists null rather than empty.
        Assert.Null(result.InvoiceNumbers);
        Assert.Null(result.InvoicePositionTableList);
    }

    [Fact]
    public async Task A_job_that_cannot_run_comes_back_as_an_error()
    {
        // RecognitionModules is left at its default, which the service rejects.
        RecognitionResult noModules = await new InvoiceRecognitionService(new JobOptions { FileBytes = new byte[] { 1 } }).AutomaticInvoiceRecognitionAsync();
        RecognitionResult emptyFile = await new InvoiceRecognitionService(new JobOptions { FileBytes = Array.Empty<byte>(), RecognitionModules = RecognitionModules.All }).AutomaticInvoiceRecognitionAsync();
        RecognitionResult noFile = await new Service(new JobOptions { RecognitionModules = RecognitionModules.All }).StartInvoiceRecognitionAsync();
        // The parameterless constructor has no options, and the error message names the options
        // type.
        RecognitionResult noOptions = await new InvoiceRecognitionService().AutomaticInvoiceRecognitionAsync();

        Assert.All(new[] { noModules, emptyFile, noFile, noOptions }, r => Assert.Equal(ResultState.Error, r.State));
        Assert.StartsWith("RecognitionModules not set!", noModules.ExceptionMessage);
        Assert.NotNull(emptyFile.ExceptionMessage);
        Assert.StartsWith("No file!", noFile.ExceptionMessage);
        Assert.Contains("InvoiceRecognitionJobOptions", noOptions.ExceptionMessage);
    }
}
