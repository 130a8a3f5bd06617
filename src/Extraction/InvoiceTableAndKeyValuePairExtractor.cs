/*
 * Thin pass-through that hands the file bytes and page numbers to the table extraction and returns
 * its tables and key-value text unchanged.
 */
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition.TableExtraction;
using obletec.DocumentRecognition.InvoiceRecognition;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace obletec.DocumentRecognition.Extraction;

internal static class InvoiceTableAndKeyValuePairExtractor
{
    internal static async Task<TableExtractionResult> GetData(byte[] fileBytes, List<int> pageNumbersToExtract)
    {
        return await TableExtraction.GetInvoicePositionTableAndKeyValuePairsAsync(fileBytes, pageNumbersToExtract);
    }
}
