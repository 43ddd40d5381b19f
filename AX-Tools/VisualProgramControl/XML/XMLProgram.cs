/*
 * Defines the classes that XmlSerializer maps several settings-style XML documents onto. These
 * cover plain settings, table program codes and values, table programs, visual program blocks,
 * combination blocks, block value limits and sample block groupings. Each root class only holds a
 * list of element objects. Each element object stores its XML attributes in private fields that
 * start as empty strings, zero or -1, so an attribute absent from the file keeps that default.
 * Several classes add read-only helpers that interpret the raw strings: '|' separates
 * alternatives, ':' pairs a key with a value, and booleans and integers are parsed with fallback
 * values instead of exceptions. Nothing here reads or writes files; a caller runs XmlSerializer
 * over these types and then uses the helpers on the resulting objects.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace VisualProgramControl.XML
{
#pragma warning disable CS1591
    /// <summary>
    /// Root of a settings document whose setting children each become one Program_Setting in
    /// Values.
    /// </summary>
    [XmlRoot("settings")]
    public class XmlProgram
    {
        /// <summary>
        /// XmlElement on a list, with no wrapper element, means the setting elements sit directly
        /// under settings rather than inside a container element.
        /// </summary>
        [XmlElement("setting")]
        public List<Program_Setting> Values { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the root object before
        /// it fills in Values.
        /// </summary>
        public XmlProgram()
        {
        }
    }

    /// <summary>
    /// One numeric setting read from a setting element. It carries both int and double forms of its
    /// minimum, maximum and initial values, and the ValueType text is stored but never inspected by
    /// this class.
    /// </summary>
    public class Program_Setting
    {
        /// <summary>
        /// Backing fields start at empty strings and zeros, so a setting element that omits an
        /// attribute reports that default rather than null.
        /// </summary>
        private string _no = string.Empty;
        private string _remarks = string.Empty;
        private int _minValueInt = 0;
        private int _maxValueInt = 0;
        private double _minValueDouble = 0;
        private double _maxValueDouble = 0;
        private int _initValueInt = 0;
        private double _initValueDouble = 0;
        private string _valueType = string.Empty;
        private string _inputSpecialValue = string.Empty;

        /// <summary>
        /// The XML attribute is name but the property is No; the mapping comes from XmlAttribute,
        /// so renaming the property does not change the file format.
        /// </summary>
        [XmlAttribute("name")]
        public string No
        {
            get
            {
                return _no;
            }

            set
            {
                _no = value;
            }
        }

        [XmlAttribute("remarks")]
        public string Remarks
        {
            get
            {
                return _remarks;
            }

            set
            {
                _remarks = value;
            }
        }

        /// <summary>
        /// An int attribute must hold text XmlSerializer can read as an integer; otherwise
        /// deserializing the whole document fails rather than leaving zero here.
        /// </summary>
        [XmlAttribute("min_value_int")]
        public int MinValueInt
        {
            get
            {
                return _minValueInt;
            }

            set
            {
                _minValueInt = value;
            }
        }

        [XmlAttribute("max_value_int")]
        public int MaxValueInt
        {
            get
            {
                return _maxValueInt;
            }

            set
            {
                _maxValueInt = value;
            }
        }

        /// <summary>
        /// Double attributes are read in XML's culture-independent number format, so the decimal
        /// separator in the file is a dot regardless of the machine's locale.
        /// </summary>
        [XmlAttribute("min_value_double")]
        public double MinValueDouble
        {
            get
            {
                return _minValueDouble;
            }

            set
            {
                _minValueDouble = value;
            }
        }

        [XmlAttribute("max_value_double")]
        public double MaxValueDouble
        {
            get
            {
                return _maxValueDouble;
            }

            set
            {
                _maxValueDouble = value;
            }
        }

        [XmlAttribute("init_value_int")]
        public int InitValueInt
        {
            get
            {
                return _initValueInt;
            }

            set
            {
                _initValueInt = value;
            }
        }

        [XmlAttribute("init_value_double")]
        public double InitValueDouble
        {
            get
            {
                return _initValueDouble;
            }

            set
            {
                _initValueDouble = value;
            }
        }

        /// <summary>
        /// Stored as free text; nothing in this class checks it against the int or double fields.
        /// </summary>
        [XmlAttribute("value_type")]
        public string ValueType
        {
            get
            {
                return _valueType;
            }

            set
            {
                _valueType = value;
            }
        }

        [XmlAttribute("input_special_value")]
        public string InputSpecialValue
        {
            get
            {
                return _inputSpecialValue;
            }
            set
            {
                // A value of exactly "0" is stored as an empty string, so an attribute of 0 reads
                // back as "" rather than "0". Any other text, including " 0" or "00", is kept
                // unchanged. Both deserialization and direct assignment go through this setter.
                if (value == "0")
                {
                    value = string.Empty;
                }
                _inputSpecialValue = value;
            }
        }

        /// <summary>
        /// The Str properties have only getters, so XmlSerializer skips them. They call ToString()
        /// with no format, which uses the current culture, so MinValueDoubleStr for 1.5 can read
        /// "1,5" on a machine whose locale uses a comma.
        /// </summary>
        public string MinValueIntStr
        {
            get
            {
                return _minValueInt.ToString();
            }
        }

        public string MaxValueIntStr
        {
            get
            {
                return _maxValueInt.ToString();
            }
        }

        public string MinValueDoubleStr
        {
            get
            {
                return _minValueDouble.ToString();
            }
        }

        public string MaxValueDoubleStr
        {
            get
            {
                return _maxValueDouble.ToString();
            }
        }

        public string InitValueIntStr
        {
            get
            {
                return _initValueInt.ToString();
            }
        }

        public string InitValueDoubleStr
        {
            get
            {
                return _initValueDouble.ToString();
            }
        }
    }

    /// <summary>
    /// Root of a settings document whose setting children are table program codes. It uses the same
    /// element names as XmlProgram, so the caller, not the XML, decides which class a document is
    /// read into.
    /// </summary>
    [XmlRoot("settings")]
    public class XmlTableProgramCodeInfo
    {
        [XmlElement("setting")]
        public List<XmlTableProgramCode> TableCodes { get; set; }
    }

    /// <summary>
    /// One table program code row. Most attributes are kept as raw strings, and the plural getters
    /// below split several of them on '|' into option lists, so an attribute such as
    /// operation_select can hold alternatives like "A|B|C".
    /// </summary>
    public class XmlTableProgramCode
    {
        /// <summary>
        /// Separator for every plural getter in this class; changing it changes how existing files
        /// are read.
        /// </summary>
        private readonly char cmbSplit = '|';
        private string _label = string.Empty;
        private string _remarks = string.Empty;
        private string _commandSelect = string.Empty;
        private string _isLastCode = string.Empty;
        private string _fixedCode = string.Empty;
        private string _operationSelect = string.Empty;
        private string _settingValue = string.Empty;
        private string _value1Unit = string.Empty;
        private string _value2Unit = string.Empty;
        private string _brake = string.Empty;
        private string _timer = string.Empty;
        private string _mcode = string.Empty;
        private string _mCodeBit = string.Empty;
        private string _waitInput = string.Empty;
        private string _next = string.Empty;
        private string _n0 = string.Empty;
        private string _n1 = string.Empty;
        private string _n2 = string.Empty;
        private string _n3 = string.Empty;
        private string _n4 = string.Empty;
        private string _n5 = string.Empty;
        private string _n6 = string.Empty;
        private string _n7 = string.Empty;
        private string _n8 = string.Empty;
        private string _n9 = string.Empty;

        [XmlAttribute("label")]
        public string Label
        {
            get
            {
                return _label;
            }

            set
            {
                _label = value;
            }
        }

        [XmlAttribute("remarks")]
        public string Remarks
        {
            get
            {
                return _remarks;
            }

            set
            {
                _remarks = value;
            }
        }

        [XmlAttribute("command_select")]
        public string CommandSelect
        {
            get
            {
                return _commandSelect;
            }

            set
            {
                _commandSelect = value;
            }
        }

        /// <summary>
        /// The attribute is is_last_code but the string property is LastCode; the parsed boolean
        /// form is IsLastCode further down.
        /// </summary>
        [XmlAttribute("is_last_code")]
        public string LastCode
        {
            get
            {
                return _isLastCode;
            }

            set
            {
                _isLastCode = value;
            }
        }

        [XmlAttribute("fixed_code")]
        public string FixedCode
        {
            get
            {
                return _fixedCode;
            }

            set
            {
                _fixedCode = value;
            }
        }

        [XmlAttribute("operation_select")]
        public string OperationSelect
        {
            get
            {
                return _operationSelect;
            }

            set
            {
                _operationSelect = value;
            }
        }

        [XmlAttribute("setting_value")]
        public string SettingValue
        {
            get
            {
                return _settingValue;
            }

            set
            {
                _settingValue = value;
            }
        }

        [XmlAttribute("value1_unit")]
        public string Value1Unit
        {
            get
            {
                return _value1Unit;
            }

            set
            {
                _value1Unit = value;
            }
        }

        [XmlAttribute("value2_unit")]
        public string Value2Unit
        {
            get
            {
                return _value2Unit;
            }

            set
            {
                _value2Unit = value;
            }
        }

        [XmlAttribute("brake")]
        public string Brake
        {
            get
            {
                return _brake;
            }

            set
            {
                _brake = value;
            }
        }

        [XmlAttribute("timer")]
        public string Timer
        {
            get
            {
                return _timer;
            }

            set
            {
                _timer = value;
            }
        }

        [XmlAttribute("mcode")]
        public string MCode
        {
            get
            {
                return _mcode;
            }

            set
            {
                _mcode = value;
            }
        }

        [XmlAttribute("mcode_bit")]
        public string MCodeBit
        {
            get
            {
                return _mCodeBit;
            }
            set
            {
                _mCodeBit = value;
            }
        }

        [XmlAttribute("wait_input")]
        public string WaitInput
        {
            get
            {
                return _waitInput;
            }

            set
            {
                _waitInput = value;
            }
        }

        [XmlAttribute("next")]
        public string Next
        {
            get
            {
                return _next;
            }
            set
            {
                _next = value;
            }
        }

        /// <summary>
        /// The n_0 to n_9 attributes are kept verbatim. N3, N5 and N9 have no split getter below,
        /// so callers read those as single strings.
        /// </summary>
        [XmlAttribute("n_0")]
        public string N0
        {
            get
            {
                return _n0;
            }

            set
            {
                _n0 = value;
            }
        }

        [XmlAttribute("n_1")]
        public string N1
        {
            get
            {
                return _n1;
            }

            set
            {
                _n1 = value;
            }
        }

        [XmlAttribute("n_2")]
        public string N2
        {
            get
            {
                return _n2;
            }

            set
            {
                _n2 = value;
            }
        }

        [XmlAttribute("n_3")]
        public string N3
        {
            get
            {
                return _n3;
            }

            set
            {
                _n3 = value;
            }
        }

        [XmlAttribute("n_4")]
        public string N4
        {
            get
            {
                return _n4;
            }

            set
            {
                _n4 = value;
            }
        }

        [XmlAttribute("n_5")]
        public string N5
        {
            get
            {
                return _n5;
            }

            set
            {
                _n5 = value;
            }
        }

        [XmlAttribute("n_6")]
        public string N6
        {
            get
            {
                return _n6;
            }

            set
            {
                _n6 = value;
            }
        }

        [XmlAttribute("n_7")]
        public string N7
        {
            get
            {
                return _n7;
            }

            set
            {
                _n7 = value;
            }
        }

        [XmlAttribute("n_8")]
        public string N8
        {
            get
            {
                return _n8;
            }

            set
            {
                _n8 = value;
            }
        }

        [XmlAttribute("n_9")]
        public string N9
        {
            get
            {
                return _n9;
            }

            set
            {
                _n9 = value;
            }
        }

        /// <summary>
        /// Parses is_last_code with bool.TryParse, which accepts "true" or "false" in any letter
        /// case with surrounding whitespace. Anything else, including "1" or an empty attribute,
        /// yields false, because TryParse leaves result false on failure.
        /// </summary>
        public bool IsLastCode
        {
            get
            {
                _ = bool.TryParse(_isLastCode, out var result);

                return result;
            }
        }

        /// <summary>
        /// Each call splits again and returns a new array, so changing the array does not touch the
        /// stored string. An empty attribute gives a one-element array holding "", not an empty
        /// array, and "A||B" gives three entries with an empty middle one.
        /// </summary>
        public string[] OperationSelects
        {
            get
            {
                return _operationSelect.Split(cmbSplit);
            }
        }

        /// <summary>
        /// Like every split getter here, the array length is always the number of '|' characters in
        /// the attribute plus one.
        /// </summary>
        public string[] SettingValues
        {
            get
            {
                return _settingValue.Split(cmbSplit);
            }
        }

        public string[] Value1Units
        {
            get
            {
                return _value1Unit.Split(cmbSplit);
            }
        }

        public string[] Value2Units
        {
            get
            {
                return _value2Unit.Split(cmbSplit);
            }
        }

        public string[] Brakes
        {
            get
            {
                return _brake.Split(cmbSplit);
            }
        }

        public string[] MCodes
        {
            get
            {
                return _mcode.Split(cmbSplit);
            }
        }

        public string[] WaitInputs
        {
            get
            {
                return _waitInput.Split(cmbSplit);
            }
        }

        public string[] N0s
        {
            get
            {
                return _n0.Split(cmbSplit);
            }
        }

        public string[] N1s
        {
            get
            {
                return _n1.Split(cmbSplit);
            }
        }

        public string[] N2s
        {
            get
            {
                return _n2.Split(cmbSplit);
            }
        }

        public string[] N4s
        {
            get
            {
                return _n4.Split(cmbSplit);
            }
        }

        public string[] N6s
        {
            get
            {
                return _n6.Split(cmbSplit);
            }
        }

        public string[] N7s
        {
            get
            {
                return _n7.Split(cmbSplit);
            }
        }

        public string[] N8s
        {
            get
            {
                return _n8.Split(cmbSplit);
            }
        }
    }

    [XmlRoot("tables")]
    public class XMLTableProgramInfo
    {
        /// <summary>
        /// Root of a tables document; each table child becomes one XMLTableProgram.
        /// </summary>
        [XmlElement("table")]
        public List<XMLTableProgram> TablePrograms { get; set; }
    }

    /// <summary>
    /// One table program entry. It keeps attributes as strings and offers parsers for three
    /// encodings: '|'-separated integer lists, '|'-separated key:value pairs, and either a
    /// digit-led ':' form or a plain boolean for per-slot flags.
    /// </summary>
    public class XMLTableProgram
    {
        private readonly char cmbSplit = '|';
        /// <summary>
        /// ':' splits one item into key and value in GetChangeValue and ends the leading index in
        /// ConvertToBool.
        /// </summary>
        private readonly char Split = ':';
        private string _label = string.Empty;
        private string _remarks = string.Empty;
        private string _commandSelect = string.Empty;
        private string _operationSelect = string.Empty;
        private string _setting1Unit1 = string.Empty;
        private string _setting1Unit2 = string.Empty;
        private string _setting2Unit1 = string.Empty;
        private string _setting2Unit2 = string.Empty;
        private string _enabledBrake = string.Empty;
        private string _mCode = string.Empty;
        private string _mCode2 = string.Empty;
        private string _initWaitInputIndex = string.Empty;

        [XmlAttribute("label")]
        public string Label
        {
            get
            {
                return _label;
            }

            set
            {
                _label = value;
            }
        }

        [XmlAttribute("remarks")]
        public string Remarks
        {
            get
            {
                return _remarks;
            }

            set
            {
                _remarks = value;
            }
        }

        [XmlAttribute("command_select")]
        public string CommandSelect
        {
            get
            {
                return _commandSelect;
            }

            set
            {
                _commandSelect = value;
            }
        }

        [XmlAttribute("operation_select")]
        public string OperationSelect
        {
            get
            {
                return _operationSelect;
            }

            set
            {
                _operationSelect = value;
            }
        }

        [XmlAttribute("setting1_unit1")]
        public string Setting1Unit1
        {
            get
            {
                return _setting1Unit1;
            }

            set
            {
                _setting1Unit1 = value;
            }
        }

        [XmlAttribute("setting1_unit2")]
        public string Setting1Unit2
        {
            get
            {
                return _setting1Unit2;
            }

            set
            {
                _setting1Unit2 = value;
            }
        }

        [XmlAttribute("setting2_unit1")]
        public string Setting2Unit1
        {
            get
            {
                return _setting2Unit1;
            }

            set
            {
                _setting2Unit1 = value;
            }
        }

        [XmlAttribute("setting2_unit2")]
        public string Setting2Unit2
        {
            get
            {
                return _setting2Unit2;
            }

            set
            {
                _setting2Unit2 = value;
            }
        }

        /// <summary>
        /// Despite the Is prefix this returns the raw enabled_brake text, not a boolean.
        /// </summary>
        [XmlAttribute("enabled_brake")]
        public string IsEnabledBrake
        {
            get
            {
                return _enabledBrake;
            }

            set
            {
                _enabledBrake = value;
            }
        }

        [XmlAttribute("m_code")]
        public string MCode
        {
            get
            {
                return _mCode;
            }

            set
            {
                _mCode = value;
            }
        }

        [XmlAttribute("m_code_2")]
        public string MCode2
        {
            get
            {
                return _mCode2;
            }

            set
            {
                _mCode2 = value;
            }
        }

        [XmlAttribute("init_wait_input_index")]
        public string InitWaitInputIndex
        {
            get
            {
                return _initWaitInputIndex;
            }

            set
            {
                _initWaitInputIndex = value;
            }
        }

        /// <summary>
        /// Returns the label as an integer, or -1 when it is empty or not an integer, so a label of
        /// "-1" cannot be told apart from an unparseable one. Example: "12" gives 12 and "A1" gives
        /// -1.
        /// </summary>
        public int LabelInt
        {
            get
            {
                if (!int.TryParse(_label, out var intNo))
                {
                    return -1;
                }

                return intNo;
            }
        }

        /// <summary>
        /// Only setting1_unit1 is parsed here; setting1_unit2 holds key:value pairs and is read
        /// through GetSetting1Unit2.
        /// </summary>
        public int[] Setting1Units
        {
            get
            {
                return ConvertToInt(_setting1Unit1);
            }
        }

        public int[] Setting2Units
        {
            get
            {
                return ConvertToInt(_setting2Unit1);
            }
        }

        /// <summary>
        /// m_code is read as a '|' integer list, while m_code_2 is read as key:value pairs through
        /// GetMCode2. Swapping the formats turns every m_code item into -1 and makes GetMCode2 skip
        /// every item that lacks ':'.
        /// </summary>
        public int[] MCodes
        {
            get
            {
                return ConvertToInt(_mCode);
            }
        }

        /// <summary>
        /// Splits on '|' and parses each piece on its own, putting -1 wherever a piece is not an
        /// integer, so the result length always equals the piece count. Example: "3|x|7" gives [3,
        /// -1, 7], and an empty string gives [-1].
        /// </summary>
        private int[] ConvertToInt(string value)
        {
            var intaryr = System.Array.ConvertAll(value.Split(cmbSplit), (x) =>
            {
                if (!int.TryParse(x, out var index))
                {
                    return -1;
                }

                return index;
            });

            return intaryr;
        }

        /// <summary>
        /// Each of the three Get methods builds a new dictionary from its attribute on every call,
        /// so callers can change the result without touching the stored text.
        /// </summary>
        public Dictionary<int, int[]> GetSetting1Unit2()
        {
            return GetChangeValue(_setting1Unit2);
        }

        public Dictionary<int, int[]> GetSetting2Unit2()
        {
            return GetChangeValue(_setting2Unit2);
        }

        public Dictionary<int, int[]> GetMCode2()
        {
            return GetChangeValue(_mCode2);
        }

        /// <summary>
        /// Parses items like "0:2|3:5" into {0: [2], 3: [5]}. Items with fewer than two ':' parts,
        /// or whose first two parts are not both integers, are skipped, and parts after the second
        /// are ignored, so "1:4:9" yields key 1 with [4]. Each value array always has exactly one
        /// element.
        /// </summary>
        private Dictionary<int, int[]> GetChangeValue(string value)
        {
            Dictionary<int, int[]> dic = new();
            var setting = value.Split(cmbSplit);

            foreach (var split in setting)
            {
                var splits = split.Split(Split);

                if (splits.Length >= 2)
                {
                    if (int.TryParse(splits[0], out var key) && int.TryParse(splits[1], out var index))
                    {
                        // Dictionary.Add throws ArgumentException on a repeated key, so an
                        // attribute such as "1:2|1:3" makes the whole call throw instead of
                        // keeping either value.
                        dic.Add(key, new int[1] { index });
                    }
                }
            }

            return dic;
        }

        /// <summary>
        /// Builds num flags from value. If value starts with a digit, the text before the first ':'
        /// names the one index set to true and every other slot is false, because bool.TryParse
        /// fails on such text. Otherwise the whole string is parsed as a boolean and copied to
        /// every slot. Example: "2:x" with num 4 gives [false, false, true, false]; "True" with num
        /// 3 gives all true; an empty value gives all false.
        /// </summary>
        public bool[] ConvertToBool(string value, int num)
        {
            string[] splitValue = new string[0];
            // Only digit-led text takes the index path, so "true:1" is treated as a plain boolean;
            // it fails to parse and gives all false.
            if (Regex.IsMatch(value, "^[0-9]"))
            {
                splitValue = value.Split(Split);
            }

            _ = bool.TryParse(value, out var result);

            // A num of zero returns an empty array; a negative num makes the array allocation
            // throw.
            bool[] bVal = new bool[num];

            for (int i = 0; i < bVal.Length; i++)
            {
                if (splitValue.Length != 0)
                {
                    // The match is textual, so a zero-padded index like "02:x" matches no slot and
                    // "5:x" with num 4 is out of range; both leave every slot false.
                    if (splitValue[0] == i.ToString())
                    {
                        bVal[i] = true;
                    }
                    else
                    {
                        bVal[i] = result;
                    }
                }
                else
                {
                    bVal[i] = result;
                }
            }

            return bVal;
        }

        /// <summary>
        /// Parses init_wait_input_index and returns 0 when it is empty or not an integer, unlike
        /// LabelInt, which falls back to -1, so a missing index looks the same as an explicit 0.
        /// </summary>
        public int InitWaitIndex
        {
            get
            {
                _ = int.TryParse(_initWaitInputIndex, out var index);

                return index;
            }
        }

    }


    /// <summary>
    /// Root of a settings document whose setting children are table program values, read into
    /// XmlTableProgramValue.
    /// </summary>
    [XmlRoot("settings")]
    public class XmlTableProgramValueInfo
    {
        [XmlElement("setting")]
        public List<XmlTableProgramValue> Values { get; set; }
    }

    /// <summary>
    /// One table program value row. The is_segment, is_dwell and is_mcode attributes are stored as
    /// text and exposed as booleans through IsSegment, IsDwell and IsMcode.
    /// </summary>
    public class XmlTableProgramValue
    {
        private string _label = string.Empty;
        private string _remarks = string.Empty;
        private string _commandSelect = string.Empty;
        private string _operationSelect = string.Empty;
        private string _segment = string.Empty;
        private string _dwell = string.Empty;
        private string _mcode = string.Empty;
        private string _unit1 = string.Empty;
        private string _unit2 = string.Empty;
        private string _valueLabel = string.Empty;

        [XmlAttribute("label")]
        public string Label
        {
            get
            {
                return _label;
            }

            set
            {
                _label = value;
            }
        }

        [XmlAttribute("remarks")]
        public string Remarks
        {
            get
            {
                return _remarks;
            }

            set
            {
                _remarks = value;
            }
        }

        [XmlAttribute("command_select")]
        public string CommandSelect
        {
            get
            {
                return _commandSelect;
            }

            set
            {
                _commandSelect = value;
            }
        }

        [XmlAttribute("operation_select")]
        public string OperationSelect
        {
            get
            {
                return _operationSelect;
            }

            set
            {
                _operationSelect = value;
            }
        }

        /// <summary>
        /// The attribute names start with is_, but the properties holding the raw text are Segment,
        /// Dwell and Mcode; the bool forms come at the end of the class.
        /// </summary>
        [XmlAttribute("is_segment")]
        public string Segment
        {
            get
            {
                return _segment;
            }

            set
            {
                _segment = value;
            }
        }

        [XmlAttribute("is_dwell")]
        public string Dwell
        {
            get
            {
                return _dwell;
            }

            set
            {
                _dwell = value;
            }
        }

        [XmlAttribute("is_mcode")]
        public string Mcode
        {
            get
            {
                return _mcode;
            }

            set
            {
                _mcode = value;
            }
        }

        [XmlAttribute("unit1")]
        public string Unit1
        {
            get
            {
                return _unit1;
            }

            set
            {
                _unit1 = value;
            }
        }

        [XmlAttribute("unit2")]
        public string Unit2
        {
            get
            {
                return _unit2;
            }

            set
            {
                _unit2 = value;
            }
        }

        [XmlAttribute("value_label")]
        public string ValueLabel
        {
            get
            {
                return _valueLabel;
            }
            set
            {
                _valueLabel = value;
            }
        }

        /// <summary>
        /// Uses the same parsing as IsLastCode: only "true" in any letter case, with optional
        /// whitespace, gives true, while "1", "yes" or an absent attribute gives false.
        /// </summary>
        public bool IsSegment
        {
            get
            {
                _ = bool.TryParse(_segment, out var flag);

                return flag;
            }
        }

        public bool IsDwell
        {
            get
            {
                _ = bool.TryParse(_dwell, out var flag);

                return flag;
            }
        }

        public bool IsMcode
        {
            get
            {
                _ = bool.TryParse(_mcode, out var flag);

                return flag;
            }
        }
    }

    /// <summary>
    /// Root of a combination_blocks document; each combination_block child becomes one
    /// XmlCombinationBlock.
    /// </summary>
    [XmlRoot("combination_blocks")]
    public class XMLVisualCombinationBlock
    {
        [XmlElement("combination_block")]
        public List<XmlCombinationBlock> CombinationBlocks { get; set; }
    }

    /// <summary>
    /// One combination block definition. It shares the no, mode1 to mode5, description and
    /// descriptionImage attributes with XmlVisualProgram, adds single_block_no and init_value, and
    /// reads its name from block_name instead of name.
    /// </summary>
    public class XmlCombinationBlock
    {
        private string _blockNo = string.Empty;
        private string _name = string.Empty;
        /// <summary>
        /// Modes default to -1, so -1 is what an element without that attribute reports; an
        /// attribute written as -1 looks the same.
        /// </summary>
        private int _mode1 = -1;
        private int _mode2 = -1;
        private int _mode3 = -1;
        private int _mode4 = -1;
        private int _mode5 = -1;
        private string _singleBlockNo = string.Empty;
        private string _initValue = string.Empty;

        private string _description = string.Empty;
        private string _descriptionImage = string.Empty;

        [XmlAttribute("no")]
        public string BlockNo
        {
            get
            {
                return _blockNo;
            }

            set
            {
                _blockNo = value;
            }
        }

        [XmlAttribute("block_name")]
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }
        [XmlAttribute("mode1")]
        public int Mode1
        {
            get
            {
                return _mode1;
            }

            set
            {
                _mode1 = value;
            }
        }
        [XmlAttribute("mode2")]
        public int Mode2
        {
            get
            {
                return _mode2;
            }

            set
            {
                _mode2 = value;
            }
        }
        [XmlAttribute("mode3")]
        public int Mode3
        {
            get
            {
                return _mode3;
            }

            set
            {
                _mode3 = value;
            }
        }
        [XmlAttribute("mode4")]
        public int Mode4
        {
            get
            {
                return _mode4;
            }

            set
            {
                _mode4 = value;
            }
        }

        [XmlAttribute("mode5")]
        public int Mode5
        {
            get
            {
                return _mode5;
            }

            set
            {
                _mode5 = value;
            }
        }

        [XmlAttribute("single_block_no")]
        public string SingleBlockNo
        {
            get
            {
                return _singleBlockNo;
            }
            set
            {
                _singleBlockNo = value;
            }
        }
        [XmlAttribute("init_value")]
        public string InitValue
        {
            get
            {
                return _initValue;
            }

            set
            {
                _initValue = value;
            }
        }

        [XmlAttribute("description")]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// descriptionImage is camel case, unlike its snake_case neighbours, and XmlSerializer
        /// matches attribute names case-sensitively, so the XML must spell it exactly this way.
        /// </summary>
        [XmlAttribute("descriptionImage")]
        public string DescriptionImage
        {
            get
            {
                return _descriptionImage;
            }
            set
            {
                _descriptionImage = value;
            }
        }
    }

    /// <summary>
    /// Root of a blocks document; each block child becomes one XmlVisualProgram.
    /// </summary>
    [XmlRoot("blocks")]
    public class XMLVisualProgramInfo
    {
        [XmlElement("block")]
        public List<XmlVisualProgram> Blocks { get; set; }
    }

    /// <summary>
    /// One visual program block: a number, a name, five mode values that default to -1, three NC
    /// code strings and descriptive text, all passed through without interpretation.
    /// </summary>
    public class XmlVisualProgram
    {
        private string _blockNo = string.Empty;
        private string _name = string.Empty;
        private int _mode1 = -1;
        private int _mode2 = -1;
        private int _mode3 = -1;
        private int _mode4 = -1;
        private int _mode5 = -1;
        private string _ncCodeMatch = string.Empty;
        private string _ncCodeReplace = string.Empty;
        private string _ncCode = string.Empty;
        private string _description = string.Empty;
        private string _descriptionImage = string.Empty;
        private string _remarks = string.Empty;

        [XmlAttribute("no")]
        public string BlockNo
        {
            get
            {
                return _blockNo;
            }

            set
            {
                _blockNo = value;
            }
        }

        [XmlAttribute("name")]
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }
        [XmlAttribute("mode1")]
        public int Mode1
        {
            get
            {
                return _mode1;
            }

            set
            {
                _mode1 = value;
            }
        }
        [XmlAttribute("mode2")]
        public int Mode2
        {
            get
            {
                return _mode2;
            }

            set
            {
                _mode2 = value;
            }
        }
        [XmlAttribute("mode3")]
        public int Mode3
        {
            get
            {
                return _mode3;
            }

            set
            {
                _mode3 = value;
            }
        }
        [XmlAttribute("mode4")]
        public int Mode4
        {
            get
            {
                return _mode4;
            }

            set
            {
                _mode4 = value;
            }
        }

        [XmlAttribute("mode5")]
        public int Mode5
        {
            get
            {
                return _mode5;
            }

            set
            {

                _mode5 = value;

            }
        }

        /// <summary>
        /// The match and replace strings are stored as given; nothing in this class applies them to
        /// NcCode or treats them as patterns.
        /// </summary>
        [XmlAttribute("nc_code_match")]
        public string NcCodeMatch
        {
            get
            {
                return _ncCodeMatch;
            }
            set
            {
                _ncCodeMatch = value;
            }
        }

        [XmlAttribute("nc_code_replace")]
        public string NcCodeReplace
        {
            get
            {
                return _ncCodeReplace;
            }
            set
            {
                _ncCodeReplace = value;
            }
        }

        [XmlAttribute("nc_code")]
        public string NcCode
        {
            get
            {
                return _ncCode;
            }
            set
            {
                _ncCode = value;
            }
        }

        [XmlAttribute("description")]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        [XmlAttribute("descriptionImage")]
        public string DescriptionImage
        {
            get
            {
                return _descriptionImage;
            }
            set
            {
                _descriptionImage = value;
            }
        }

        [XmlAttribute("remarks")]
        public string Remarks
        {
            get
            {
                return _remarks;
            }
            set
            {
                _remarks = value;
            }
        }
    }

    /// <summary>
    /// Root of a block_values document; each block_value child becomes one XMLVisualPrgValue.
    /// </summary>
    [XmlRoot("block_values")]
    public class XMLVisualProgramValue
    {
        [XmlElement("block_value")]
        public List<XMLVisualPrgValue> BlockValues { get; set; }
    }

    /// <summary>
    /// Input limits for up to three values of one block. Minimum, maximum, initial value and type
    /// are all kept as strings, so parsing and range checks are left to whoever reads them.
    /// </summary>
    public class XMLVisualPrgValue
    {
        private string _blockNo = string.Empty;
        private string _remarks = string.Empty;
        private string _minValue1 = string.Empty;
        private string _maxValue1 = string.Empty;
        private string _inputSpecialValue1 = string.Empty;
        private string _initValue1 = string.Empty;
        private string _valueType1 = string.Empty;
        private string _minValue2 = string.Empty;
        private string _maxValue2 = string.Empty;
        private string _initValue2 = string.Empty;
        private string _valueType2 = string.Empty;
        private string _minValue3 = string.Empty;
        private string _maxValue3 = string.Empty;
        private string _initValue3 = string.Empty;
        private string _valueType3 = string.Empty;

        [XmlAttribute("no")]
        public string BlockNo
        {
            get
            {
                return _blockNo;
            }

            set
            {
                _blockNo = value;
            }
        }

        [XmlAttribute("remarks")]
        public string Remarks
        {
            get
            {
                return _remarks;
            }

            set
            {
                _remarks = value;
            }
        }

        [XmlAttribute("min_value_1")]
        public string MinValue1
        {
            get
            {
                return _minValue1;
            }

            set
            {
                _minValue1 = value;
            }
        }

        [XmlAttribute("max_value_1")]
        public string MaxValue1
        {
            get
            {
                return _maxValue1;
            }

            set
            {
                _maxValue1 = value;
            }
        }

        /// <summary>
        /// Only the first value slot has a special-input attribute, and, like
        /// Program_Setting.InputSpecialValue, its setter turns exactly "0" into an empty string.
        /// </summary>
        [XmlAttribute("input_special_value_1")]
        public string InputSpecialValue1
        {
            get
            {
                return _inputSpecialValue1;
            }
            set
            {
                if (value == "0")
                {
                    value = string.Empty;
                }
                _inputSpecialValue1 = value;
            }
        }

        [XmlAttribute("init_value_1")]
        public string InitValue1
        {
            get
            {
                return _initValue1;
            }

            set
            {
                _initValue1 = value;
            }
        }

        [XmlAttribute("value_type_1")]
        public string ValueType1
        {
            get
            {
                return _valueType1;
            }

            set
            {
                _valueType1 = value;
            }
        }

        [XmlAttribute("min_value_2")]
        public string MinValue2
        {
            get
            {
                return _minValue2;
            }

            set
            {
                _minValue2 = value;
            }
        }

        [XmlAttribute("max_value_2")]
        public string MaxValue2
        {
            get
            {
                return _maxValue2;
            }

            set
            {
                _maxValue2 = value;
            }
        }

        [XmlAttribute("init_value_2")]
        public string InitValue2
        {
            get
            {
                return _initValue2;
            }

            set
            {
                _initValue2 = value;
            }
        }

        [XmlAttribute("value_type_2")]
        public string ValueType2
        {
            get
            {
                return _valueType2;
            }

            set
            {
                _valueType2 = value;
            }
        }

        [XmlAttribute("min_value_3")]
        public string MinValue3
        {
            get
            {
                return _minValue3;
            }

            set
            {
                _minValue3 = value;
            }
        }

        [XmlAttribute("max_value_3")]
        public string MaxValue3
        {
            get
            {
                return _maxValue3;
            }

            set
            {
                _maxValue3 = value;
            }
        }

        [XmlAttribute("init_value_3")]
        public string InitValue3
        {
            get
            {
                return _initValue3;
            }

            set
            {
                _initValue3 = value;
            }
        }

        [XmlAttribute("value_type_3")]
        public string ValueType3
        {
            get
            {
                return _valueType3;
            }

            set
            {
                _valueType3 = value;
            }
        }

    }

    /// <summary>
    /// Root of a sample_blocks document; each sample_block child is one named sample made of sub
    /// entries.
    /// </summary>
    [XmlRoot("sample_blocks")]
    public class XMLVisualSampleProgram
    {
        [XmlElement("sample_block")]
        public List<XmlSampleBlocks> SampleBlocks { get; set; }
    }

    public class XmlSampleBlocks
    {
        private string _sampleNo = string.Empty;
        private string _name = string.Empty;

        [XmlAttribute("sample_no")]
        public string SampleNo
        {
            get
            {
                return _sampleNo;
            }

            set
            {
                _sampleNo = value;
            }
        }

        [XmlAttribute("name")]
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// The sub elements sit directly inside each sample_block, with no wrapper element, and are
        /// kept in document order.
        /// </summary>
        [XmlElement("sub")]
        public List<XmlSampleBlock> Blocks { get; set; }
    }

    /// <summary>
    /// One step of a sample that points at a block through sub_block_no. Its single and combination
    /// flags are real bool properties here, unlike the string-backed flags in the table classes.
    /// </summary>
    public class XmlSampleBlock
    {
        private string _subNo = string.Empty;
        private bool _single;
        private bool _combination;
        private string _blockNo = string.Empty;
        private string _initValue = string.Empty;

        [XmlAttribute("sub_no")]
        public string SubNo
        {
            get
            {
                return _subNo;
            }

            set
            {
                _subNo = value;
            }
        }

        /// <summary>
        /// XmlSerializer reads bool attributes in XML schema form, so "true", "false", "1" and "0"
        /// are accepted but "True" makes deserialization fail. An absent attribute leaves false.
        /// </summary>
        [XmlAttribute("single")]
        public bool Single
        {
            get
            {
                return _single;
            }
            set
            {
                _single = value;
            }
        }

        [XmlAttribute("combination")]
        public bool Combination
        {
            get
            {
                return _combination;
            }
            set
            {
                _combination = value;
            }
        }

        /// <summary>
        /// The XML attribute is sub_block_no but the property is BlockNo.
        /// </summary>
        [XmlAttribute("sub_block_no")]
        public string BlockNo
        {
            get
            {
                return _blockNo;
            }

            set
            {
                _blockNo = value;
            }
        }

        [XmlAttribute("init_value")]
        public string InitValue
        {
            get
            {
                return _initValue;
            }

            set
            {
                _initValue = value;
            }
        }
    }
#pragma warning restore CS1591
}
