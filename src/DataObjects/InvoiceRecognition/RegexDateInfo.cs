namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

/// <summary>
/// Contain the needed data to find the dateformat in a document
/// </summary>
public class RegexDateInfo
{
    private DatePatternInfo _DatePatternInfo;
    public string Pattern { get { return _Pattern; } set { _Pattern = value; } }
    public DatePatternInfo DatePatternInfo { get { return _DatePatternInfo; } set { _DatePatternInfo = value; } }

    /// <summary>
    /// Pattern is the regex, and DatePatternInfo tells how to parse what it matches.
    /// </summary>
    private string _Pattern;

    public RegexDateInfo(string pattern, DatePatternInfo datePatternInfo)
    {
        _Pattern = pattern;
        _DatePatternInfo = datePatternInfo;
    }
}
