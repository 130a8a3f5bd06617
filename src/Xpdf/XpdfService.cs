using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace obletec.DocumentRecognition.Xpdf
{
    public class XpdfService
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly string _XpdfToolsPath;

        public XpdfService(string xpdfToolsPath)
        {
            _XpdfToolsPath = xpdfToolsPath;
        }

        /// <summary>
        /// Looks for the tools in Xpdf/Files under the parent of the assembly folder first, then
        /// under the assembly folder itself.
        /// </summary>
        public XpdfService()
        {
            if (Directory.Exists(Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName, "Xpdf", "Files")))
            {
                _XpdfToolsPath = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName, "Xpdf", "Files");
            }
            else
            {
                _XpdfToolsPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Xpdf", "Files");
            }
        }

        /// <summary>
        /// Generate Text File of PDF Page with Table
        /// </summary>
        /// <param name="pdfFilePath">PDF File Path</param>
        /// <param name="pageNumber">Page Number of PDF</param>
        /// <param name="fixedParameter">Space or Char Number between table text</param>
        /// <returns>Temp Text File Path</returns>
        public string GenerateTableTextFile(string pdfFilePath, int pageNumber, int fixedParameter = 0)
        {
            // -fixed 3    :  -fixed indicates that the original text is laid out with a fixed character pitch.
            //                The optional integer argument specifies the character pitch. Giving a pitch 
            //                that is too small or too large will cause pdftotext not to recognize any text.
            // -table         maintains original physical layout mode but tries to figure out the correct
            //                reading order of the columns so that the text makes sense

            string textTempFile = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.txt");
            // ArgumentList passes each value as its own argument, so paths with spaces need no
            // quoting. Setting -f and -l to the same pageNumber limits output to that one page.
            using (Process process = Process.Start(new ProcessStartInfo
            {
                FileName = Path.Combine(_XpdfToolsPath, "pdftotext.exe"),
                ArgumentList = { "-table", "-fixed", $"{fixedParameter}", "-f", $"{pageNumber}", "-l", $"{pageNumber}", pdfFilePath, textTempFile },
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                UseShellExecute = false
            }))
            {
                // Both outputs are read while the tool runs, so it never waits on a full pipe;
                // standard error is kept for the exception message.
                Task<string> standardError = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                // A non-zero exit code becomes an exception carrying the tool's standard error,
                // and no file path is returned.
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(standardError.Result);
                }
            }

            // The caller owns this temp file; nothing here deletes it.
            return textTempFile;
        }

        /// <summary>
        /// Generate Html File of PDF File
        /// </summary>
        /// <param name="pdfFilePath">PDF File Path</param>
        /// <param name="zoomLevel">Zoom Level</param>
        /// <param name="resultion">Resolution</param>
        /// <returns>Temp Html Path</returns>
        public string GenerateHtmlFiles(string pdfFilePath, double zoomLevel = 2, int resultion = 200)
        {
            // A fresh GUID name under the temp folder, handed to pdftohtml as its output location.
            // The caller owns cleanup.
            string htmlTempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            using (Process process = Process.Start(new ProcessStartInfo
            {
                FileName = Path.Combine(_XpdfToolsPath, "pdftohtml.exe"),
                ArgumentList = { "-z", $"{zoomLevel}", "-r", $"{resultion}", "-allinvisible", pdfFilePath, htmlTempPath },
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                UseShellExecute = false
            }))
            {
                Task<string> standardError = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(standardError.Result);
                }
            }

            return htmlTempPath;
        }
    }
}
