/*
 * Extends a field request with its recognition results and any error message, so each answer keeps
 * its request settings.
 */
using System.Collections.Generic;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition.Dynamics
{
    public class FieldResultItem : FieldRequestItem
    {
        public List<BaseRecognitionResult> Results { get; set; }
        public string ExceptionMessage { get; set; }
    }
}
