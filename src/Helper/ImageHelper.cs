/*
 * Returns a cropped copy of a page image and leaves the source untouched. The rectangle comes from
 * two corners: upper left (100, 50) and bottom right (400, 250) give offset 100,50 and size 300 by
 * 200.
 */
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition.Dynamics;
using ImageMagick;

namespace obletec.DocumentRecognition.Helper;

internal static class ImageHelper
{
    internal static IMagickImage CropImage(MagickImage source, OCRSettings ocrSettings)
    {
        return CropImage(source, new MagickGeometry(ocrSettings.LocationUpperLeft.X, ocrSettings.LocationUpperLeft.Y, (uint)(ocrSettings.LocationBottomRight.X - ocrSettings.LocationUpperLeft.X), (uint)(ocrSettings.LocationBottomRight.Y - ocrSettings.LocationUpperLeft.Y)));
    }

    internal static IMagickImage CropImage(MagickImage source, MagickGeometry section)
    {
        var result = source.Clone();
        result.Crop(section);
        result.Quality = 100;
        return result;
    }
}
