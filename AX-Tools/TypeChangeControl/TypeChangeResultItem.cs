/*
 * Holds one row of a type conversion result: parameter number, localized name, the OK, NG or N/A
 * outcome, and whether the parameter is writable.
 */
namespace TypeChangeControl
{
    public class TypeChangeResultItem
    {

        private string _parameterNo = string.Empty;
        public string ParameterNo
        {
            get { return _parameterNo; }
            set { _parameterNo = value; }
        }

        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _changeResult = string.Empty;
        public string ChangeResult
        {
            get { return _changeResult; }
            set { _changeResult = value; }
        }

        /// <summary>
        /// False hides this item's row in the result grid.
        /// </summary>
        private bool _write = false;
        public bool Write
        {
            get { return _write; }
            set { _write = value; }
        }
    }
}
