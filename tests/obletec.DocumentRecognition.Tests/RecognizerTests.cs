/*
 * Tests the static recognisers that scan a StringBuilder for invoice numbers, invoice dates, due
 * dates, IBANs and BICs. Each returns candidates with the normalised value, or a dd.MM.yyyy date,
 * and an IsCrappy mark for values that fail a check. By default a value is matched only after a
 * label, and passing false drops that requirement.
 */
using System.Linq;
using System.Text;
using obletec.DocumentRecognition.InvoiceRecognition;
using Xunit;

namespace obletec.DocumentRecognition.Tests;

public class RecognizerTests
{
    [Fact]
    public void Invoice_number_invoice_date_and_due_date_are_read_from_their_labels()
    {
        // Each of the three values sits on its own labelled line.
        StringBuilder text = new StringBuilder("Rechnungsnummer: RE-2024-0815\nRechnungsdatum: 05.03.2024\nZahlbar bis: 19.03.2024\n");

        Assert.Equal("RE-2024-0815", Assert.Single(InvoiceNumber.GetData(text)).Value);
        Assert.Equal("05.03.2024", Assert.Single(InvoiceDate.GetData(text)).FormatedDate);
        Assert.Equal("19.03.2024", Assert.Single(DueDate.GetData(text)).FormatedDate);
    }

    [Fact]
    public void Dates_are_read_in_each_format_and_an_impossible_one_is_marked()
    {
        // An English month name and the slash form both normalise to the same dotted date.
        Assert.Equal("05.03.2024", Assert.Single(InvoiceDate.GetData(new StringBuilder("Invoice date: March 5, 2024"))).FormatedDate);
        Assert.Equal("05.03.2024", Assert.Single(InvoiceDate.GetData(new StringBuilder("Datum 05/03/2024"))).FormatedDate);
        // February has no 31st day, so the date is still returned but is marked.
        Assert.True(Assert.Single(InvoiceDate.GetData(new StringBuilder("Rechnungsdatum: 31.02.2024"))).IsCrappy);
        // A due date far in the future is marked as well.
        Assert.True(Assert.Single(DueDate.GetData(new StringBuilder("Due date: 19.03.2099"))).IsCrappy);
        // The valid date comes before the marked one.
        Assert.False(DueDate.GetData(new StringBuilder("Fällig am 31.02.2024\nFälligkeitsdatum: 19.03.2024")).First().IsCrappy);
    }

    [Fact]
    public void Without_labels_the_value_alone_is_matched()
    {
        Assert.Equal("05.03.2024", Assert.Single(InvoiceDate.GetData(new StringBuilder("05.03.2024"), false)).FormatedDate);
        // Without the false argument a bare date with no label yields nothing.
        Assert.Empty(InvoiceDate.GetData(new StringBuilder("05.03.2024")));
        Assert.Equal("4711", Assert.Single(InvoiceNumber.GetData(new StringBuilder("Nr 4711"), false)).Value);
    }

    [Fact]
    public void IBAN_and_BIC_are_checked()
    {
        // The spaces of the printed groups are removed from the value.
        var iban = Assert.Single(IBAN.GetData(new StringBuilder("IBAN: DE89 3704 0044 0532 0130 00")));
        Assert.Equal("DE89370400440532013000", iban.Value);
        Assert.False(iban.IsCrappy);
        // Changing the last digit breaks the IBAN's mod-97 check digits, so the candidate is
        // marked.
        Assert.True(Assert.Single(IBAN.GetData(new StringBuilder("IBAN: DE89 3704 0044 0532 0130 01"))).IsCrappy);

        Assert.False(Assert.Single(SWIFT.GetData(new StringBuilder("BIC: COBADEFFXXX"))).IsCrappy);
        Assert.True(Assert.Single(SWIFT.GetData(new StringBuilder("BIC: ABCDQQ2L"))).IsCrappy);
    }
}
