namespace obletec.DocumentRecognition.Enums.InvoiceRecognition.DynamicsOCR
{
    public enum RequestedFormat
    {
        /// <summary>
        /// The standard format is defined depending on the field class. For an invoice number this will always be text, but also for an invoice total. Invoice Dates and Due Dates will be extracted in formatted date fields.
        /// </summary>
        DefinedByFieldClassType,
        /// <summary>
        /// Text
        /// </summary>
        Text,
        /// <summary>
        /// Date
        /// </summary>
        Date,
        /// <summary>
        /// Currency
        /// </summary>
        Currency
    }
}
