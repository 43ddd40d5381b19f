/*
 * Data classes that XmlSerializer fills from parameter and driver-list XML files. XmlParam stores
 * one parameter's attributes. Its min, max and init numbers are read as text and turned into
 * numbers on demand, with a fallback of zero. Its setters change certain marker values to empty
 * strings. Several XmlIgnore properties on XmlParam hold values that are never read from or
 * written to the file. XmlTypeFile is the root "drivers" element, with one XmlTypeFile_Driver for
 * each "driver" child, and each driver names a parameter file in its param_file attribute.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ResourceManager.XML
{
    /// <summary>
    /// One instance per parameter element; every property marked XmlAttribute maps to the attribute
    /// of that name, while get-only properties and XmlIgnore properties take no part in reading or
    /// writing.
    /// </summary>
    public class XmlParam
    {
        /// <summary>
        /// Most string fields start empty, so an attribute missing from the file reads back as an
        /// empty string rather than null.
        /// </summary>
        private string _parameterNo = string.Empty;
        private string _name = string.Empty;
        private string _remarks = string.Empty;
        private bool _typeChange = false;
        private int _minValueInt = 0;
        private int _maxValueInt = 0;
        private string _minValueDouble = string.Empty;
        private string _maxValueDouble = string.Empty;
        private string _initValueInt = string.Empty;
        private string _initValueDouble = string.Empty;
        private string _valueType = string.Empty;
        private bool _read = false;
        private bool _write = false;
        private bool _show = false;
        private bool _basicGroup = false;
        private bool _motorGroup = false;
        private bool _coordinateGroup = false;
        private bool _ioFunctionGroup = false;
        private bool _ioSignalGroup = false;
        private bool _otherGroup = false;
        private bool _initInput = false;
        private bool _valueEnable = false;
        private bool _chkShow = false;
        private bool _chkEnable = false;
        private string _inputSpecialValue = string.Empty;
        private string _cmbSelectLabelId = string.Empty;
        /// <summary>
        /// Has no initializer, so CmbSelectLabel is null until something assigns it; the file never
        /// fills it.
        /// </summary>
        private string _cmbSelectLabel;
        private string _cmbSelectValue = string.Empty;
        private string _unit = string.Empty;
        private string _description = string.Empty;

        /// <summary>
        /// Null until assigned, so readers of CmbDictionary must handle null.
        /// </summary>
        private Dictionary<int, string> _cmbDictionary;
        private string _tempValue = string.Empty;
        private bool _tempIsCheck = false;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances while
        /// reading.
        /// </summary>
        public XmlParam()
        {
        }

        [XmlAttribute("parameter_no")]
        public string ParameterNo
        {
            get { return _parameterNo; }
            set { _parameterNo = value; }
        }

        [XmlAttribute("name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [XmlAttribute("remarks")]
        public string Remarks
        {
            get { return _remarks; }
            set { _remarks = value; }
        }

        /// <summary>
        /// Bool attributes must hold xsd:boolean text ("true", "false", "1", "0"), otherwise
        /// XmlSerializer throws while reading the file.
        /// </summary>
        [XmlAttribute("type_change")]
        public bool TypeChange
        {
            get { return _typeChange; }
            set { _typeChange = value; }
        }

        /// <summary>
        /// Unlike the double bounds, this is typed int, so a blank or non-integer attribute value
        /// makes deserialization fail instead of falling back to zero.
        /// </summary>
        [XmlAttribute("min_value_int")]
        public int MinValueInt
        {
            get { return _minValueInt; }
            set { _minValueInt = value; }
        }

        [XmlAttribute("max_value_int")]
        public int MaxValueInt
        {
            get { return _maxValueInt; }
            set { _maxValueInt = value; }
        }

        /// <summary>
        /// Kept as a string so a blank or malformed value still loads; MinValueDouble does the
        /// parsing.
        /// </summary>
        [XmlAttribute("min_value_double")]
        public string MinValueDoubleStr
        {
            get { return _minValueDouble; }
            set { _minValueDouble = value; }
        }

        /// <summary>
        /// Parses with double.TryParse under the current culture: "2.5" gives 2.5, while "" or
        /// "abc" give 0.0, so a real zero can't be told apart from a missing value.
        /// </summary>
        public double MinValueDouble
        {
            get
            {
                double result;
                if (double.TryParse(_minValueDouble, out result)) return result;
                return 0.0d;
            }
        }

        [XmlAttribute("max_value_double")]
        public string MaxValueDoubleStr
        {
            get { return _maxValueDouble; }
            set { _maxValueDouble = value; }
        }

        /// <summary>
        /// Same parse-or-zero rule as MinValueDouble, applied to the max_value_double text.
        /// </summary>
        public double MaxValueDouble
        {
            get
            {
                double result;
                if (double.TryParse(_maxValueDouble, out result)) return result;
                return 0.0d;
            }
        }

        /// <summary>
        /// Stored as text, unlike min_value_int and max_value_int, so any attribute content loads
        /// without error.
        /// </summary>
        [XmlAttribute("init_value_int")]
        public string InitValueIntStr
        {
            get { return _initValueInt; }
            set { _initValueInt = value; }
        }

        /// <summary>
        /// int.TryParse accepts whole numbers only: "12" gives 12, but "1.5", "" or "abc" give 0.
        /// </summary>
        public int InitValueInt
        {
            get
            {
                int result;
                if (int.TryParse(_initValueInt, out result)) return result;
                return 0;
            }
        }

        [XmlAttribute("init_value_double")]
        public string InitValueDoubleStr
        {
            get { return _initValueDouble; }
            set { _initValueDouble = value; }
        }

        /// <summary>
        /// Same parse-or-zero rule as the other double getters; "0.25" gives 0.25 and "" gives 0.0.
        /// </summary>
        public double InitValueDouble
        {
            get
            {
                double result;
                if (double.TryParse(_initValueDouble, out result)) return result;
                return 0.0d;
            }
        }

        [XmlAttribute("value_type")]
        public string ValueType
        {
            get { return _valueType; }
            set { _valueType = value; }
        }

        [XmlAttribute("read")]
        public bool Read
        {
            get { return _read; }
            set { _read = value; }
        }

        [XmlAttribute("write")]
        public bool Write
        {
            get { return _write; }
            set { _write = value; }
        }

        [XmlAttribute("show")]
        public bool Show
        {
            get { return _show; }
            set { _show = value; }
        }

        [XmlAttribute("basic_group")]
        public bool BasicGroup
        {
            get { return _basicGroup; }
            set { _basicGroup = value; }
        }

        [XmlAttribute("motor_group")]
        public bool MotorGroup
        {
            get { return _motorGroup; }
            set { _motorGroup = value; }
        }

        [XmlAttribute("coordinate_group")]
        public bool CoordinateGroup
        {
            get { return _coordinateGroup; }
            set { _coordinateGroup = value; }
        }

        [XmlAttribute("io_function_group")]
        public bool IoFunctionGroup
        {
            get { return _ioFunctionGroup; }
            set { _ioFunctionGroup = value; }
        }

        [XmlAttribute("io_signal_group")]
        public bool IoSignalGroup
        {
            get { return _ioSignalGroup; }
            set { _ioSignalGroup = value; }
        }

        [XmlAttribute("other_group")]
        public bool OtherGroup
        {
            get { return _otherGroup; }
            set { _otherGroup = value; }
        }

        [XmlAttribute("init_input")]
        public bool InitInput
        {
            get { return _initInput; }
            set { _initInput = value; }
        }

        [XmlAttribute("value_enable")]
        public bool ValueEnable
        {
            get { return _valueEnable; }
            set { _valueEnable = value; }
        }

        [XmlAttribute("chk_show")]
        public bool ChkShow
        {
            get { return _chkShow; }
            set { _chkShow = value; }
        }

        [XmlAttribute("chk_enable")]
        public bool ChkEnable
        {
            get { return _chkEnable; }
            set { _chkEnable = value; }
        }

        [XmlAttribute("input_special_value")]
        public string InputSpecialValue
        {
            get { return _inputSpecialValue; }
            set
            {
                // A value of "0" is stored as an empty string, so reading "0" and saving again
                // writes an empty attribute instead of "0".
                if (value == "0") value = string.Empty;
                _inputSpecialValue = value;
            }
        }

        /// <summary>
        /// The attribute is named cmb_select_label but is held in CmbSelectLabelId; the similarly
        /// named CmbSelectLabel below is ignored by the serializer.
        /// </summary>
        [XmlAttribute("cmb_select_label")]
        public string CmbSelectLabelId
        {
            get { return _cmbSelectLabelId; }
            set { _cmbSelectLabelId = value; }
        }

        [XmlIgnore]
        public string CmbSelectLabel
        {
            get { return _cmbSelectLabel; }
            set { _cmbSelectLabel = value; }
        }

        [XmlAttribute("cmb_select_value")]
        public string CmbSelectValue
        {
            get { return _cmbSelectValue; }
            set { _cmbSelectValue = value; }
        }

        [XmlAttribute("unit")]
        public string Unit
        {
            get { return _unit; }
            set
            {
                // "-1" is stored as empty, so Unit never returns "-1"; every other value is kept
                // as given.
                if (value == "-1") value = string.Empty;
                _unit = value;
            }
        }

        [XmlAttribute("description")]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// Not part of the XML; XmlSerializer can't handle Dictionary types, so this property must
        /// stay XmlIgnore.
        /// </summary>
        [XmlIgnore]
        public Dictionary<int, string> CmbDictionary
        {
            get { return _cmbDictionary; }
            set { _cmbDictionary = value; }
        }

        /// <summary>
        /// TempValue and TempIsCheck are per-instance values outside the XML, so saving the object
        /// drops them.
        /// </summary>
        [XmlIgnore]
        public string TempValue
        {
            get { return _tempValue; }
            set { _tempValue = value; }
        }

        [XmlIgnore]
        public bool TempIsCheck
        {
            get { return _tempIsCheck; }
            set { _tempIsCheck = value; }
        }
    }

    /// <summary>
    /// Root element name is "drivers"; XmlElement on Drivers puts each "driver" element straight
    /// under the root with no wrapper element for the list.
    /// </summary>
    [XmlRoot("drivers")]
    public class XmlTypeFile
    {
        [XmlElement("driver")]
        public List<XmlTypeFile_Driver> Drivers { get; set; }

        public XmlTypeFile()
        {
        }
    }

    /// <summary>
    /// One "driver" element, with every field defaulting to empty or false when its attribute is
    /// missing.
    /// </summary>
    public class XmlTypeFile_Driver
    {
        private string _type = string.Empty;
        private string _actuatorID = string.Empty;
        private string _actuator = string.Empty;
        private bool _offline_select = false;
        private bool _type_change_select = false;
        private string _paramFile = string.Empty;

        public XmlTypeFile_Driver()
        {
        }

        [XmlAttribute("type")]
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        [XmlAttribute("actuatorID")]
        public string ActuatorID
        {
            get { return _actuatorID; }
            set { _actuatorID = value; }
        }

        /// <summary>
        /// Only ActuatorID is read from the file; Actuator stays empty unless assigned in code.
        /// </summary>
        [XmlIgnore]
        public string Actuator
        {
            get { return _actuator; }
            set { _actuator = value; }
        }

        /// <summary>
        /// Bool attributes here follow the same xsd:boolean rule, so other text fails
        /// deserialization.
        /// </summary>
        [XmlAttribute("offline_select")]
        public bool OfflineSelect
        {
            get { return _offline_select; }
            set { _offline_select = value; }
        }

        [XmlAttribute("type_change_select")]
        public bool TypeChangeSelect
        {
            get { return _type_change_select; }
            set { _type_change_select = value; }
        }

        /// <summary>
        /// Holds the param_file text exactly as written; this class does no path resolution or
        /// existence check.
        /// </summary>
        [XmlAttribute("param_file")]
        public string ParamFile
        {
            get { return _paramFile; }
            set { _paramFile = value; }
        }
    }
}
