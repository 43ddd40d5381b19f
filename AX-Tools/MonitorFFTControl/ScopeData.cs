namespace MonitorFFTControl
{
    /// <summary>
    /// FFTモニタの計測データ（スコープ1つ分）
    /// </summary>
    public class ScopeData
    {
        /// <summary>スコープNo</summary>
        public string No { get; set; } = string.Empty;

        /// <summary>計測時刻（未計測なら空）</summary>
        public string Time { get; set; } = string.Empty;

        /// <summary>シリアルNo</summary>
        public string SerialNo { get; set; } = string.Empty;

        /// <summary>ドライバ種別</summary>
        public string DriverType { get; set; } = string.Empty;

        /// <summary>速度波形（計測値）</summary>
        public int[] SpeedValueInt { get; set; }

        /// <summary>ゲイン（FFT結果の大きさ、要素 i = 周波数 i / 0.256 Hz）</summary>
        public double[] Gain { get; set; }

        /// <summary>位相[deg]（要素はゲインと同じ周波数）</summary>
        public double[] Phase { get; set; }
    }
}
