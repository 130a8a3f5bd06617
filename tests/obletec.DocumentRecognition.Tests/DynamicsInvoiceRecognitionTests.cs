/*
 * Tests the Dynamics invoice recognition against a sample invoice whose content is extracted once
 * and shared. The field test asks for four kinds of field and checks each result by its position.
 * The other tests cover recognition without extraction, and VAT ids checked against a register
 * that WithRegister writes to a temp file and names in VIES_REGISTER for the length of one call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using obletec.DocumentRecognition.DataObjects;
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition.Dynamics;
using obletec.DocumentRecognition.Enums.InvoiceRecognition;
using obletec.DocumentRecognition.Enums.InvoiceRecognition.DynamicsOCR;
using obletec.DocumentRecognition.InvoiceRecognition;
using Xunit;

namespace obletec.DocumentRecognition.Tests;

/// <summary>
/// xUnit runs the tests of one collection one after another, so these tests never use the cached
/// service or the process-wide VIES_REGISTER variable at the same time.
/// </summary>
[Collection("OcrSpace")]
public class DynamicsInvoiceRecognitionTests
{
    /// <summary>
    /// The company's own VAT id, passed as CompanyVATId. The tests expect it to be kept out of the
    /// VAT field's results and not to be picked as vendor.
    /// </summary>
    private const string _Company = "DE123456789";

    /// <summary>The invoice's content, read once for all tests of this class.</summary>
    private static readonly Lazy<Task<DynamicsInvoiceRecognitionService>> _Service = new Lazy<Task<DynamicsInvoiceRecognitionService>>(async () =>
    {
        // ExtractPDFContent has to run before RecognitionAsync. Lazy starts it on first use and
        // hands the same task to every later test, so options that one test sets on the service
        // stay for the tests after it.
        DynamicsInvoiceRecognitionService service = new DynamicsInvoiceRecognitionService(new DynamicsJobOptions { FileBytes = TestFiles.A4(TestFiles.Invoice), CompanyVATId = _Company });
        await service.ExtractPDFContent();
        return service;
    });

    [Fact]
    public async Task Fields_are_read_from_the_text_or_from_their_region_of_the_page()
    {
        DynamicsInvoiceRecognitionService service = await _Service.Value;
        service.DynamicsInvoiceRecognitionJobOptions.ExtractInvoiceItems = true;
        // Results are read by their position in this list. The InvoiceNumber field is read from
        // its region of page 1 and gives one value; the Custom field comes back with FieldId 0 and
        // null Results.
        service.DynamicsInvoiceRecognitionJobOptions.Fields = new List<FieldRequestItem>
        {
            // The line "Rechnungsnummer: RE-2024-0815" on page 1 at 115 dpi.
            new FieldRequestItem { FieldId = 1, FieldClassType = FieldClassType.InvoiceNumber, OCRSettings = new OCRSettings { PageNumber = 1, LocationUpperLeft = new Point(10, 45), LocationBottomRight = new Point(500, 85) } },
            new FieldRequestItem { FieldId = 2, FieldClassType = FieldClassType.DueDate },
            new FieldRequestItem { FieldId = 3, FieldClassType = FieldClassType.Custom },
            new FieldRequestItem { FieldId = 4, FieldClassType = FieldClassType.VATId }
        };

        DynamicsRecognitionResult result = await service.RecognitionAsync();

        Assert.Equal(ResultState.Completed, result.State);
        Assert.Equal("RE-2024-0815", Assert.Single(result.Fields[0].Results).Value);
        Assert.Equal("19.03.2024", ((DataObjects.InvoiceRecognition.DateRecognitionResult)result.Fields[1].Results.First()).FormatedDate);
        Assert.Equal(0, result.Fields[2].FieldId);
        Assert.Null(result.Fields[2].Results);
        Assert.Contains(result.Fields[3].Results, v => v.Value == "DE811569869");
        Assert.DoesNotContain(result.Fields[3].Results, v => v.Value == _Company);
        Assert.Equal(2, Assert.Single(result.InvoicePositionTableList).DataTable.Rows.Count);
    }

    [Fact]
    public async Task Recognition_before_the_content_is_extracted_is_an_error()
    {
        DynamicsInvoiceRecognitionService service = new DynamicsInvoiceRecognitionService(new DynamicsJobOptions { FileBytes = TestFiles.A4(TestFiles.Invoice), Fields = new List<FieldRequestItem> { new FieldRequestItem() } });

        Assert.Equal(ResultState.Error, (await service.RecognitionAsync()).State);
        // A service made without options throws ArgumentNullException on extraction, whereas
        // recognition before extraction returns State Error.
        await Assert.ThrowsAsync<ArgumentNullException>(() => new DynamicsInvoiceRecognitionService().ExtractPDFContent());
    }

    [Fact]
    public async Task The_vendor_VAT_id_is_the_one_registered_id_beside_the_company_s_own()
    {
        DynamicsInvoiceRecognitionService service = await _Service.Value;

        VendorVatId vendor = await WithRegister(new[] { _Company, "DE811569869" }, service.TryGetVendorVatIdAsync);
        // With two registered ids besides the company's own, Result stays true but no VatId is
        // chosen.
        VendorVatId twoVendors = await WithRegister(new[] { _Company, "DE811569869", "DE136695976" }, service.TryGetVendorVatIdAsync);
        VendorVatId none = await WithRegister(new[] { _Company }, service.TryGetVendorVatIdAsync);

        Assert.True(vendor.Result);
        Assert.Equal("DE811569869", vendor.VatId.Value);
        Assert.True(twoVendors.Result);
        Assert.Null(twoVendors.VatId);
        Assert.False(none.Result);
    }

    [Fact]
    public async Task VAT_ids_found_in_the_register_are_valid_and_others_invalid()
    {
        var results = await WithRegister(new[] { "DE811569869", "DE136695976" }, () => VATId.GetDataAsync(new System.Text.StringBuilder("USt-IdNr: DE123456789\nVAT No: DE811569869\nUStIDNr: DE\u00A0136\u00A0695\u00A0976")));

        Assert.Equal(VATIdValidationResult.Valid, results.Single(v => v.Value == "DE811569869").Verified);
        // Split by non-breaking spaces, as PDFs may write it, the id is checked without them.
        Assert.Equal(VATIdValidationResult.Valid, results.Single(v => v.Value.EndsWith("976")).Verified);
        Assert.Equal(VATIdValidationResult.Invalid, results.Single(v => v.Value == _Company).Verified);
    }

    private static async Task<T> WithRegister<T>(string[] registeredIds, Func<Task<T>> check)
    {
        string register = Path.GetTempFileName();
        File.WriteAllLines(register, registeredIds);
        Environment.SetEnvironmentVariable("VIES_REGISTER", register);
        try
        {
            return await check();
        }
        finally
        {
            // Clearing the variable leaves later checks without a register, and with no register
            // the VAT stub finds nothing registered.
            Environment.SetEnvironmentVariable("VIES_REGISTER", null);
            File.Delete(register);
        }
    }
}
