using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition.TableExtraction
{
    public class TableRowDefinition
    {

        public List<TableRowColumn> Columns { get; set; }

        public TableRowDefinition()
        {
            Columns = new List<TableRowColumn>();
        }

        /// <summary>
        /// Splits a row line the same way as headers, with the same offsets and the same minimum of
        /// three matches, so row spans can be matched to header spans.
        /// </summary>
        internal static TableRowDefinition GetTableRowDefinition(string line)
        {
            TableRowDefinition result = new TableRowDefinition();

            var re = Regex.Matches(line, @"([^\s]+\s)*([^\s]+)");

            // Hmm ein paar Worte benötige ich schon um eine Position richtig zu erkennen.
            // z.B. fehlen noch gewisse zahlen wo es nur eine für die Position gibt.
            if (re.Count <= 2)
            {
                return null;
            }

            for (int counter = 0; counter < re.Count; counter++)
            {
                result.Columns.Add(
                    // Tabellenspalte hinzufügen
                    new TableRowColumn()
                    {
                        Value = re[counter].Value.Trim(),
                        StartPosition = re[counter].Index > 0 ? (re[counter].Index + 1) : re[counter].Index,
                        EndPosition = re.Count > counter + 1 ? re[counter + 1].Groups[0].Index : 1000000
                    }
                    );
            }

            return result;
        }
    }
}
