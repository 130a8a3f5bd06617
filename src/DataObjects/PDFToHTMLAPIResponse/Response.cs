namespace obletec.DocumentRecognition.DataObjects.PDFToHTMLAPIResponse;

#region ConverterResponse Classes

/// <summary>
/// ConvertingResponse
/// </summary>
public class ConvertingResponse
{
    #region Properties

    /// <summary>
    /// Gets or sets the converting status
    /// </summary>
    public string status { get; set; }
    /// <summary>
    /// Gets or sets the jobId
    /// </summary>
    public string jobId { get; set; }

    #endregion
}

/// <summary>
/// IsConvertedResponse
/// </summary>
public class IsConvertedResponse
{
    #region Properties

    /// <summary>
    /// Gets or sets the converted status
    /// </summary>
    public string status { get; set; }
    /// <summary>
    /// Gets or sets the download url 
    /// </summary>
    public string download_url { get; set; }

    #endregion
}
#endregion
