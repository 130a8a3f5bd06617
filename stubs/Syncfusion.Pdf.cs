// Stand-in for Syncfusion's PDF library (Syncfusion.Pdf, Syncfusion.Pdf.Parsing) and its licence
// registration (Syncfusion.Licensing), which are not served here. Only the members the project calls;
// the PDF work is handed on to PdfPig.
using System;
using System.IO;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using UglyToad.PdfPig.Writer;
using PdfPigDocument = UglyToad.PdfPig.PdfDocument;

namespace Syncfusion.Pdf.Parsing
{
    /// <summary>A PDF opened from bytes.</summary>
    public class PdfLoadedDocument : IDisposable
    {
        internal PdfPigDocument Document { get; }

        public PdfLoadedDocument(byte[] fileBytes)
        {
            Document = PdfPigDocument.Open(fileBytes);
            Pages = new PdfLoadedPageCollection(this);
        }

        public PdfLoadedPageCollection Pages { get; }

        public int PageCount => Document.NumberOfPages;

        /// <summary>Closes the document; a loaded document holds nothing else to let go.</summary>
        public void Close(bool completely) => Document.Dispose();

        public void Dispose() => Document.Dispose();
    }

    /// <summary>The pages of a loaded document, indexed from 0.</summary>
    public class PdfLoadedPageCollection
    {
        private readonly PdfLoadedDocument _Document;

        internal PdfLoadedPageCollection(PdfLoadedDocument document) => _Document = document;

        public int Count => _Document.PageCount;

        public PdfLoadedPage this[int index] => new PdfLoadedPage(_Document.Document.GetPage(index + 1));
    }

    public class PdfLoadedPage
    {
        private readonly UglyToad.PdfPig.Content.Page _Page;

        internal PdfLoadedPage(UglyToad.PdfPig.Content.Page page) => _Page = page;

        /// <summary>The page's text in reading order, line by line; the layout flag changes nothing here.</summary>
        public string ExtractText(bool isLayout) => ContentOrderTextExtractor.GetText(_Page);
    }
}

namespace Syncfusion.Pdf
{
    /// <summary>A new document made of pages imported from loaded ones.</summary>
    public class PdfDocument : IDisposable
    {
        private readonly PdfDocumentBuilder _Builder = new PdfDocumentBuilder();

        /// <summary>Copies the page at the 0-based index of the loaded document to the end of this one.</summary>
        public void ImportPage(Parsing.PdfLoadedDocument loadedDocument, int pageIndex) => _Builder.AddPage(loadedDocument.Document, pageIndex + 1);

        public void Save(Stream stream) => stream.Write(_Builder.Build());

        public void Dispose() => _Builder.Dispose();
    }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>
        /// Takes the key as the library's registration does. The stand-in has nothing locked, so
        /// registering unlocks nothing and no key is checked.
        /// </summary>
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
