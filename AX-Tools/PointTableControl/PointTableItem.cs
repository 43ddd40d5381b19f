/*
 * Stores five string values for one point table item as plain read/write properties. Each value
 * starts as an empty string. No setter checks or transforms its input.
 */
using PointTableControl;
using System.Windows.Controls;

namespace PointTableControl
{
    public class PointTableItem
    {
        #region members
        /// <summary>
        /// All five backing fields start as "" rather than null, so reading any property on a newly
        /// created item returns an empty string.
        /// </summary>
        private string _cmbCommandValue = "";
        private string _cmbUnit1Value = "";
        private string _cmbUnit2Value = "";
        private string _cmbValue1Value = "";
        private string _cmbValue2Value = "";
        #endregion members

        #region property

        public string CommandValue
        {
            set
            {
                // Stores the value as given; null or empty input is kept, so a getter can return
                // null after such an assignment.
                _cmbCommandValue = value;
            }
            get
            {
                return _cmbCommandValue;
            }
        }

        public string Unit1Value
        {
            set
            {
                _cmbUnit1Value = value;
            }
            get
            {
                return _cmbUnit1Value;
            }
        }

        public string Unit2Value
        {
            set
            {
                _cmbUnit2Value = value;
            }
            get
            {
                return _cmbUnit2Value;
            }
        }

        public string Value1Value
        {
            set
            {
                _cmbValue1Value = value;
            }
            get
            {
                return _cmbValue1Value;
            }
        }

        public string Value2Value
        {
            set
            {
                // Like the other setters, this does not relate the value to Value1Value or any
                // other property.
                _cmbValue2Value = value;
            }
            get
            {
                return _cmbValue2Value;
            }
        }

        #endregion property
    }
}
