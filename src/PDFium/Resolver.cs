using PdfiumViewer;
using System;
using System.IO;
using System.Reflection;

namespace obletec.DocumentRecognition.PDFium
{
    internal static class Resolver
    {
        /// <summary>
        /// A non-empty WEBSITE_INSTANCE_ID is taken to mean Azure App Service. There, pdfium.dll is
        /// loaded from runtimes/win-x64 or win-x86/native beside this assembly, elsewhere from
        /// Pdfium-Native/x64 or x86 beside it; the bitness of the process chooses.
        /// </summary>
        internal static void PdfiumResolver_Resolve(object sender, PdfiumResolveEventArgs e)
        {
            if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("WEBSITE_INSTANCE_ID")))
            {
                //Azure App Service
                if (Environment.Is64BitProcess)
                {
                    e.PdfiumFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"runtimes", "win-x64", "native", "pdfium.dll");
                }
                else
                {
                    e.PdfiumFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"runtimes", "win-x86", "native", "pdfium.dll");
                }
            }
            else
            {
                // Outside Azure, from the Pdfium-Native folder beside this assembly.
                if (Environment.Is64BitProcess)
                {
                    e.PdfiumFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Pdfium-Native", "x64", "pdfium.dll");
                }
                else
                {
                    e.PdfiumFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Pdfium-Native", "x86", "pdfium.dll");
                }
            }
        }
    }
}
