/*
 * Counts a PDF's pages, which also gives its last page number. Detects PDFs by checking that the
 * Base64 text of the bytes begins with a fixed prefix.
 */
using Syncfusion.Pdf.Parsing;

namespace obletec.DocumentRecognition.Helper;

internal static class PDFHelper
{
    internal static int GetLastPDFPage(byte[] fileBytes)
    {
        using (PdfLoadedDocument ldoc = new PdfLoadedDocument(fileBytes))
            return ldoc.Pages.Count;
    }

    internal static bool IsPDFMimeType(string base64)
    {
        return base64.IndexOf("JVBERi0") == 0;
    }

    internal static bool IsPDFMimeType(byte[] fileBytes)
    {
        return IsPDFMimeType(System.Convert.ToBase64String(fileBytes));
    }
}
