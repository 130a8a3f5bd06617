using System.Globalization;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

/// <summary>
/// Container to prepare the date recognition
/// </summary>
public class DatePatternInfo
{
    /// <summary>
    /// Gets the DateFormat e.g. MMMM dd, yyyy. dd.MM.yyyy for german or dd/mm/yyyy for oversee
    /// </summary>
    public string DateFormat { get; set; }

    /// <summary>
    /// Gets or sets the CultureInfo which is needed to handle the invariantCulture
    /// </summary>
    public CultureInfo CultureInfo { get; set; }
}
