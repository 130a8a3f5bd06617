using obletec.DocumentRecognition.ExtensionMethods;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace obletec.DocumentRecognition.Tesseract;

/// <summary>
/// Reads the text of images with the tesseract engine (Debian's tesseract-ocr) in the language the
/// service was made with.
/// </summary>
public class TesseractService
{
    private readonly string _Language;

    public TesseractService(string language)
    {
        _Language = language;
    }

    /// <summary>
    /// Each stream is read from its start, so a stream left at its end after writing is read whole.
    /// The texts follow one another in the order of the streams.
    /// </summary>
    public string GetText(Stream[] imageStreams)
    {
        StringBuilder sb = new StringBuilder();
        foreach (Stream imageStream in imageStreams)
        {
            sb.Append(GetText(imageStream.ToByteArray()));
        }

        return sb.ToString();
    }

    public Task<StringBuilder> GetTextAsync(Stream[] imageStreams)
    {
        return Task.Run(() => new StringBuilder(GetText(imageStreams)));
    }

    private string GetText(byte[] image)
    {
        // The image goes in on standard input and the text comes back on standard output. The
        // engines run side by side, so each runs on one thread: tesseract's own threads would
        // only wait for one another.
        using (Process process = Process.Start(new ProcessStartInfo
        {
            FileName = "tesseract",
            ArgumentList = { "stdin", "stdout", "-l", _Language },
            Environment = { ["OMP_THREAD_LIMIT"] = "1" },
            RedirectStandardInput = true,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            CreateNoWindow = true,
            UseShellExecute = false
        }))
        {
            Task<string> standardError = process.StandardError.ReadToEndAsync();
            process.StandardInput.BaseStream.Write(image);
            process.StandardInput.Close();
            string text = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            // A non-zero exit code becomes an exception carrying the tool's standard error.
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException(standardError.Result);
            }

            return text;
        }
    }
}
