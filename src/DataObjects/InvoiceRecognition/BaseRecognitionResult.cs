/*
 * Holds one recognized text value with the pattern that matched it and a flag marking the match as
 * doubtful. The constructor stores the value twice: once in the editable Value and once in
 * InternalValue, which nothing here changes afterwards. Equality and hashing therefore follow the
 * original text even after Value is reassigned.
 */
namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

public class BaseRecognitionResult
{
    private string _Value;
    public virtual string Value
    {
        get
        {
            return _Value;
        }
        set
        {
            _Value = value;
        }
    }

    private string _Pattern;
    public string Pattern
    {
        get
        {
            return _Pattern;
        }
        set
        {
            _Pattern = value;
        }
    }

    private bool _IsCrappy;
    public bool IsCrappy
    {
        get
        {
            return _IsCrappy;
        }
        set
        {
            _IsCrappy = value;
        }
    }

    private string _InternalValue;
    internal string InternalValue
    {
        get
        {
            return _InternalValue;
        }
    }

    public BaseRecognitionResult(string value, string pattern) :
        this(value, pattern, false)
    {
    }

    public BaseRecognitionResult(string value, string pattern, bool probablyCrap)
    {
        _Value = value;
        _Pattern = pattern;
        _IsCrappy = probablyCrap;
        _InternalValue = value;
    }

    public override string ToString()
    {
        return $"\t{_Value}\t\t[IsCrappy: {_IsCrappy}]\t[Pattern: >{_Pattern}<]";
    }

    /// <summary>
    /// Hashes only InternalValue. Equals also compares IsCrappy, but equal objects still get the
    /// same hash.
    /// </summary>
    public override int GetHashCode()
    {
        return InternalValue.GetHashCode();
    }

    /// <summary>
    /// Subclasses without their own Equals compare by this rule, so two SWIFT results built from
    /// the same text and both flagged are equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        var objAsCur = obj as BaseRecognitionResult;
        if (objAsCur == null)
        {
            return false;
        }
        else
        {
            return this.InternalValue == objAsCur.InternalValue && this.IsCrappy == objAsCur.IsCrappy;
        }
    }
}
