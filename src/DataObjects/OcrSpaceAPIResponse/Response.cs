using System.Collections.Generic;

namespace obletec.DocumentRecognition.DataObjects.OcrSpaceAPIResponse;

#region OCR.SPACE Classes

/// <summary>
/// The ParsedResult class contains the result of the webclient
/// </summary>
public class ParsedResult
{
    /// <summary>
    /// Gets or sets the exit code on process the document
    /// </summary>
    public int FileParseExitCode { get; set; }
    /// <summary>
    /// Gets or sets the parsed text that has been recognized by OCR.
    /// </summary>
    public string ParsedText { get; set; }
    /// <summary>
    /// Gets or sets the error message 
    /// </summary>
    public string ErrorMessage { get; set; }
    /// <summary>
    /// Gets or sets the details about the error
    /// </summary>
    public string ErrorDetails { get; set; }
}

/// <summary>
/// The Response class contains the result of the webclient
/// </summary>
public class Response
{
    /// <summary>
    /// Gets or sets the List of ParsedResult from webclient
    /// </summary>
    public List<ParsedResult> ParsedResults { get; set; }
    /// <summary>
    /// Gets or sets the exit code from webclient
    /// </summary>
    public int OCRExitCode { get; set; }
    /// <summary>
    /// Gets or sets whether the webclient call failed or not
    /// </summary>
    public bool IsErroredOnProcessing { get; set; }
    /// <summary>
    /// Gets or sets the List of errors that occurred during the webclient call
    /// </summary>
    public List<string> ErrorMessage { get; set; }
    /// <summary>
    /// Gets or sets the searchPDF URL from webclient
    /// </summary>
    public string SearchablePDFURL { get; set; }
    /// <summary>
    /// Gets or sets the execution time of the webclient call
    /// </summary>
    public long ProcessingTimeInMilliseconds { get; set; }
}

#endregion
