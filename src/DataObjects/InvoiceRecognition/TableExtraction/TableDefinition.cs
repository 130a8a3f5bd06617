/*
 * Describes a table found in text by its header columns, rows and flags, and builds the header
 * from one text line. GetTableHeaderDefinition splits the line into captions with a regex and
 * drops lines that have too few parts or read like sentences. It types each column with
 * GetColumnValueType, marks an item table when any column is Price, and then checks every caption
 * with IsValidTableHeader. Positions are character offsets into the line, the same scheme
 * TableRowDefinition uses for row cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using obletec.DocumentRecognition.Enums.InvoiceRecognition.TableExtraction;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition.TableExtraction
{
    public class TableDefinition
    {
        public List<TableHeaderColumn> Columns { get; private set; }
        public List<TableRowDefinition> Rows { get; private set; }
        public bool ExperimentalResult { get; set; }
        public bool IsInvoicePositonTable { get; private set; }
        /// <summary>
        /// Each instance gets a fresh Guid, so two tables with equal columns stay distinct.
        /// </summary>
        public Guid Identifier { get; private set; }

        public TableDefinition()
        {
            Columns = new List<TableHeaderColumn>();
            Rows = new List<TableRowDefinition>();
            ExperimentalResult = false;
            IsInvoicePositonTable = false;

            Identifier = Guid.NewGuid();
        }

        internal static TableDefinition GetTableHeaderDefinition(string line)
        {

            TableDefinition result = new TableDefinition();

            // A single space keeps words in one caption, and two or more spaces split columns. A
            // word ending in a period and a space, followed by a word character, also ends a
            // caption. Matches keep their trailing space, which is why captions are trimmed below.
            var re = Regex.Matches(line, @"(([\S]+\.\s)(?![\W]))|(([\S]+\s)*([\S])+)");

            // Hmm Tabellenkopf muesste stimmen, da mehrere WÖrter vorhanden sind
            if (re.Count <= 2)
            {
                return null;
            }

            // Ende gefunden, muss schon ein beschreibendes Textende sein
            if (line.EndsWith("."))
            {
                // A line ending in a period is dropped only when no part starts with an upper-case
                // letter, as in a plain sentence.
                if (re.All(m => !Char.IsUpper(m.Value[0])))
                {
                    return null;
                }

            }

            for (int counter = 0; counter < re.Count; counter++)
            {
                // Example: "Pos  Bezeichnung  Menge  Preis" gives ranges 0-5, 6-18, 19-25 and
                // 26-1000000. Every start except the first is one past the match index, and the
                // last column runs to the sentinel end.
                result.Columns.Add(
                    // Tabellenspaltenkopf hinzufügen
                    new TableHeaderColumn()
                    {
                        Caption = re[counter].Value.Trim(),
                        ColumnType = GetColumnValueType(re[counter].Value.Trim()),
                        StartPosition = re[counter].Index > 0 ? (re[counter].Index + 1) : re[counter].Index,
                        EndPosition = re.Count > counter + 1 ? re[counter + 1].Groups[0].Index : 1000000,
                        ColumnIndex = counter
                    }
                    );
            }

            result.IsInvoicePositonTable = result.Columns.Any(c => c.ColumnType == ColumnValueType.Price);

            if (!IsValidTableHeader(result.Columns))
            {
                return null;
            }

            return result;
        }

        private static ColumnValueType GetColumnValueType(string caption)
        {

            List<string> stringEndings = new List<string>() { "Beschreibung", "Bezeichnung", "Warenbezeichnung", "Dienstzeitraum", "Artikelnummer", "Einheit", "EAN", "Description", "No" };
            List<string> numberEndings = new List<string>() { "Pos", "Tage", "Days", "Consumed", "Included" };
            List<string> priceEndings = new List<string>() { "Preis", "Betrag", "Guthaben", "Gebühren", "Rabatt", "Guthaben", "Summe", "Gesamt", "Brutto", "Discount", "Value" };

            // Keywords match anywhere in the caption, ignoring case. String is checked before
            // Number and Price, so "Preis Einheit" becomes String and "Einzelpreis" becomes Price.
            if (stringEndings.Any(i => Regex.IsMatch(caption /*Not case sensitive to allow this "bezeichnung, einheit", "r"*/, "(?i)" + i + "(?-i)")))
            {
                return ColumnValueType.String;
            }

            if (numberEndings.Any(i => Regex.IsMatch(caption /*Not case sensitive to allow this "bezeichnung, einheit", "r"*/, "(?i)" + i + "(?-i)")))
            {
                return ColumnValueType.Number;
            }

            if (priceEndings.Any(i => Regex.IsMatch(caption /*Not case sensitive to allow this "bezeichnung, einheit", "r"*/, "(?i)" + i + "(?-i)")))
            {
                return ColumnValueType.Price;
            }

            // Per Default Text
            return ColumnValueType.String;


        }

        private static bool IsValidTableHeader(List<TableHeaderColumn> columns)
        {

            bool result = true;

            foreach (TableHeaderColumn col in columns)
            {

                if (col.Caption.Trim().EndsWith(":"))
                {
                    result = false;
                    break;
                }

                if (col.Caption.Trim().StartsWith("*") || col.Caption.Trim().EndsWith("*"))
                {
                    result = false;
                    break;
                }

                // A caption needs at least two characters and a non-digit first character, so "12
                // Stk" and a single letter both fail.
                if (!Regex.IsMatch(col.Caption, @"^[^0-9].+[^0-9]*$"))
                {
                    result = false;
                    break;
                }

            }

            return result;
        }

    }
}
