/*
 * Wraps a recognized date string with the exact format and culture it was matched with, and
 * normalizes it to the shared target format for display and comparison. The pattern info must be
 * set before ValidateResult runs, which is why the constructor assigns it first. Equality and
 * hashing use the normalized text, so differently written forms of the same day compare equal.
 */
using obletec.DocumentRecognition.Consts.InvoiceRecognition;
using System;
using System.Globalization;

namespace obletec.DocumentRecognition.DataObjects.InvoiceRecognition
{
    public class DateRecognitionResult : BaseRecognitionResult
    {
        #region Private Member

        private DatePatternInfo _DatePatternInfo;

        #endregion

        #region Properties

        /// <summary>
        /// Parses Value again on every call and returns "N/A" when it does not fit the format
        /// exactly, so extra whitespace or another separator gives "N/A".
        /// </summary>
        public string FormatedDate
        {
            get
            {
                // ReSharper disable once UnusedVariable
                if (DateTime.TryParseExact(Value, _DatePatternInfo.DateFormat, _DatePatternInfo.CultureInfo, DateTimeStyles.None, out DateTime tempDate))
                    return tempDate.ToString(Settings.DateTimeTargetFormat);
                else
                    return "N/A";
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">The recognized value</param>
        /// <param name="datePatternInfo">Contain the culture info and the used dateformat</param>
        /// <param name="pattern">The pattern which we used for matching</param>
        public DateRecognitionResult(string value, DatePatternInfo datePatternInfo, string pattern) : base(value, pattern)
        {
            _DatePatternInfo = datePatternInfo;
            ValidateResult();
        }
        private void ValidateResult()
        {
            // ReSharper disable once UnusedVariable
            if (!DateTime.TryParseExact(Value, _DatePatternInfo.DateFormat, _DatePatternInfo.CultureInfo, DateTimeStyles.None, out DateTime resultDate))
                IsCrappy = true;

            // When parsing failed, resultDate holds DateTime.MinValue, year 1, so this check flags
            // only a parsed date later than the current year.
            if (resultDate.Date.Year > DateTime.Now.Year)
                IsCrappy = true;
        }

        public override string ToString()
        {
            return $"\t{Value}\t\t[IsCrappy: {IsCrappy}]\t[Formated: >{FormatedDate}<]\t[Pattern: >{Pattern}<]";
        }

        public override int GetHashCode()
        {
            return FormatedDate.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var objAsDate = obj as DateRecognitionResult;
            if (objAsDate == null)
            {
                return false;
            }
            else
            {
                return this.FormatedDate == objAsDate.FormatedDate && this.IsCrappy == objAsDate.IsCrappy;
            }
        }

        #endregion
    }
}
