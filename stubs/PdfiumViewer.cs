// Stand-in for PdfiumViewer, which is not served here. Only the members the project calls; the PDF
// work is handed on to Docnet.Core, which ships PDFium for Linux.
using System;
using System.IO;
using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;

namespace PdfiumViewer
{
    public delegate void PdfiumResolveEventHandler(object sender, PdfiumResolveEventArgs e);

    public class PdfiumResolveEventArgs : EventArgs
    {
        /// <summary>Where the caller would load PDFium from; Docnet.Core loads the one it ships.</summary>
        public string PdfiumFileName { get; set; }
    }

    public static class PdfiumResolver
    {
        public static event PdfiumResolveEventHandler Resolve;

        internal static void OnResolve() => Resolve?.Invoke(null, new PdfiumResolveEventArgs());
    }

    public class PdfDocument : IDisposable
    {
        private readonly IDocReader _Reader;

        private PdfDocument(IDocReader reader) => _Reader = reader;

        /// <summary>Raises Resolve as the library does before it loads PDFium, then opens the PDF.</summary>
        public static PdfDocument Load(Stream stream)
        {
            PdfiumResolver.OnResolve();

            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            // The page size only matters for rendering, which the project does not ask of this reader.
            return new PdfDocument(DocLib.Instance.GetDocReader(ms.ToArray(), new PageDimensions(1, 1)));
        }

        public int PageCount => _Reader.GetPageCount();

        /// <summary>The text of the page at the 0-based index.</summary>
        public string GetPdfText(int page)
        {
            using var pageReader = _Reader.GetPageReader(page);
            return pageReader.GetText();
        }

        public void Dispose() => _Reader.Dispose();
    }
}
