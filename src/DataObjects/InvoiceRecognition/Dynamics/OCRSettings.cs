/*
 * Marks a rectangle on one page by its upper-left and bottom-right corner points.
 */
using System.Drawing;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition.Dynamics
{
    public class OCRSettings
    {
        public int PageNumber { get; set; }
        public Point LocationUpperLeft { get; set; }
        public Point LocationBottomRight { get; set; }
    }
}
