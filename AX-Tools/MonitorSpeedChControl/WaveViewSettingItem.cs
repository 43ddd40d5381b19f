/*
 * Holds one channel's display settings: its two check boxes, name text block, unit text, wave
 * type, line colour as both code and brush, and scrollbar start value. The constructor writes the
 * channel number into the Tag of each check box and of the text block, so event code can map a
 * control back to its channel. Title joins the fixed channel label with the current unit.
 */
using System.Windows.Controls;
using System.Windows.Media;
using MonitorSpeedControl;

namespace MonitorSpeedChControl
{
    /// <summary>
    /// 波形設定
    /// </summary>
    public class WaveViewSettingItem
	{
		/// <summary>Ch番号</summary>
		public int ChNo { get; set; }

		/// <summary>表示チェックボックス</summary>
		public CheckBox ViewCheckBox1 { get; set; }
		/// <summary>
		/// ChSettingCtl treats ViewCheckBox1 as the left-scale box and this one as the right-scale
		/// box.
		/// </summary>
		public CheckBox ViewCheckBox2 { get; set; }

		/// <summary>波形表示名称</summary>
		public TextBlock ChWaveName { get; set; }

		/// <summary>単位文字列</summary>
		public string UnitString { get; set; }

		/// <summary>波形データ種類</summary>
		public WaveTypeData.WaveTypeKeyVal WaveTypeNo { get; set; }

        /// <summary>表示用文字列</summary>
		public string Title 
        {
            // For example, a label of "CH1" with unit "rpm" gives "CH1[rpm]", and a null or empty
            // unit gives just "CH1".
            get
            {
                // 単位含めたタイトル
                if (UnitString == null || UnitString == "")
                {
                    return _chNoString;
                }
                return _chNoString + "[" + UnitString + "]";
            }
        }

        /// <summary>
        /// Set only in the constructor, from the title argument.
        /// </summary>
        private string _chNoString;

        /// <summary>偏差線の色コード</summary>
        public string StrokeColorCode { get; set; }

        /// <summary>偏差線のBrush</summary>
        public Brush StrokeColorBrush { get; set; }

        /// <summary>スクロールバーの初期値</summary>
        public double ScrollbarValue { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="chNo">chNo</param>
        /// <param name="chWaveName">波形表示名称</param>
        /// <param name="title">表示用文字列</param>
        /// <param name="strokeColorCode">偏差線の色コード</param>
        public WaveViewSettingItem(int chNo, CheckBox viewCheckBox1, CheckBox viewCheckBox2, TextBlock chWaveName, string title, string strokeColorCode)
        {
            ChNo = chNo;
            ViewCheckBox1 = viewCheckBox1;
            ViewCheckBox2 = viewCheckBox2;
            ChWaveName = chWaveName;
            _chNoString = title;
            StrokeColorCode = strokeColorCode;
            // BrushConverter parses the colour code; a string it cannot parse makes the
            // constructor throw.
            StrokeColorBrush = (SolidColorBrush)new BrushConverter().ConvertFromString(strokeColorCode);
            // The type starts as OTHER until ChSettingCtl assigns a real one.
            WaveTypeNo = WaveTypeData.WaveTypeKeyVal.OTHER;

            // タグ設定
            ViewCheckBox1.Tag = chNo;
            // The Tags hold the boxed chNo that ChSettingCtl casts back with (int), and all three
            // controls must be non-null or these assignments throw.
            ViewCheckBox2.Tag = chNo;
            chWaveName.Tag = chNo;
        }
    }
}
