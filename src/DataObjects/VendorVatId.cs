/*
 * Plain carrier pairing a boolean Result with one recognized VAT id.
 */
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

namespace obletec.DocumentRecognition.DataObjects;

public class VendorVatId
{
    public bool Result { get; set; }

    public VATIdRecognitionResult VatId { get; set; }
}
