/*
 * Describes one requested field: an id, its field class, the page region to read and the output
 * format wanted.
 */
using obletec.DocumentRecognition.Enums.InvoiceRecognition.DynamicsOCR;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition.Dynamics
{
    public class FieldRequestItem
    {
        public int FieldId { get; set; }
        public FieldClassType FieldClassType { get; set; }
        public OCRSettings OCRSettings { get; set; }
        public RequestedFormat RequestedFormat { get; set; }
    }
}
