/*
 * Plain data holders with public fields and no behaviour. AiFilterParam carries filter parameters
 * as strings, AiFilterVibData holds one vibration point, ReglineCorreCoeff holds least-squares
 * sums and fit results, and StPeekFreq holds one peak entry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using AiFilterControl.Dialogs;

namespace AiFilterControl
{
    /// <summary>
    /// フィルタ情報格納クラス
    /// </summary>
    public class AiFilterParam
    {
        public string Prm19;       //FFT用±指標 
        public string Prm62;       //LPF特性1
        public string Prm63;       //LPF特性2
        public string Prm64;       //LPF設定値
        public string Prm65;       //NOTCH中心周波数値
        /// <summary>
        /// AiFilterStatusWindow.UpdateFilterVal reads this as an unsigned bit mask: bit 0 gates
        /// Prm62, bit 1 gates Prm63, bit 2 gates Prm64 and Prm70, and bit 3 gates Prm65 and Prm71.
        /// </summary>
        public string Prm66;       //フィルタapply
        public string Prm69;       //つまり増加度
        public string Prm70;       //LPF設定
        public string Prm71;       //NOTCHQ値
    }

    /// <summary>
    /// 振動データ格納クラス
    /// </summary>
    public class AiFilterVibData
    {
        public double dTime;
        public double dFreq;
        public double ddB;
        public double dRegLine;
        public double dRegLineUp;
    }

    /// <summary>
    /// 最小二乗法計算値格納クラス
    /// </summary>
    public class ReglineCorreCoeff
    {
        public double ddBRegLineSlope;
        public double ddBRegLineIntcep;
        public double dSumTime;
        public double dSumTimePow2;
        public double dSumTimeXdB;
        public double dSumdB;
        public double dSumdBPow2;
        public double dAvgdB;
        public double ddBStdDev;
    }

    /// <summary>
    /// ピーク格納クラス
    /// </summary>
    public class StPeekFreq
    {
        public int iPeekIndex;
        public double dPeekFreq;
        public int iVibCnt;
    }
}
