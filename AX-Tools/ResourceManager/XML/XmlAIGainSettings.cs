/*
 * Holds the AI gain tuning settings that XmlSerializer reads and writes under a Settings root
 * element, plus a few run-time values kept out of the file. Ten numbered conditions each carry an
 * amplitude, a times count and a minus count. Conditions 4 to 10 also have a Check flag;
 * conditions 1 to 3 have none. The accessor methods map a condition number to the matching
 * property through a switch and return false or 0 for numbers outside 1 to 10, so callers can loop
 * over conditions by number instead of naming each property.
 */
using System.Xml.Serialization;

namespace ResourceManager.XML
{
    /// <summary>
    /// AI向けのゲイン調整設定情報クラス
    /// </summary>
    [XmlRoot("Settings")]
    public class XmlAIGainSettings
    {

        /// <summary>
        /// Serialized as the element CamCurvePrm1. XmlSerializer leaves 0 when the element is
        /// absent.
        /// </summary>
        [XmlElement("CamCurvePrm1")]
        public int CamCurvePrm1 { get; set; }

        /// <summary>
        /// Bool elements must hold xsd boolean text (true, false, 1 or 0), or deserialization
        /// fails. An absent element leaves false.
        /// </summary>
        [XmlElement("TuningMode")]
        public bool TuningMode { get; set; }

        /// <summary>
        /// Serialized under the same element name. An absent element leaves false.
        /// </summary>
        [XmlElement("TuningUsePrm67")]
        public bool TuningUsePrm67 { get; set; }

        /// <summary>
        /// Serialized under the same element name. An absent element leaves false.
        /// </summary>
        [XmlElement("TuningUsePrm72")]
        public bool TuningUsePrm72 { get; set; }

        /// <summary>
        /// Stored like the other flags. An absent element leaves false.
        /// </summary>
        [XmlElement("AutoTuning")]
        public bool AutoTuning { get; set; }
        /// <summary>
        /// XmlIgnore keeps Angle, Time, Prm19 and the three MovePrm values out of the file. They
        /// are never read or written as XML, so after deserialization they hold 0 until code sets
        /// them.
        /// </summary>
        [XmlIgnore]
        public double Angle { get; set; }
        [XmlIgnore]
        public double Time { get; set; }
        [XmlIgnore]
        public int Prm19 { get; set; }
        [XmlIgnore]
        public int MovePrm16 { get; set; }
        [XmlIgnore]
        public int MovePrm17 { get; set; }
        [XmlIgnore]
        public int MovePrm19 { get; set; }

        /// <summary>
        /// Stab1 and Stab2 each pair an integer amplitude with a double weight.
        /// </summary>
        [XmlElement("Stab1Amplitude")]
        public int Stab1Amplitude { get; set; }

        /// <summary>
        /// Parsed as an xsd double, so the file uses a dot as decimal separator whatever the thread
        /// culture is.
        /// </summary>
        [XmlElement("Stab1Weight")]
        public double Stab1Weight { get; set; }

        [XmlElement("Stab2Amplitude")]
        public int Stab2Amplitude { get; set; }

        [XmlElement("Stab2Weight")]
        public double Stab2Weight { get; set; }

        /// <summary>
        /// Conditions 1 to 3 have no Check element. IsConditionCheck treats them as always on.
        /// </summary>
        [XmlElement("Condition1Amplitude")]
        public int Condition1Amplitude { get; set; }

        /// <summary>
        /// Read back by GetConditionTime(1).
        /// </summary>
        [XmlElement("Condition1Times")]
        public int Condition1Times { get; set; }

        /// <summary>
        /// Read back by GetConditionMinus(1).
        /// </summary>
        [XmlElement("Condition1Minus")]
        public int Condition1Minus { get; set; }

        [XmlElement("Condition2Amplitude")]
        public int Condition2Amplitude { get; set; }

        [XmlElement("Condition2Times")]
        public int Condition2Times { get; set; }

        [XmlElement("Condition2Minus")]
        public int Condition2Minus { get; set; }

        [XmlElement("Condition3Amplitude")]
        public int Condition3Amplitude { get; set; }

        [XmlElement("Condition3Times")]
        public int Condition3Times { get; set; }

        [XmlElement("Condition3Minus")]
        public int Condition3Minus { get; set; }

        /// <summary>
        /// Only conditions 4 to 10 carry a flag. False, including an absent element, makes
        /// IsConditionCheck report the condition as off.
        /// </summary>
        [XmlElement("Condition4Check")]
        public bool Condition4Check { get; set; }

        /// <summary>
        /// Within this class the amplitude, times and minus values of a condition are returned
        /// whether or not its flag is set.
        /// </summary>
        [XmlElement("Condition4Amplitude")]
        public int Condition4Amplitude { get; set; }

        [XmlElement("Condition4Times")]
        public int Condition4Times { get; set; }

        [XmlElement("Condition4Minus")]
        public int Condition4Minus { get; set; }

        [XmlElement("Condition5Check")]
        public bool Condition5Check { get; set; }

        [XmlElement("Condition5Amplitude")]
        public int Condition5Amplitude { get; set; }

        [XmlElement("Condition5Times")]
        public int Condition5Times { get; set; }

        [XmlElement("Condition5Minus")]
        public int Condition5Minus { get; set; }

        [XmlElement("Condition6Check")]
        public bool Condition6Check { get; set; }

        [XmlElement("Condition6Amplitude")]
        public int Condition6Amplitude { get; set; }

        [XmlElement("Condition6Times")]
        public int Condition6Times { get; set; }

        [XmlElement("Condition6Minus")]
        public int Condition6Minus { get; set; }

        [XmlElement("Condition7Check")]
        public bool Condition7Check { get; set; }

        [XmlElement("Condition7Amplitude")]
        public int Condition7Amplitude { get; set; }

        [XmlElement("Condition7Times")]
        public int Condition7Times { get; set; }

        [XmlElement("Condition7Minus")]
        public int Condition7Minus { get; set; }

        [XmlElement("Condition8Check")]
        public bool Condition8Check { get; set; }

        [XmlElement("Condition8Amplitude")]
        public int Condition8Amplitude { get; set; }

        [XmlElement("Condition8Times")]
        public int Condition8Times { get; set; }

        [XmlElement("Condition8Minus")]
        public int Condition8Minus { get; set; }

        [XmlElement("Condition9Check")]
        public bool Condition9Check { get; set; }

        [XmlElement("Condition9Amplitude")]
        public int Condition9Amplitude { get; set; }

        [XmlElement("Condition9Times")]
        public int Condition9Times { get; set; }

        [XmlElement("Condition9Minus")]
        public int Condition9Minus { get; set; }

        /// <summary>
        /// Condition 10 is the last one. The accessors return false or 0 for 11 and above.
        /// </summary>
        [XmlElement("Condition10Check")]
        public bool Condition10Check { get; set; }

        [XmlElement("Condition10Amplitude")]
        public int Condition10Amplitude { get; set; }

        [XmlElement("Condition10Times")]
        public int Condition10Times { get; set; }

        [XmlElement("Condition10Minus")]
        public int Condition10Minus { get; set; }

        /// <summary>
        /// 判定をチェックしているかを確認する
        /// </summary>
        /// <param name="conNo">チェックしたい判定番号</param>
        /// <returns>チェックしていればtrue</returns>
        public bool IsConditionCheck(int conNo)
        {
            // IsConditionCheck(2) is true whatever the properties hold, IsConditionCheck(5)
            // returns Condition5Check, and 0 or 11 return false.
            switch (conNo)
            {
                case 1:
                case 2:
                case 3:
                    return true;

                case 4:
                    return this.Condition4Check;

                case 5:
                    return this.Condition5Check;

                case 6:
                    return this.Condition6Check;

                case 7:
                    return this.Condition7Check;

                case 8:
                    return this.Condition8Check;

                case 9:
                    return this.Condition9Check;

                case 10:
                    return this.Condition10Check;
            }
            // Any number outside 1 to 10 ends up here.
            return false;
        }

        /// <summary>
        /// 判定の振幅値を取得する
        /// </summary>
        /// <param name="conNo">取得したい判定番号</param>
        /// <returns>項目値</returns>
        public int GetConditionAmp(int conNo)
        {
            // GetConditionAmp(3) returns Condition3Amplitude. A number outside 1 to 10 returns 0,
            // which looks the same as a stored 0.
            switch (conNo)
            {
                case 1:
                    return this.Condition1Amplitude;

                case 2:
                    return this.Condition2Amplitude;

                case 3:
                    return this.Condition3Amplitude;

                case 4:
                    return this.Condition4Amplitude;

                case 5:
                    return this.Condition5Amplitude;

                case 6:
                    return this.Condition6Amplitude;

                case 7:
                    return this.Condition7Amplitude;

                case 8:
                    return this.Condition8Amplitude;

                case 9:
                    return this.Condition9Amplitude;

                case 10:
                    return this.Condition10Amplitude;
            }
            return 0;
        }

        /// <summary>
        /// 判定の繰返し回数を取得する
        /// </summary>
        /// <param name="conNo">取得したい判定番号</param>
        /// <returns>項目値</returns>
        public int GetConditionTime(int conNo)
        {
            // Same mapping as GetConditionAmp, over the Times properties.
            switch (conNo)
            {
                case 1:
                    return this.Condition1Times;

                case 2:
                    return this.Condition2Times;

                case 3:
                    return this.Condition3Times;

                case 4:
                    return this.Condition4Times;

                case 5:
                    return this.Condition5Times;

                case 6:
                    return this.Condition6Times;

                case 7:
                    return this.Condition7Times;

                case 8:
                    return this.Condition8Times;

                case 9:
                    return this.Condition9Times;

                case 10:
                    return this.Condition10Times;
            }
            return 0;
        }

        /// <summary>
        /// 判定の追動モーメント超過回数を取得する
        /// </summary>
        /// <param name="conNo">取得したい判定番号</param>
        /// <returns>項目値</returns>
        public int GetConditionMinus(int conNo)
        {
            // Same mapping, over the Minus properties, with 0 for unknown numbers.
            switch (conNo)
            {
                case 1:
                    return this.Condition1Minus;

                case 2:
                    return this.Condition2Minus;

                case 3:
                    return this.Condition3Minus;

                case 4:
                    return this.Condition4Minus;

                case 5:
                    return this.Condition5Minus;

                case 6:
                    return this.Condition6Minus;

                case 7:
                    return this.Condition7Minus;

                case 8:
                    return this.Condition8Minus;

                case 9:
                    return this.Condition9Minus;

                case 10:
                    return this.Condition10Minus;
            }
            return 0;
        }
    }
}
