using obletec.DocumentRecognition.DataObjects.PDFtoImage;
using ImageMagick;
using log4net;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using File = obletec.WebApi.BaseModel.Common.v2.File;

namespace obletec.Pdf.Common;

/// <summary>
/// Renders PDF pages to PNG images with Magick.NET, which reads PDF pages through Ghostscript.
/// Failures come back in the result, never thrown.
/// </summary>
public class PdfToImageService
{
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly JobOptions _JobOptions;

    public PdfToImageService(JobOptions jobOptions)
    {
        _JobOptions = jobOptions;
    }

    /// <summary>
    /// One PNG file for each page of PagesToConvert (1-based), rendered at DpiX by DpiY.
    /// </summary>
    public async Task<ConvertResult> StartConvertionAsync()
    {
        Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();

        ConvertResult result = new ConvertResult();

        try
        {
            result.Files = await Task.Run(() => _JobOptions.PagesToConvert.Select(ConvertPage).ToList()).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            log.Error(ex);

            result = new ConvertResult
            {
                ExceptionMessage = $"{ex.Message}{Environment.NewLine}************* STACK *************{Environment.NewLine}{ex.StackTrace}"
            };
        }
        finally
        {
            stopwatch.Stop();
            result.ProcessingTimeInMilliseconds = stopwatch.ElapsedMilliseconds;
        }

        return result;
    }

    private File ConvertPage(int pageNumber)
    {
        MagickReadSettings settings = new MagickReadSettings
        {
            Density = new Density(_JobOptions.DpiX, _JobOptions.DpiY),
            FrameIndex = (uint)(pageNumber - 1),
            FrameCount = 1
        };

        using (MagickImage image = new MagickImage(_JobOptions.FileBytes, settings))
        {
            return new File { Data = image.ToByteArray(MagickFormat.Png), Mime = "image/png" };
        }
    }
}
