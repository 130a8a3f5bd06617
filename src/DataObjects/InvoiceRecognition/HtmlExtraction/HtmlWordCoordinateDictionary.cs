/*
 * Rebuilds plain text from words placed by coordinates. AddValue files each word under its Y value
 * and then its X value, and both levels stay sorted. GetText then walks rows in ascending Y and
 * words in ascending X, and writes one text line per Y value. A gap in X above 10 puts a space
 * between words, and non-breaking space entities become plain spaces.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using log4net;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition.HtmlExtraction
{
    internal class HtmlWordCoordinateDictionary
    {
        private SortedDictionary<double, SortedDictionary<double, string>> _HtmlWordDict;

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        int _SpaceBecomesWhiteSpace = 10;

        const string whiteSpace = "&#160;";

        public int PageNumber { get; set; }

        internal HtmlWordCoordinateDictionary()
        {
            _HtmlWordDict = new SortedDictionary<double, SortedDictionary<double, string>>();
        }

        internal void AddValue(double X, double Y, string value)
        {
            if (!_HtmlWordDict.ContainsKey(Y))
            {
                _HtmlWordDict.Add(Y, new SortedDictionary<double, string>() { { X, value } });
            }
            else
            {
                // When a second word arrives at the same X and Y, it is dropped, so the first word
                // added wins.
                if (_HtmlWordDict[Y].ContainsKey(X))
                {
                    log.Debug("X Coordinate already filled with a value -> ignore it and prevent Exception because of doublicated key");
                }
                else
                {
                    _HtmlWordDict[Y].Add(X, value);
                }
            }
        }

        internal StringBuilder GetText()
        {
            StringBuilder sb = new StringBuilder();

            foreach (var row in _HtmlWordDict.Keys)
            {
                double lastXValue = -1;

                foreach (var x in _HtmlWordDict[row].Keys)
                {
                    // The gap is measured between start coordinates. Words at X 0 and 5 join with
                    // no space; words at X 0 and 25 get a space between them.
                    if (lastXValue != -1 && (x - lastXValue) > _SpaceBecomesWhiteSpace)
                    {
                        sb.Append(" ");
                    }
                    lastXValue = x;
                    sb.Append(_HtmlWordDict[row][x].Replace(whiteSpace, " "));

                }
                sb.AppendLine();
            }

            return sb;
        }
    }
}
