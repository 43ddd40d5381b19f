/*
 * Builds the display settings for each waveform type on the speed chart. Every type gets the same
 * 14 choices for the Y-axis maximum, plus an initial choice, the range allowed for a typed
 * maximum, and a unit. The constructor creates a separate WaveTypeItem for every enum member.
 * Speed-like types show "min-1" on AXD drivers and "pulse" otherwise. Position deviation always
 * shows "pulse", and the current types show "%". GetWaveTypeItem looks up an entry by type.
 */
using System.Collections.Generic;
using System.Linq;

namespace MonitorSpeedControl
{
    /// <summary>
    /// 波形の種類ごとの表示設定（Y軸最大値の選択肢、入力できる最大値の範囲、単位）
    /// 標準機の波形は 1 サンプルあたりのパルス数、AXD は物理単位値（L80 41～47）
    /// </summary>
    public class WaveTypeData
    {
        /// <summary>
        /// 波形データ種類
        /// </summary>
        public enum WaveTypeKeyVal
        {
            /// <summary>指令（移動量）</summary>
            MOVE_POSI,
            /// <summary>速度フィードバック</summary>
            SPEED_FB,
            /// <summary>速度指令</summary>
            SPEED_OPE,
            /// <summary>電流フィードバック</summary>
            I_FB,
            /// <summary>電流指令</summary>
            I_OPE,
            /// <summary>位置偏差</summary>
            POSITION_DEVIATION,
            /// <summary>その他（未割当）</summary>
            OTHER,
        }

        /// <summary>
        /// Every initMax passed to CreateItem must appear here, or IndexOf returns -1. The values
        /// used (500, 100 and 1000) are at indexes 6, 4 and 7.
        /// </summary>
        private static readonly int[] MaxValues = { 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000, 100000 };

        private readonly Dictionary<WaveTypeKeyVal, WaveTypeItem> _waveTypeDic = new Dictionary<WaveTypeKeyVal, WaveTypeItem>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isAxd">AXD ドライバ</param>
        public WaveTypeData(bool isAxd)
        {
            string pulse = "pulse";
            string speed = isAxd ? "min-1" : pulse;
            _waveTypeDic[WaveTypeKeyVal.MOVE_POSI] = CreateItem(speed, 500);
            _waveTypeDic[WaveTypeKeyVal.SPEED_FB] = CreateItem(speed, 500);
            _waveTypeDic[WaveTypeKeyVal.SPEED_OPE] = CreateItem(speed, 500);
            _waveTypeDic[WaveTypeKeyVal.I_FB] = CreateItem("%", 100);
            _waveTypeDic[WaveTypeKeyVal.I_OPE] = CreateItem("%", 100);
            _waveTypeDic[WaveTypeKeyVal.POSITION_DEVIATION] = CreateItem(pulse, 1000);
            _waveTypeDic[WaveTypeKeyVal.OTHER] = CreateItem(string.Empty, 100);
        }

        private static WaveTypeItem CreateItem(string unit, int initMax)
        {
            var item = new WaveTypeItem();
            for (int i = 0; i < MaxValues.Length; i++)
            {
                // The keys 0 to 13 follow the array order, so a combo index equals its key. For
                // example, key 0 maps to "5".
                item.MaxComboDic[i] = MaxValues[i].ToString();
            }
            item.MaxComboIndexInit = System.Array.IndexOf(MaxValues, initMax);
            // ShowMin is 5 - 1 = 4, so a typed maximum must be greater than 4 and at most 100000.
            // The smallest choice, 5, still passes.
            item.ShowMin = MaxValues.First() - 1;
            item.ShowMax = MaxValues.Last();
            item.ShowWaveUnit = unit;
            return item;
        }

        /// <summary>
        /// 波形種類の表示設定を取得する
        /// </summary>
        /// <param name="waveTypeNo">波形種類</param>
        /// <returns>表示設定（無い種類は null）</returns>
        public WaveTypeItem GetWaveTypeItem(WaveTypeKeyVal waveTypeNo)
        {
            // Every enum member has an entry, so null comes back only for an integer cast to the
            // enum that lies outside its members.
            return _waveTypeDic.TryGetValue(waveTypeNo, out WaveTypeItem item) ? item : null;
        }
    }

    /// <summary>
    /// 波形種類 1 つ分の表示設定
    /// </summary>
    public class WaveTypeItem
    {
        /// <summary>Y軸最大値の選択肢（キーは並び順）</summary>
        public Dictionary<int, string> MaxComboDic { get; } = new Dictionary<int, string>();

        /// <summary>Y軸最大値の初期選択（MaxComboDic のキー）</summary>
        public int MaxComboIndexInit { get; set; }

        /// <summary>入力できる最大値の下限（これより大きい値）</summary>
        public double ShowMin { get; set; }

        /// <summary>入力できる最大値の上限</summary>
        public double ShowMax { get; set; }

        /// <summary>単位</summary>
        public string ShowWaveUnit { get; set; }
    }
}
