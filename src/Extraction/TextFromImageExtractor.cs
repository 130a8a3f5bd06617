/*
 * Runs three OCR engines on the same image at once and joins their text in a fixed order:
 * OCR.space with true, OCR.space with false, then Tesseract on a PNG copy. Task.WhenAll keeps task
 * order, so the joined text does not depend on which engine finishes first.
 */
using obletec.DocumentRecognition.Tesseract;
using ImageMagick;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static obletec.DocumentRecognition.Helper.AsyncHelper;
using obletec.DocumentRecognition.PDFTextExtraction.OcrSpaceAPI;

namespace obletec.DocumentRecognition.Extraction;
using Service = obletec.DocumentRecognition.PDFTextExtraction.OcrSpaceAPI.Service;

internal static class TextFromImageExtractor
{
    internal static async Task<StringBuilder> GetText(byte[] fileBytes, string language = "deu")
    {
        // The image is disposed only after every engine is done, because the OCR.space tasks clone
        // it later on the thread pool.
        var image = new MagickImage(fileBytes);
        var text = await GetText(image, language);
        image.Dispose();

        return text;
    }

    internal static async Task<StringBuilder> GetText(MagickImage image, string language = "deu")
    {
        StringBuilder sb = new StringBuilder();
        foreach (var res in await Task.WhenAll(GetTasks(image, language).Select(AwaitAndProcessAsync)).ConfigureAwait(false))
            sb.Append(res);

        return sb;
    }

    internal static Task<StringBuilder>[] GetTasks(MagickImage image, string language = "deu")
    {
        // Each engine gets its own clone, so concurrent reads never share one MagickImage; OCR.space
        // disposes its clones, the PNG copy's clone is disposed here. The bool picks the OCR.space
        // variant.
        using var pngClone = image.Clone();
        // The clone is taken when the task starts, not here, so callers must keep image undisposed
        // until these tasks complete.
        var taskOCRSpaceV1 = Task.Run(() => Service.GetTextFromImageAsync(image.Clone(), true));
        var taskOCRSpaceV2 = Task.Run(() => Service.GetTextFromImageAsync(image.Clone(), false));
        // The PNG bytes are produced before this method returns, so disposing pngClone at the end
        // does not affect Tesseract.
        var taskTesseract = new TesseractService(language).GetTextAsync(new Stream[]
        {
            new MemoryStream(pngClone.ToByteArray(MagickFormat.Png))
        });

        return new[] { taskOCRSpaceV1, taskOCRSpaceV2, taskTesseract };
    }
}
