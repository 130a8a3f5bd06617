/*
 * Builds the extraction data for one document. PDF bytes get text from the PDF extractor plus
 * table and key-value extraction, and the key-value text is appended after the plain text. Any
 * other bytes are read as an image and run through OCR. Bullet characters are stripped on both
 * paths, and the table list stays null for images.
 */
using obletec.DocumentRecognition.DataObjects;
using obletec.DocumentRecognition.Helper;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace obletec.DocumentRecognition.Extraction;

internal static class Extractor
{
    internal static async Task<ExtractionData> GetExtractionDataAsync(byte[] fileBytes, List<int> pagesToExtract)
    {
        ExtractionData extractedData = new ExtractionData();

        if (PDFHelper.IsPDFMimeType(fileBytes))
        {
            extractedData.Text = await TextFromPdfExtractor.GetText(fileBytes, pagesToExtract, language: "deu");
            var result = await InvoiceTableAndKeyValuePairExtractor.GetData(fileBytes, pagesToExtract);
            extractedData.InvoicePositionTable = result.DataTableList;
            extractedData.Text.Append(result.KeyValuePairs);
        }
        else
            extractedData.Text = await TextFromImageExtractor.GetText(fileBytes); 

        extractedData.CleanText();
        return extractedData;
    }
}
