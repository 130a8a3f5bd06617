/*
 * Turns a recognized amount string into a decimal and marks it doubtful when it does not look like
 * a money amount with two decimals. The constructor chooses German or English parsing by whichever
 * separator comes last, then applies further checks. Any exception along the way is logged and
 * only sets the flag. Equality and hashing use the parsed amount and symbol, not the text.
 */
using obletec.DocumentRecognition.InvoiceRecognition;
using System;
using System.Globalization;
using System.Reflection;
using log4net;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition
{
    public class CurrencyRecognitionResult : BaseRecognitionResult
    {
        #region Private Member

        private decimal _Currency;
        private string _CurrencySymbol;
        private int _Severity;

        #endregion

        #region Properties

        public decimal Currency { get { return _Currency; } }

        public string CurrencySymbol { get { return _CurrencySymbol; } set { _CurrencySymbol = value; } }

        public int Severity { get { return _Severity; } }

        /// <summary>
        /// The getter returns a fixed hint text, so callers must read Currency for the amount.
        /// </summary>
        public override string Value
        {
            get
            {
                return "Use Currency Property";
            }
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">The recognized value</param>
        /// <param name="pattern">The pattern which we used for matching</param>
        /// <param name="currencySymbol">EUR or UD Dollar or ...</param>
        /// <param name="severity">The severity if return more then one result if we set the parameter returnFirstMatchingPatternOnly = false</param>
        public CurrencyRecognitionResult(string value, string pattern, string currencySymbol, int severity) : base(value, pattern)
        {
            try
            {
                _Currency = 0M;
                _Severity = severity;
                _CurrencySymbol = currencySymbol;
                // A separator counts as decimal only when it is the last separator and exactly two
                // characters follow it. In "1.234,56" the last comma is at index 5 and the length
                // is 8, so 5 + 2 == 7 and German parsing gives 1234.56. "1,234.56" takes the
                // English branch, while "12,5" matches neither branch, stays 0 and is flagged.
                if (value.LastIndexOf(",") > value.LastIndexOf(".") && (value.LastIndexOf(",") + 2) == value.Length - 1)
                    _Currency = Convert.ToDecimal(value, new CultureInfo("de") { NumberFormat = { NumberDecimalSeparator = "," } });
                else if (value.LastIndexOf(".") > value.LastIndexOf(",") && (value.LastIndexOf(".") + 2) == value.Length - 1)
                    _Currency = Convert.ToDecimal(value, new CultureInfo("en") { NumberFormat = { NumberDecimalSeparator = "." } });
                else
                    IsCrappy = true;

                // Catches superfluous leading zeros: "01,50" parses to 1.50, whose text does not
                // start with "0", so it is flagged, while "0,50" is not.
                if (value.StartsWith("0") && !_Currency.ToString().StartsWith("0"))
                    IsCrappy = true;

                // Flags any amount whose decimal places, as counted by InvoiceTotalHelper, are not
                // two.
                if (InvoiceTotalHelper.GetDecimalPlaces(_Currency) != 2)
                    IsCrappy = true;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                IsCrappy = true;
            }
        }

        public override string ToString()
        {
            return $"\t{Currency}\t\t[IsCrappy: {IsCrappy}]\t[Symbol: >{CurrencySymbol}<]\t[Severity: >{Severity}<]\t[Pattern: >{Pattern}<]";
        }

        public override int GetHashCode()
        {
            return Currency.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var objAsCur = obj as CurrencyRecognitionResult;
            if (objAsCur == null)
            {
                return false;
            }
            else
            {
                return this.Currency == objAsCur.Currency && this.IsCrappy == objAsCur.IsCrappy && this.CurrencySymbol == objAsCur.CurrencySymbol;
            }
        }

        #endregion
    }
}
