/*
 * Options for rendering pages of a PDF: the PDF bytes, the page numbers to render and a horizontal
 * and vertical resolution that both default to 200. The page list fills itself on first read:
 * while bytes are set and no pages are listed, the getter loads the PDF with Syncfusion and lists
 * every page from 1 to the page count.
 */
using Syncfusion.Pdf.Parsing;
using System.Collections.Generic;

namespace obletec.DocumentRecognition.DataObjects.PDFtoImage
{
    public class JobOptions
    {
        private byte[] _FileByte;
        public byte[] FileBytes
        {
            get
            {
                return _FileByte;
            }
            set
            {
                _FileByte = value;
            }
        }

        private List<int> _PagesToConvert;
        public List<int> PagesToConvert
        {
            get
            {
                // Without bytes the stored list is returned as it is, which may be null.
                if (_FileByte != null)
                {
                    // An empty list counts as unset, so assigning an empty list selects all pages;
                    // for a 3-page PDF the getter stores and returns [1, 2, 3].
                    if (_PagesToConvert == null || _PagesToConvert.Count == 0)
                    {
                        _PagesToConvert = new List<int>();

                        var lastPage = GetLastPDFPage(_FileByte);

                        for (var i = 1; i <= lastPage; i++)
                            _PagesToConvert.Add(i);
                    }
                }

                return _PagesToConvert;
            }
            set
            {
                _PagesToConvert = value;
            }
        }

        private float _DPIX;
        public float DpiX
        {
            get
            {
                return _DPIX;
            }
            set
            {
                _DPIX = value;
            }
        }

        private float _DPIY;
        public float DpiY
        {
            get
            {
                return _DPIY;
            }
            set
            {
                _DPIY = value;
            }
        }

        public JobOptions()
        {
            _DPIX = 200f;
            _DPIY = 200f;
        }

        /// <summary>
        /// Loads the whole document only to read its page count; the using block disposes it before
        /// the count is returned.
        /// </summary>
        private static int GetLastPDFPage(byte[] fileBytes)
        {
            using (var pdfLoadedDocument = new PdfLoadedDocument(fileBytes))
            {
                return pdfLoadedDocument.Pages.Count;
            }
        }
    }
}
