using obletec.DocumentRecognition.Helper;
using obletec.DocumentRecognition.Enums.InvoiceRecognition;
using System.Collections.Generic;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition;

/// <summary>
/// The JobOptions class contains the configuration to run the document recognition
/// </summary>
public class JobOptions
{
    /// <summary>
    /// Gets or sets the document to recognize
    /// </summary>
    public byte[] FileBytes { get; set; }

    /// <summary>
    /// Gets or sets which modules should be used in the recognition
    /// </summary>
    public RecognitionModules RecognitionModules { get; set; }

    /// <summary>
    /// Gets or sets the pages to extract from the PDF document.
    /// If no values are present the default values are the first and the last page.
    /// </summary>
    private List<int> _PagesToExtract;

    public List<int> PagesToExtract
    {
        get
        {
            // The default is filled in only for PDFs with no pages given, and it becomes the first
            // and last page, or only page 1 when there is one page.
            if (FileBytes != null && (_PagesToExtract == null || _PagesToExtract.Count == 0) && PDFHelper.IsPDFMimeType(FileBytes))
            {
                _PagesToExtract = new List<int>() { 1 };
                // The page count is read once and the list is cached. Changing FileBytes later
                // does not refresh it.
                int lastPage = PDFHelper.GetLastPDFPage(FileBytes);
                if (lastPage > 1)
                    _PagesToExtract.Add(lastPage);
            }

            return _PagesToExtract;
        }
        set
        {
            _PagesToExtract = value;
        }
    }
}
