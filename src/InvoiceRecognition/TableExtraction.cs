/*
 * Extracts tables from selected PDF pages on a thread-pool task. The PDF bytes go into a temp
 * file, and Xpdf turns each page into a text file, which is read as Windows-1252 and joined in
 * page order. The joined text is then scanned line by line as a small state machine. A header line
 * opens a table, and later lines are parsed as rows, realigned onto the header's column spans and
 * kept only if their column count matches. At the end, tables that hold rows become DataTables
 * (for invoice position tables) or "Caption: Value" lines (for single-row tables of other kinds).
 * Failures are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using log4net;

using obletec.DocumentRecognition.DataObjects.InvoiceRecognition.TableExtraction;
using obletec.DocumentRecognition.Enums.InvoiceRecognition.TableExtraction;
using obletec.DocumentRecognition.Xpdf;

using PdfiumViewer;


namespace obletec.DocumentRecognition.InvoiceRecognition
{
    public static class TableExtraction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      
        public static async Task<TableExtractionResult> GetInvoicePositionTableAndKeyValuePairsAsync(byte[] fileBytes, List<int> pageNumbersToExtract)
        {
            return await Task.Run(() =>
            {
                // DataTableList starts empty, so callers get a list even when extraction fails.
                // KeyValuePairs is set only at the end of a successful run.
                TableExtractionResult ret = new TableExtractionResult() { DataTableList = new List<InvoicePositionTable>()};
                // Declared outside the try so that the finally block can delete the file. If a
                // failure happens before the path is assigned, it stays null, and
                // File.Exists(null) returns false.
                string tmp = null;

                try
                {
                    StringBuilder sbResults = new StringBuilder();
                    sbResults.AppendLine($"{Environment.NewLine} ***** ***** Get KeyValuePairs Result (GetInvoicePositionTableAndKeyValuePairsAsync) ***** ***** {Environment.NewLine}");

                    log.Debug("Convert PDF to Text to extract Invoice Positions Table and Key Value Pairs (from Tables)");

                    XpdfService xPdf = new XpdfService();

                    // Xpdf works from a file path, so the bytes are written to a uniquely named
                    // temp file. It is deleted on every path.
                    tmp = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.pdf");

                    File.WriteAllBytes(tmp, fileBytes);

                    StringBuilder sbPdfText = new StringBuilder();

                    // On .NET Core, code page 1252 is available only after this provider is
                    // registered. Without it, GetEncoding(1252) throws.
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    Encoding encoding = Encoding.GetEncoding(1252);

                    foreach (int pageNr in pageNumbersToExtract)
                    {
                        // Pages are handled in list order and their text is appended with no
                        // separator. Each generated text file is deleted once it has been read.
                        string txtFile = xPdf.GenerateTableTextFile(tmp, pageNr);
                        string cnt = File.ReadAllText(txtFile, encoding);

                        sbPdfText.Append(cnt);

                        if (File.Exists(txtFile))
                        {
                            File.Delete(txtFile);
                        }
                    }

                    List<TableDefinition> tables = new List<TableDefinition>();

                    // A null curTable means no table is open, and the loop is looking for a header
                    // line.
                    TableDefinition curTable = null;
                    TableRowDefinition curTableRow = null;

                    // if space between rows greater than value, then the table is finished ... this is necessary for scanned documents, where there are blank lines between lines ... finished table lines need to be skipped!
                    int tableLinesSkip = 3;
                    // Counts unparseable lines in a row and is reset by every parsed row. On the
                    // third one (tableLinesSkip), the open table is closed and that line is
                    // dropped.
                    int skippedLines = 0;

                    foreach (string line in sbPdfText.ToString().Split(new string[] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // get table defintion
                        TableDefinition headerDef = TableDefinition.GetTableHeaderDefinition(line);

                        // With no open table, a line either opens a new table or is thrown away.
                        // curTableRow is always null at this point, so the row checks below add
                        // nothing for the header line itself.
                        if (curTable == null)
                        {
                            curTable = headerDef;

                            if (curTable == null)
                            {
                                continue;
                            }

                            tables.Add(curTable);

                            log.Debug("Table Header (with more than 2 columns) detected!");
                        }
                        else if (headerDef != null && curTable.Columns.Count != headerDef.Columns.Count)
                        {
                            // CASE: Test_163: get expexted Tableresult (second run via ascii/whitespace text extract builds new table with next same starting positions)
                            bool wasFound = false;

                            // A second header line that comes before any rows and has no more
                            // columns is merged into the current header. Each of its columns must
                            // start inside an existing column's span, and its caption is appended
                            // there. For example, "No." at position 2 under "Pos" spanning 0–5
                            // gives "Pos No.". If any column falls outside every span, wasFound is
                            // false and the line opens a new table instead.
                            if (curTable.Rows.Count == 0 && headerDef.Columns.Count <= curTable.Columns.Count)
                            {
                                foreach (TableHeaderColumn column in headerDef.Columns)
                                {
                                    TableHeaderColumn firstOrDefaultColumn = curTable.Columns.FirstOrDefault(def => column.StartPosition >= def.StartPosition && column.StartPosition <= def.EndPosition);

                                    if (firstOrDefaultColumn != null)
                                    {
                                        firstOrDefaultColumn.Caption += " " + column.Caption;
                                        wasFound = true;
                                    }
                                    else
                                    {
                                        wasFound = false;
                                        break;
                                    }
                                }
                            }

                            if (wasFound)
                            {
                                continue;
                            }

                            // The earlier table stays in the tables list. A header whose column
                            // count equals the current one never reaches this branch; it is parsed
                            // as a row below.
                            curTable = headerDef;
                            tables.Add(curTable);
                            log.Debug("New Table Header (with more than 2 columns) detected!");
                            // Clearing the row makes the count checks below false, so the header
                            // line is not added as a row.
                            curTableRow = null;
                        }
                        else
                        {
                            // When this returns null, the comparisons below against a null count
                            // are all false, and the line adds nothing.
                            curTableRow = TableRowDefinition.GetTableRowDefinition(line);

                            if (curTableRow == null)
                            {
                                skippedLines++;

                                if (skippedLines == tableLinesSkip)
                                {
                                    skippedLines = 0;
                                    curTable = null;

                                    continue;
                                }
                            }
                            else
                            {
                                skippedLines = 0;
                            }
                        }

                        // CASE: Test_118 / Test_163 (ToList() in z415/416) get expexted Tableresult, if there is property in "TableRowColumn" in table
                        // Sometimes pdfboxUI has header and rows with more columns, than in the Table def and merges columns when whithespace is added the filled into first column when merging with more than one white space
                        if (curTable.Columns.Count < curTableRow?.Columns?.Count)
                        {
                            // The row has more fragments than the header has columns. Each
                            // fragment is folded into the header column whose span contains the
                            // fragment's start position.
                            curTable.ExperimentalResult = true;

                            // Builds one empty slot per header column. Slots are addressed by
                            // ColumnIndex, so that index must lie within the header's column
                            // count.
                            List<TableRowColumn> newColumns = curTable.Columns.Select(c => new TableRowColumn() { Value = string.Empty}).ToList();

                            foreach (TableRowColumn rowDef in curTableRow.Columns)
                            {
                                TableHeaderColumn foundCol = curTable.Columns.FirstOrDefault(col => rowDef.StartPosition >= col.StartPosition && rowDef.StartPosition <= col.EndPosition);

                                // A fragment that starts outside every header span causes the
                                // whole line to be dropped, with no row added.
                                if (foundCol == null)
                                {
                                    newColumns = null;
                                    break;
                                }

                                bool valueTypeFail = false;

                                switch (foundCol.ColumnType)
                                {
                                    case ColumnValueType.Number:
                                        // double.TryParse uses the current culture, so whether
                                        // "1.234,50" parses depends on the culture settings.
                                        if (!double.TryParse(rowDef.Value, out double outNumber))
                                        {
                                            valueTypeFail = true;
                                        }
                                        break;
                                    case ColumnValueType.Price:
                                        // A Price value passes if it parses as a number or
                                        // contains a currency symbol or three uppercase letters.
                                        // For example, "12,50 EUR" passes through the regex.
                                        if (!double.TryParse(rowDef.Value, out double outPrice) && !Regex.IsMatch(rowDef.Value, @"(\p{Sc}|[A-Z]{3})"))
                                        {
                                            valueTypeFail = true;
                                        }
                                        break;
                                    default:
                                        break;
                                }

                                if (valueTypeFail)
                                {
                                    newColumns = null;
                                    break;
                                }

                                // Fragments that land in the same column are joined with a single
                                // space. For example, "Blue" and "Shirt" become "Blue Shirt".
                                newColumns[foundCol.ColumnIndex].Value += string.IsNullOrWhiteSpace(newColumns[foundCol.ColumnIndex].Value) ? rowDef.Value : " " + rowDef.Value;
                            }

                            if (newColumns == null)
                            {
                                continue;
                            }

                            // assign newColumns Values (resizied because of start pos) to ColumnValues with correct ColumnValue Count
                            curTableRow.Columns = newColumns;
                        }

                        // CASE: Test_123 ... get expected Table result from lines with less columns than defined in tableheader => only place them in correct locations/columns => skip result etc.
                        if (curTable.Columns.Count > curTableRow?.Columns?.Count)
                        {
                            // The row has fewer fragments than the header has columns. Each
                            // fragment is placed in the column its start position falls in, and
                            // any unfilled columns stay empty.
                            curTable.ExperimentalResult = true;

                            List<TableRowColumn> newColumns = curTable.Columns.Select(c => new TableRowColumn() { Value = string.Empty }).ToList();

                            foreach (TableRowColumn rowDef in curTableRow.Columns)
                            {
                                TableHeaderColumn tableHeaderColumn = curTable.Columns.FirstOrDefault(col => rowDef.StartPosition >= col.StartPosition && rowDef.StartPosition <= col.EndPosition);

                                if (tableHeaderColumn == null)
                                {
                                    newColumns = null;
                                    break;
                                }

                                // if column has a value, verify it first OR check if there is a next column to add the value
                                if (newColumns.ElementAtOrDefault(tableHeaderColumn.ColumnIndex) == null)
                                {
                                    newColumns = null;
                                    break;
                                }

                                // If the target slot is already filled, the fragment moves to the
                                // column whose ColumnIndex is one higher, if there is one. In the
                                // last column, the later fragment replaces the earlier one at the
                                // assignment below.
                                if (!string.IsNullOrWhiteSpace(newColumns.ElementAtOrDefault(tableHeaderColumn.ColumnIndex)?.Value))
                                {
                                    TableHeaderColumn nextColumn = curTable.Columns.FirstOrDefault(col => col.ColumnIndex == tableHeaderColumn.ColumnIndex + 1);

                                    if (nextColumn != null)
                                    {
                                        tableHeaderColumn = nextColumn;
                                    }
                                }

                                bool valueTypeFail = false;

                                // The type check is made against the column the fragment finally
                                // goes to, which may be the shifted one.
                                switch (tableHeaderColumn.ColumnType)
                                {
                                    case ColumnValueType.Number:
                                        if (!double.TryParse(rowDef.Value, out double outNumber))
                                        {
                                            valueTypeFail = true;
                                        }
                                        break;
                                    case ColumnValueType.Price:
                                        if (!double.TryParse(rowDef.Value, out double outPrice) && !Regex.IsMatch(rowDef.Value, @"(\p{Sc}|[A-Z]{3})"))
                                        {
                                            valueTypeFail = true;
                                        }
                                        break;
                                    default:
                                        break;
                                }

                                if (valueTypeFail)
                                {
                                    newColumns = null;
                                    break;
                                }

                                // Assigns rather than appends, unlike the handling for rows with
                                // too many columns.
                                newColumns[tableHeaderColumn.ColumnIndex].Value = rowDef.Value;
                            }

                            if (newColumns == null)
                            {
                                continue;
                            }

                            // assign newColumns Values (resizied because of start pos) to ColumnValues with correct ColumnValue Count
                            curTableRow.Columns = newColumns;
                        }

                        // CASE: Test_133 ... get expected Table result, when Data fits (count) table headerr
                        // the row NEEDS to have the same column count as the header to be added
                        if (curTable.Columns.Count == curTableRow?.Columns?.Count)
                        {
                            // Only rows whose count matches the header are kept. This is what lets
                            // the output loops below index row columns by header position.
                            curTable.Rows.Add(curTableRow);
                        }
                    }

                    // Tables that never received a row are skipped.
                    foreach (TableDefinition tableDef in tables.Where(t => t.Rows.Count > 0))
                    {
                        // CAST: is no table with one row and invoice position (KeyValuePairs) metadata -> Build KeyValue Pairs Dictionary
                        if (!tableDef.IsInvoicePositonTable)
                        {
                            // A table that is not a position table is written out only when it has
                            // exactly one row. Each header caption is paired with the value at the
                            // same index.
                            if (tableDef.Rows.Count > 1)
                            {
                                log.Warn($"TableExtraction: Found a table with more than Row, expected only one row to build the Key-Value Pairs ... needs to be handled, currently this table is IGNORED!!!!!");
                            }
                            else
                            {
                                for (int j = 0; j < tableDef.Columns.Count; j++)
                                {
                                    sbResults.AppendLine($"{tableDef.Columns[j].Caption}: {tableDef.Rows[0].Columns[j].Value}");
                                }
                            }

                            continue;
                        }

                        // Each invoice position table becomes its own DataTable, with one string
                        // column per header column, in header order.
                        DataTable dt = new DataTable();

                        foreach (TableHeaderColumn coldef in tableDef.Columns)
                        {
                            // idx restarts for each header column. A repeated caption is tried as
                            // columName1, columName2 and so on until it is unused, and the
                            // header's Caption is changed to match. For example, a second "Price"
                            // becomes "columName1".
                            int idx = 1;

                            //set unique column name, if necessary
                            while (dt.Columns.Contains(coldef.Caption))
                            {
                                coldef.Caption = $"columName{idx}";
                                idx++;
                            }

                            dt.Columns.Add(coldef.Caption);
                        }

                        foreach (TableRowDefinition rowdef in tableDef.Rows)
                        {
                            DataRow row = dt.NewRow();

                            for (int j = 0; j < rowdef.Columns.Count; j++)
                            {
                                // Values are assigned by position, which matches the columns
                                // because kept rows have the header's column count.
                                row[j] = rowdef.Columns[j].Value;
                            }

                            dt.Rows.Add(row);
                        }

                        ret.DataTableList.Add(new InvoicePositionTable(tableDef.Identifier, tableDef.ExperimentalResult, dt));
                    }
                    ret.KeyValuePairs = sbResults;
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown. Tables added before the failure stay in the
                    // result, and KeyValuePairs is left unset.
                    log.Error(ex);
                }
                finally
                {
                    // Runs on both success and failure, so the temp PDF written above does not
                    // outlive the call.
                    if (File.Exists(tmp))
                    {
                        File.Delete(tmp);
                    }
                }

                return ret;
            });

        }
    }
}
