using System;
using System.Collections.Generic;
using System.Linq;

namespace ResourceManager.XML
{
    /// <summary>
    /// AIゲインテーブルクラス
    /// </summary>
    public class AIGainTableInfo
    {
        /// <summary>
        /// Gainテーブル
        /// </summary>
        public double[,] PGains { get; private set; }

        /// <summary>
        /// Gainテーブル
        /// </summary>
        public double[,] IGains { get; private set; }

        /// <summary>
        /// Gainテーブル
        /// </summary>
        public double[,] DGains { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pGains">Pゲイン情報クラス</param>
        /// <param name="iGains">Iゲイン情報クラス</param>
        /// <param name="dGains">Dゲイン情報クラス</param>
        public AIGainTableInfo(XmlG2Gain pGains, XmlG2Gain iGains, XmlG2Gain dGains)
        {
            // Each argument must be non-null and carry a G2Gains list. ResourceManager builds this
            // object only after all three files have deserialized.
            this.PGains = GetGains(pGains.G2Gains);
            this.IGains = GetGains(iGains.G2Gains);
            this.DGains = GetGains(dGains.G2Gains);
        }

        /// <summary>
        /// 指定ゲイン情報を二次元配列に変換
        /// </summary>
        /// <param name="G2Gains">指定ゲイン情報リスト</param>
        /// <returns>二次元配列ゲイン情報</returns>
        private double[,] GetGains(List<XmlG2Gains> G2Gains)
        {
            // The table is square, sized by the row count in both dimensions, and each row fills
            // columns 0 to 15. A file of 16 gain elements fills a 16 by 16 table exactly.
            double[,] gain = new double[G2Gains.Count, G2Gains.Count];
            for (int idx = 0; idx < G2Gains.Count; idx++)
            {
                // Row idx is the idx-th gain element, and column n comes from its G1_n attribute.
                gain[idx, 0] = GetGainValue(G2Gains[idx].G1_0);
                gain[idx, 1] = GetGainValue(G2Gains[idx].G1_1);
                gain[idx, 2] = GetGainValue(G2Gains[idx].G1_2);
                gain[idx, 3] = GetGainValue(G2Gains[idx].G1_3);
                gain[idx, 4] = GetGainValue(G2Gains[idx].G1_4);
                gain[idx, 5] = GetGainValue(G2Gains[idx].G1_5);
                gain[idx, 6] = GetGainValue(G2Gains[idx].G1_6);
                gain[idx, 7] = GetGainValue(G2Gains[idx].G1_7);
                gain[idx, 8] = GetGainValue(G2Gains[idx].G1_8);
                gain[idx, 9] = GetGainValue(G2Gains[idx].G1_9);
                gain[idx, 10] = GetGainValue(G2Gains[idx].G1_10);
                gain[idx, 11] = GetGainValue(G2Gains[idx].G1_11);
                gain[idx, 12] = GetGainValue(G2Gains[idx].G1_12);
                gain[idx, 13] = GetGainValue(G2Gains[idx].G1_13);
                gain[idx, 14] = GetGainValue(G2Gains[idx].G1_14);
                gain[idx, 15] = GetGainValue(G2Gains[idx].G1_15);
            }
            return gain;
        }

        /// <summary>
        /// 文字列型のゲイン値を倍精度浮動小数点数に変換
        /// </summary>
        /// <param name="gain">文字列型のゲイン値</param>
        /// <returns>倍精度浮動小数点数</returns>
        private double GetGainValue(string gain)
        {
            return Convert.ToDouble(gain);
        }

        /// <summary>
        /// G1が指定されている範囲内であるかを確認する
        /// </summary>
        /// <param name="g1">G1 の値</param>
        /// <param name="max">PGainsの大きさ</param>
        /// <returns>指定されている範囲内であればtrue、そうでなければ、false</returns>
        public bool IsValidG1(int g1, int max)
        {
            // Accepts 0 through max inclusive. With max 16, both 0 and 16 pass and 17 fails.
            if (g1 < 0 || max < g1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// G1 と G2 が指定されている範囲内であるかを確認する
        /// </summary>
        /// <param name="g1">G1 の値</param>
        /// <param name="g2">G2 の値</param>
        /// <param name="max">ゲインテーブルの一辺の長さ</param>
        /// <returns>指定されている範囲内であればtrue、そうでなければ、false</returns>
        private bool IsValidG1G2(int g1, int g2, int max)
        {
            // Both indices must lie in 0 to max-1. With a 16-row table, 15 passes and 16 fails.
            if (g1 < 0 || max - 1 < g1 || g2 < 0 || max - 1 < g2)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// PGainのゲイン値を取得する
        /// </summary>
        /// <param name="g1">G1 の値</param>
        /// <param name="g2">G2 の値</param>
        /// <returns>PGainのゲイン値</returns>
        public double GetPGain(int g1, int g2)
        {
            // The bound is the row count, which equals the column count because GetGains builds a
            // square table.
            if (!IsValidG1G2(g1, g2, this.PGains.GetLength(0))) return 0;
            // Indexed as [row, column] = [g2, g1], so GetPGain(3, 5) returns the G1_3 value of the
            // sixth gain element.
            return this.PGains[g2, g1];
        }

        /// <summary>
        /// IGainのゲイン値を取得する
        /// </summary>
        /// <param name="g1">G1 の値</param>
        /// <param name="g2">G2 の値</param>
        /// <returns>IGainのゲイン値</returns>
        public double GetIGain(int g1, int g2)
        {
            if (!IsValidG1G2(g1, g2, this.IGains.GetLength(0))) return 0;
            return this.IGains[g2, g1];
        }

        /// <summary>
        /// DGainのゲイン値を取得する
        /// </summary>
        /// <param name="g1">G1 の値</param>
        /// <param name="g2">G2 の値</param>
        /// <returns>DGainのゲイン値</returns>
        public double GetDGain(int g1, int g2)
        {
            // Same rule applied to the D table. Out-of-range indices return 0 instead of throwing.
            if (!IsValidG1G2(g1, g2, this.DGains.GetLength(0))) return 0;
            return this.DGains[g2, g1];
        }
    }
}
