/*
 * Holds a recognition job's outcome: its state, exception text, processing time, per-field results
 * and extracted item tables.
 */
using System.Collections.Generic;
using obletec.DocumentRecognition.Enums.InvoiceRecognition;
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition.TableExtraction;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition.Dynamics
{
    public class DynamicsRecognitionResult
    {
        public string ExceptionMessage { get; set; }
        public long ProcessingTimeInMilliseconds { get; set; }
        public ResultState State { get; set; }
        public List<FieldResultItem> Fields { get; set; }
        public List<InvoicePositionTable> InvoicePositionTableList { get; set; }

        public DynamicsRecognitionResult()
        {
            // Only Fields starts as an empty list; InvoicePositionTableList stays null until it is
            // assigned.
            Fields = new List<FieldResultItem>();
        }
    }
}
