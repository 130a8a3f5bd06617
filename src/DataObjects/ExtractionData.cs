using obletec.DocumentRecognition.DataObjects.InvoiceRecognition.TableExtraction;
using ImageMagick;
using System.Collections.Generic;
using System.Text;

namespace obletec.DocumentRecognition.DataObjects;

public class ExtractionData
{
    public StringBuilder Text { get; internal set; }
    /// <summary>
    /// Only reliable for PDF Documents
    /// </summary>
    public List<InvoicePositionTable> InvoicePositionTable { get; internal set; }
    /// <summary>
    /// Checks if the extracted <see cref="Text"/> is not empty
    /// </summary>
    /// <returns>false if extracted Text isn't empty otherwise true</returns>
    public bool TextIsEmpty => Text.ToString().Replace(System.Environment.NewLine, string.Empty).Replace("\n", string.Empty).Replace("\r", string.Empty).Length == 0;

    public Dictionary<int, MagickImage> PageImages { get; internal set; }

    public ExtractionData()
    {
        Text = new StringBuilder();
        PageImages = new Dictionary<int, MagickImage>();
    }

    public void CleanText()
    {
        // StringBuilder.Replace modifies the builder in place and returns that same builder.
        Text = Text.Replace("•", "").Replace("‣", "").Replace("◦", "").Replace("⁃", "").Replace("∙", "");
    }
}
