using System;
using ResourceManager;

namespace PointTableControl
{
    /// <summary>
    /// ポイントテーブルの入力範囲（範囲の定義とチェック）。
    /// 画面（PointTableControl）から移したもので、画面を持たないためコピー処理・書込み処理からも使う。
    /// </summary>
    public class PointTableRange
    {
        private DriverInfo _driverInfo = null;

        public static readonly char SplitValue = '|';
        public static readonly string RangeSplitValue = "=";
        private readonly string _pulseRangeAXD_AX4R = "-540672=540672";
        private readonly string _rpmRangeAXD_AX4R = "0.01=300.00";
        private readonly string _pulseRangeAXD_AX4R_E = "-2097152=2097152";
        private readonly string _rpmRangeAXD_AX4R_E = "0.01=140.00";
        private readonly string _pulseRangeXS = "-4194304=4194304";
        private readonly string _rpmRangeXS = "0.11=240.00";
        private readonly string _pulseRangeNotXS = "-540672=540672";
        private readonly string _rpmRangeNotXS = "0.11=300.00";
        public static readonly string DegRange = "-360.000=360.000";
        public static readonly string SegmentRange = "1=255";
        public static readonly string GainRange = "0|50=200";
        public static readonly string SecRange = "0.01=100.00";

        public PointTableRange(DriverInfo driverInfo)
        {
            _driverInfo = driverInfo;
        }

        public string GetRpmRange()
        {

            string value = "";
            if (_driverInfo.DriverType == global::ResourceManager.ResourceManager.XS_TYPE)
            {
                value= _rpmRangeXS;
            }
            else if (DriverTypeManager.IsAXD_NOT_EXP_Driver(_driverInfo.DriverType))
            {
                value = _rpmRangeAXD_AX4R;
            }
            else if (DriverTypeManager.IsAXD_EXP_Driver(_driverInfo.DriverType))
            {
                value = _rpmRangeAXD_AX4R_E;
            }
            else
            {
                value = _rpmRangeNotXS;
            }
            return value;
        }

        public string GetPulseRange()
        {
            string value = "";
            if (_driverInfo.DriverType == global::ResourceManager.ResourceManager.XS_TYPE)
            {
                value = _pulseRangeXS;
            }
            else if (DriverTypeManager.IsAXD_NOT_EXP_Driver(_driverInfo.DriverType))
            {
                value = _pulseRangeAXD_AX4R;
            }
            else if (DriverTypeManager.IsAXD_EXP_Driver(_driverInfo.DriverType))
            {
                value = _pulseRangeAXD_AX4R_E;
            }
            else
            {
                value = _pulseRangeNotXS;
            }
            return value;
        }

        public bool CheckValue1Range(int unitValue, string value, int commonUnit )
        {
            if (unitValue == (int)PointTableControl.unit1Value.Deg ||
                unitValue == (int)PointTableControl.unit1Value.Common && commonUnit == (int)PointTableControl.unit1Value.Deg)
            {
                return InputCheck(value, DegRange);
            }
            else if (unitValue == (int)PointTableControl.unit1Value.Pulse ||
                     unitValue == (int)PointTableControl.unit1Value.Common && commonUnit == (int)PointTableControl.unit1Value.Pulse)
            {
                return InputCheck(value, GetPulseRange() );
            }
            else if (unitValue == (int)PointTableControl.unit1Value.Segment ||
                     unitValue == (int)PointTableControl.unit1Value.Common && commonUnit == (int)PointTableControl.unit1Value.Segment)
            {
                return InputCheck(value, SegmentRange);
            }
            return false;
        }

        public bool CheckValue2Range(int unitValue, string value, int commonUnit)
        {
            if (unitValue == (int)PointTableControl.unit2Value.Rpm ||
                unitValue == (int)PointTableControl.unit2Value.Common && commonUnit == (int)PointTableControl.unit2Value.Rpm)
            {
                return InputCheck(value, GetRpmRange() );
            }
            else if (unitValue == (int)PointTableControl.unit2Value.Sec ||
                unitValue == (int)PointTableControl.unit2Value.Common && commonUnit == (int)PointTableControl.unit2Value.Sec)
            {
                return InputCheck(value, SecRange);
            }
            return false;
        }

        public bool CheckSegmentsRange(string value)
        {
            return InputCheck(value, SegmentRange);
        }

        public bool CheckGainRange(string value)
        {
            return InputCheck(value, GainRange);
        }

        public static bool InputCheck(string input, string range)
        {
            if (range == null)
            {
                return true;
            }
            string[] ranges = range.Split(SplitValue);
            foreach (string str in ranges)
            {
                int index = str.IndexOf(RangeSplitValue);
                if (index < 0)
                {
                    if (str == input)
                    {
                        return true;
                    }
                    continue;
                }
                String minString = str.Substring(0, index);
                String maxString = str.Substring(index + 1);

                int minDecimalPlaces = GetDecimalPlaces(minString);
                int maxDecimalPlaces = GetDecimalPlaces(maxString);
                int decimalPlaces = minDecimalPlaces;
                if (minDecimalPlaces < maxDecimalPlaces) decimalPlaces = maxDecimalPlaces;
                int inputDecimalPlaces = GetDecimalPlaces(input);

                double min, max;
                if (double.TryParse(minString, out min) && double.TryParse(maxString, out max))
                {
                    double value;
                    if (double.TryParse(input, out value))
                    {
                        //small number
                        if (min <= value && value <= max && inputDecimalPlaces <= decimalPlaces)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        //huge number
                        int intValue;
                        if (int.TryParse(input, out intValue)
                            && (min <= intValue) && (intValue <= max) && (inputDecimalPlaces <= decimalPlaces))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    int intValue, minIntValue, maxIntValue;
                    if (int.TryParse(input, out intValue) && int.TryParse(minString, out minIntValue) && int.TryParse(maxString, out maxIntValue))
                    {
                        if ((minIntValue <= intValue) && (intValue <= maxIntValue) && (inputDecimalPlaces <= decimalPlaces))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 少数部分最大桁数を返却する
        /// </summary>
        /// <param name="target">対象</param>
        /// <returns>少数部分最大桁数</returns>
        public static int GetDecimalPlaces(String target)
        {
            if (target == null)
            {
                return 0;
            }
            int sPoint = target.IndexOf('.');
            if (sPoint < 0)
            {
                return 0;
            }
            return target.Substring(sPoint + 1).Length;
        }
    }
}
