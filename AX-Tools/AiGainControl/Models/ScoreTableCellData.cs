using MonitorSpeedControl;

namespace AiGainControl.Models
{
    /// <summary> 得点テーブルSell情報クラス </summary>
    public class ScoreTableCellData
    {
        /// <summary> 得点テーブルSell表示情報 </summary>
        public string DispValue { get; set; }
        /// <summary> 最高得点Flag情報 </summary>
        public bool IsMaxScore { get; set; }

        /// <summary> スコープ情報 </summary>
        public ScopeData ScopeData { get; private set; }
        /// <summary> 変位表示に変換した波形データ </summary>
        public double[] DispWave { get; private set; }

        /// <summary> 総合評価 G1位置 </summary>
        public int G1 { get; private set; }
        /// <summary> 総合評価 G2位置 </summary>
        public int G2 { get; private set; }

        /// <summary> PGain値 </summary>
        public double PGain { get; set; }
        /// <summary> 設定画面IGain値 </summary>
        public double IGain { get; set; }

        /// <summary> Motor連携IGain値 </summary>
        public double IGainOrigin { get; set; }

        /// <summary> DGain値 </summary>
        public double DGain { get; set; }

        /// <summary> AI Gain計測 PGain値 </summary>
        public string PGainStr { get { return PGain.ToString("F4"); } }
        /// <summary> AI Gain計測 IGain値 </summary>
        public string IGainStr { get { return IGain.ToString("F4"); } }
        /// <summary> AI Gain計測 OriginIGain値 </summary>
        public string IGainOriginStr { get { return IGainOrigin.ToString("F4"); } }
        /// <summary> AI Gain計測 DGain値 </summary>
        public string DGainStr { get { return DGain.ToString("F4"); } }

        /// <summary> AI Gain計測 PID値範囲内判定結果 </summary>
        public bool IsPIDRangeIn { get; set; }
        /// <summary> AIゲイン計測 得点 </summary>
        public int Score { get; set; }
        /// <summary> AI Gain計測 警報コード </summary>
        public string AlarmCode { get; set; }
        /// <summary> AI Gain計測 波形取得有無 </summary>
        public bool IsGetWave { get; set; }

        /// <summary> テーブルセルの初期化 </summary>
        public ScoreTableCellData()
        {
            ScopeData = new ScopeData();
            PGain = 0.0;
            IGain = 0.0;
            IGainOrigin = 0.0;
            DGain = 0.0;

            G1 = 1; //総合評価 G1位置デフォルト値
            G2 = 0; //総合評価 G2位置デフォルト値

            AlarmCode = "NO ALARM";
            IsPIDRangeIn = true; //PID有効範囲内だったと仮定
            Score = 0;
            IsGetWave = false;
        }

        /// <summary> G1位置、G2位置を更新する </summary>
        /// <param name="g1">G1位置</param>
        /// <param name="g2">G2位置</param>
        public void SetG1G2(int g1, int g2)
        {
            G1 = g1;
            G2 = g2;
        }

        /// <summary> 評価開始位置の取得 </summary>
        /// <returns>評価開始位置</returns>
        public int GetStartEvalutionPos()
        {
            // Scans from index 999 down to 1 for the last non-zero sample and returns its index
            // plus one. For example, a last non-zero value at 249 gives 250. Index 0 is never
            // read, so an all-zero wave gives 0. OrderValueInt needs at least 1000 entries.
            int startPos = 0;
            for (int i = 999; 0 < i; i--)
            {
                int val = ScopeData.OrderValueInt[i];
                // True for any non-zero value.
                if (0 < val || val < 0)
                {
                    startPos = i + 1;
                    break;
                }
            }
            if (1000 < startPos)
            {
                return 1000;
            }
            return startPos;
        }

        /// <summary> サンプリングポイントの取得 </summary>
        /// <param name="monitorCycle">モニタリング周期[us]</param>
        /// <returns></returns>
        public int GetSamplingPoints(double monitorCycle)
        {
            //500u秒に取得する分のポイント数取得
            int value = (int)(500.0 / (monitorCycle * 1000.0));
            if (1000 < value)
            {
                return 0;
            }
            return value;
        }

        /// <summary> 速度波形から変位波形への変換 </summary>
        public void ConvertWaveToDisplacement()
        {
            // Running sum of the speed samples, so each point is the displacement up to that
            // sample. SpeedValueInt needs at least 1000 entries.
            DispWave = new double[1000];

            int[] speedValues = ScopeData.SpeedValueInt;
            DispWave[0] = speedValues[0];

            for (int i = 1; i < 1000; i++)
            {
                DispWave[i] = DispWave[i - 1] + speedValues[i];
            }

            double average = 0.0;
            // At each index, sum equals DispWave[i] before the shift. Adding it over indices 900
            // to 999 and dividing by 100 gives the mean displacement of the last 100 samples.
            double sum = 0.0;
            for (int i = 0; i < 1000; i++)
            {
                sum += speedValues[i];
                //総合評価開始位置900から変位を取得
                if (900 <= i)
                {
                    average += sum;
                }
            }
            average /= 100.0;

            // Shifts the wave so the last 100 samples average zero. For example, speed 0 from
            // index 900 onward with a displacement of 500 makes the tail 0.
            for (int i = 0; i < 1000; i++)
            {
                DispWave[i] -= average;
            }
        }
    }
}
