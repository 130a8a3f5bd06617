using obletec.DocumentRecognition.Enums.InvoiceRecognition;
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition.TableExtraction;
using System.Collections.Generic;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

/// <summary>
/// The RecognitionResult contains the resulting values from the invoice recognition
/// </summary>
public class RecognitionResult
{
    /// <summary>
    /// Gets or sets the ExceptionMessage if State is ResultState.ProcessingError
    /// </summary>
    public string ExceptionMessage { get; set; }

    /// <summary>
    /// Gets or sets the time the recognition has run in milliseconds
    /// </summary>
    public long ProcessingTimeInMilliseconds { get; set; }

    /// <summary>
    /// Gets or sets the ResultState of the document recognition
    /// </summary>
    public ResultState State { get; set; }

    /// <summary>
    /// Gets or sets the recognized invoice numbers in the order from the best to the worst match
    /// </summary>
    public List<TextRecognitionResult> InvoiceNumbers { get; set; }

    /// <summary>
    /// Gets or sets the recognized invoice dates in the order from the best to the worst match
    /// </summary>
    public List<DateRecognitionResult> InvoiceDates { get; set; }

    /// <summary>
    /// Gets or sets the recognized due dates in the order from the best to the worst match
    /// </summary>
    public List<DateRecognitionResult> DueDates { get; set; }

    /// <summary>
    /// Gets or sets the recognized invoice totals in the order from the best to the worst match
    /// </summary>
    public List<CurrencyRecognitionResult> InvoiceTotals { get; set; }

    /// <summary>
    /// Gets or sets the recognized VAT Ids in the order from the best to the worst match
    /// </summary>
    public List<VATIdRecognitionResult> VATIds { get; set; }

    /// <summary>
    /// Gets or sets the recognized IBANs in the order from the best to the worst match
    /// </summary>
    public List<IBANRecognitionResult> IBANs { get; set; }

    /// <summary>
    /// The recognized BIC/SWIFT codes, ordered like the other lists.
    /// </summary>
    public List<SWIFTRecognitionResult> SWIFTCodes { get; set; }

    /// <summary>
    /// Gets or sets the recognized VAT amount in the order from the best to the worst match.
    /// </summary>
    public List<CurrencyRecognitionResult> VATs { get; set; }

    /// <summary>
    /// Gets or sets the recognized invoice position table list. It is only reliable for PDF documents
    /// because it can't be recognized reliable for images with the current available algorithms and frameworks.
    /// </summary>
    public List<InvoicePositionTable> InvoicePositionTableList { get; set; }
}
