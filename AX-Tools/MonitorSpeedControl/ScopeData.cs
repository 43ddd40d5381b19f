/*
 * Holds one scope's captured waveforms together with the driver details taken at the moment of
 * capture. SpeedWaveMeasure.Read fills it. CreateEmptyScope and FillEmptyWaves make sure all seven
 * arrays exist, so code that reads a scope never finds a null wave. Standard drivers store their
 * data in OrderValueInt and SpeedValueInt, and AXD drivers use Ch1 to Ch5. Each ChWave entry gets
 * and sets one of these arrays. Prm49 starts at 1, the same value that Read falls back to when the
 * parameter can't be read.
 */
using AxTuningShowControl;

namespace MonitorSpeedControl
{
    /// <summary>
    /// 速度モニタ 1 スコープ分の計測データ（波形 1000 点と計測時の情報）
    /// 標準機は指令(OrderValueInt)と速度(SpeedValueInt)、AXD は Ch1～Ch5 を使う
    /// </summary>
    public class ScopeData
    {
        /// <summary>スコープ番号（1～10）</summary>
        public int No { get; set; }

        /// <summary>サンプリング時間[ms]（1 点の間隔）</summary>
        public int SamplingTime { get; set; }

        /// <summary>計測時刻（未計測のスコープは空文字、AIゲインの未取得セルは null）</summary>
        public string Time { get; set; }

        /// <summary>シリアルナンバー（L89）</summary>
        public string SerialNo { get; set; }

        /// <summary>ドライバ種別</summary>
        public string DriverType { get; set; }

        /// <summary>ドライバ種別（アクチュエータ分解能を除いたもの、AXD）</summary>
        public string DriverTypeOnly { get; set; }

        /// <summary>ドライバシリアル（AXD）</summary>
        public string DriverSerialNo { get; set; }

        /// <summary>モデル名（AXD）</summary>
        public string ModelName { get; set; }

        /// <summary>モータシリアル（AXD）</summary>
        public string MotorSerialNo { get; set; }

        /// <summary>[Axdパラメータデータ] 制御モード</summary>
        public int Prm49 { get; set; } = 1;

        /// <summary>1 回転あたりのパルス数（AXD の分解能）</summary>
        public int Ppr { get; set; }

        /// <summary>速度（フィードバック）</summary>
        public int[] SpeedValueInt { get; set; }

        /// <summary>指令</summary>
        public int[] OrderValueInt { get; set; }

        /// <summary>AXD Ch1（速度フィードバック）</summary>
        public int[] Ch1ValueInt { get; set; }

        /// <summary>AXD Ch2（速度指令）</summary>
        public int[] Ch2ValueInt { get; set; }

        /// <summary>AXD Ch3（電流フィードバック）</summary>
        public int[] Ch3ValueInt { get; set; }

        /// <summary>AXD Ch4（位置偏差）</summary>
        public int[] Ch4ValueInt { get; set; }

        /// <summary>AXD Ch5（指令）</summary>
        public int[] Ch5ValueInt { get; set; }

        /// <summary>計測時のゲイン設定（調整状態表示の値、AXD）</summary>
        public GainSettingValue GainParamValue { get; set; }

        /// <summary>計測時のフィルタ設定（調整状態表示の値、AXD）</summary>
        public FFTSettingValue FilterParamValue { get; set; }

        /// <summary>
        /// 簡易コピー（波形配列は共有する）
        /// </summary>
        public ScopeData ShallowCopy()
        {
            // MemberwiseClone copies only the references, so a copy and its original share the
            // same waveform arrays. Writing into an element through one changes the other. Assign
            // a new array instead, as Read does.
            return (ScopeData)MemberwiseClone();
        }
    }
}
