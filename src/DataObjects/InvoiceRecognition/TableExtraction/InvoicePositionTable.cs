/*
 * Wraps an extracted invoice position table (a DataTable) with a Guid identifier and an
 * experimental-result flag; private setters fix all three at construction.
 */
using System;
using System.Data;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition.TableExtraction
{
    public class InvoicePositionTable
    {
        public bool ExperimentalResult { get; private set; }
        public Guid Identifier { get; private set; }
        public DataTable DataTable { get; private set; }

        /// <summary>
        /// Stores the DataTable reference as given, so later changes made through that same table
        /// show up here.
        /// </summary>
        public InvoicePositionTable(Guid identifier, bool experimentalResult, DataTable dataTable)
        {
            this.Identifier = identifier;
            this.ExperimentalResult = experimentalResult;
            this.DataTable = dataTable;           
        }
    }
}
