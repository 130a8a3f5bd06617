using System;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

/// <summary>
/// Contain a regex pattern with it severity
/// </summary>
public class RegexSeverity : ICloneable
{
    #region Private Member

    /// <summary>
    /// Severity ranks matches when more than one result is returned.
    /// </summary>
    private int _Severity;
    private string _Pattern;

    #endregion

    #region Properties

    public string Pattern { get => _Pattern; set => _Pattern = value; }

    public int Severity { get => _Severity; set => _Severity = value; }

    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="pattern">Regex pattern tu use for matching</param>
    /// <param name="severity">The severity of the match</param>
    public RegexSeverity(string pattern, int severity)
    {
        _Pattern = pattern;
        _Severity = severity;
    }

    public object Clone()
    {
        // The copy is shallow, but both fields are immutable, so clones can be edited
        // independently.
        return MemberwiseClone();
    }
}
