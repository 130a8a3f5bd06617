/*
 * Holds the input for one recognition job: file bytes, pages to read, requested fields, the
 * invoice-item flag and a company VAT id. If no pages are set, reading PagesToExtract builds a
 * default list from the file, so FileBytes must be assigned before that first read.
 */
using System.Collections.Generic;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition.Dynamics
{
    public class DynamicsJobOptions
    {
        private List<int> _PagesToExtract;

        public byte[] FileBytes { get; set; }
        public List<int> PagesToExtract
        {
            get
            {
                if (FileBytes != null)
                {
                    // An unset or empty list is replaced once and then kept. If GetLastPDFPage
                    // reports 5, the list is [1, 5]; for a one-page file it is just [1]. Changing
                    // FileBytes later does not rebuild it.
                    if (_PagesToExtract == null || _PagesToExtract.Count == 0)
                    {
                        _PagesToExtract = new List<int>() { 1 };
                        int lastPage = obletec.DocumentRecognition.Helper.PDFHelper.GetLastPDFPage(FileBytes);
                        if (lastPage > 1)
                        {
                            _PagesToExtract.Add(lastPage);
                        }
                    }
                }
                return _PagesToExtract;
            }
            set
            {
                _PagesToExtract = value;
            }
        }
        public List<FieldRequestItem> Fields { get; set; }
        public bool ExtractInvoiceItems { get; set; }
        public string CompanyVATId { get; set; }
    }
}
