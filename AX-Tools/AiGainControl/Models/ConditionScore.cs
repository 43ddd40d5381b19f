namespace AiGainControl.Models
{
    /// <summary>
    /// 採点条件クラス
    /// </summary>
    public class ConditionScore
    {
        #region プロパティ

        /// <summary>
        /// 使用フラグ
        /// </summary>
        public bool IsUse { get; set; }
        /// <summary>
        /// 振幅値(角度分)[pulse]
        /// </summary>
        public long AmpPulse { get; set; }
        /// <summary>
        /// 振幅値
        /// </summary>
        public int RangeIn { get; set; }
        /// <summary>
        /// 繰り返し回数
        /// </summary>
        public int RangeOutCount { get; set; }
        /// <summary>
        /// 範囲外のマイナス点
        /// </summary>
        public int MinusScore { get; set; }
        #endregion
        /// <summary>
        /// 角度[秒]単位からpulseに変換
        /// </summary>
        /// <param name="amp">振幅値[角度秒]</param>
        /// <param name="resolution">分解能</param>
        public void ConvertCondAngleSecToPulse(int amp, long resolution)
        {
            // AmpPulse changes only when this is called. A new amplitude or resolution needs
            // another call.
            AmpPulse = MathClass.ConvertCondAngleSecToPulse(amp, resolution);
        }
    }
}
