/*
 * Holds the working state of a gain search over a 16 by 16 score table indexed by G1 and G2.
 * CreateParamData picks the prm67 and prm72 candidate lists from the drive type and model, and
 * GetNextParam67/72 step through them; each (prm67, prm72) pair can keep its own score array in
 * ScoreTableDataDic. The search position (SearchG1/G2) and destination (SearchDestG1/G2) are moved
 * by the SetMove methods, which reject the cell (0,0) and anything outside 0..15. PID gain limits
 * come from the parameter info given to SetParamInfo, which must be set before the range checks
 * run.
 */
using ResourceManager.XML;
using System;
using System.Collections.Generic;

namespace AiGainControl.Models
{
    public class AIGainExecData
    {
        /// <summary> 点数分布表データ配列(16x16) G1,G2 </summary>
        private ScoreTableCellData[,] _scoreDatas;
        /// <summary> パラメータ情報(パラメータ範囲取得用) </summary>
        private XmlParamInfo _paramInfo;

        /// <summary> アンプワイザ(X5)/乗算用(SX5)の別 </summary>
        public string DriverType { get; set; }
        /// <summary> 機種 </summary>
        public string ModelName { get; set; }
        /// <summary> シリアル番号 </summary>
        public string SerialNo { get; set; }
        /// <summary> 
        /// 点数分布表データ辞書
        /// Tuple.Item1    prm67
        /// Tuple.Item2    prm72
        /// Value          ScoreTableCellData[16, 16]
        /// </summary>
        public Dictionary<(string, string), ScoreTableCellData[,]> ScoreTableDataDic { get; set; }

        #region パラメータ情報

        /// <summary> 採取時間計算用のprm67の配列（アンプワイザ・乗算用が「S」の場合はSxの値） </summary>
        private readonly string[] Param67XSs = { "10000", "50000", "100000", "400000", "770000" };
        /// <summary> 採取時間計算用のprm67の配列（アンプワイザ・乗算用が「X5」の場合はSでない値） </summary>
        private readonly string[] Param67s = { "1000", "5000", "10000", "50000", "100000" };
        /// <summary> 採取時間計算用のprm72の配列（当該アンプのモータの機種名が「TH_NR_□□□」で始まる場合の配列） </summary>
        private readonly string[] Param72THModels = { "0.1", "0.2", "0.3", "0.6", "1.0" };
        /// <summary> 採取時間計算用のprm72の配列（当該アンプのモータの機種名が「TH_NR_□□□」で始まらない場合の配列） </summary>
        private readonly string[] Param72s = { "0.3", "0.5", "1.0", "2.0", "3.0" };

        /// <summary> 採取時間計算用のprm67の配列 </summary>
        public string[] Param67 { get; private set; }
        /// <summary> 採取時間計算用のprm72の配列 </summary>
        public string[] Param72 { get; set; }

        /// <summary> 現在設定されている prm67 の値(int) </summary>
        public string Prm67 { get; set; } = string.Empty;
        /// <summary> 現在設定されている prm72 の値(int) </summary>
        public string Prm72 { get; set; } = string.Empty;

        /// <summary> 最大点数になったprm67の値(int) </summary>
        public string Prm67Max { get; set; } = string.Empty;
        /// <summary> 最大点数になったprm72の値(int) </summary>
        public string Prm72Max { get; set; } = string.Empty;

        #endregion

        /// <summary> 最初に選択された点数分布表の横軸 </summary>
        public int FirstG1 { get; set; }
        /// <summary> 最初に選択された点数分布表の縦軸 </summary>
        public int FirstG2 { get; set; }
        /// <summary> 点数が最大のG1の値 </summary>
        public int MaxG1 { get; set; }
        /// <summary> 探索動作中の横軸G1 </summary>
        public int SearchG1 { get; set; }
        /// <summary> 探索動作中の縦軸G2 </summary>
        public int SearchG2 { get; set; }

        /// <summary> 探索動作中の移動先G1 </summary>
        public int SearchDestG1 { get; set; }
        /// <summary> 探索動作中の移動先G2 </summary>
        public int SearchDestG2 { get; set; }

        /// <summary> 点数が最大のG2の値 </summary>
        public int MaxG2 { get; set; } = 1;

        /// <summary> 点数部前に移動した足跡のG1 </summary>
        public int G1Result { get; set; }
        /// <summary> 動作が成功したG2のリスト（for文でチェック） </summary>
        public bool[] G2Result { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AIGainExecData()
        {
            // G2Result gets one slot for each G2 value from 0 through G2_MAX, which is 16 entries.
            ScoreTableDataDic = new Dictionary<(string, string), ScoreTableCellData[,]>();
            G2Result = new bool[ConstDefinition.G2_MAX + 1];
        }

        #region 実行データの初期化or生成

        /// <summary>
        ///  点数分布データを初期化する
        /// </summary>
        public void InitScoreData()
        {
            // The array is 16 by 16 (0..G1_MAX, 0..G2_MAX) and is a new instance on each call, so
            // arrays already stored in ScoreTableDataDic keep their old cells. Every method that
            // indexes _scoreDatas needs this call to have run first.
            _scoreDatas = new ScoreTableCellData[ConstDefinition.G1_MAX + 1,ConstDefinition.G2_MAX + 1];

            for (int g1 = 0; g1 < _scoreDatas.GetLength(0); g1++)
            {
                for (int g2 = 0; g2 < _scoreDatas.GetLength(1); g2++)
                {
                    var scoreData = new ScoreTableCellData();
                    // Each cell carries its own coordinates, so SetScoreTableData can later put a
                    // replacement back by its G1 and G2.
                    scoreData.SetG1G2(g1, g2);
                    _scoreDatas[g1, g2] = scoreData;
                }
            }

            return;
        }

        /// <summary>
        ///  パラメータ情報を作成する
        /// </summary>
        public void CreateParamData()
        {
            // パラメータ初期値取得
            string limitValue = SpecifiedParam.GetIGainLimitValue(this.DriverType);
            string magSpecifiedValue = SpecifiedParam.GetIGainMagSpecifiedValue(this.DriverType, this.ModelName);

            // Prm67 and Prm72 keep any value already set; only empty strings are replaced by the
            // defaults. The candidate lists are then chosen by exact string match: a limit of
            // "770000" selects Param67XSs, otherwise Param67s; a prm72 default of "1.0" selects
            // Param72s, otherwise Param72THModels.
            if (this.Prm67 == string.Empty)
            {
                this.Prm67 = limitValue;
            }
            if (this.Prm72 == string.Empty)
            {
                this.Prm72 = magSpecifiedValue;
            }

            // 採取時間計算用パラメータ設定
            // Prm67
            this.Param67 = (Param67XSs[4] == limitValue) ? Param67XSs : Param67s;
            // Prm72
            this.Param72 = (Param72s[2] == magSpecifiedValue) ? Param72s : Param72THModels;

            return;
        }

        /// <summary>
        ///  Prm67 の次の値を取得する
        /// </summary>
        /// <param name="prm67">prm67値</param>
        /// <returns>prm67の次の値</returns>
        public string GetNextParam67(string prm67)
        {
            // パラメータ初期化前
            if (this.Param67 == null)
            {
                return "0";
            }

            // prm67 is walked downward from the last entry: index 4 gives index 3, and so on down
            // to index 0. After that, or for a value not in the list, "0" marks the end. For
            // Param67s the sequence is 100000, 50000, 10000, 5000, 1000, then "0".
            switch (Array.IndexOf(this.Param67, prm67))
            {
                case 4: return this.Param67[3];
                case 3: return this.Param67[2];
                case 2: return this.Param67[1];
                case 1: return this.Param67[0];
                // 最小値以下の値
                default:
                    return "0";
            }
        }
        /// <summary>
        ///  Prm72 の次の値を取得する
        /// </summary>
        /// <param name="prm72">prm72値</param>
        /// <returns>prm72の次の値</returns>
        public string GetNextParam72(string prm72)
        {
            // パラメータ初期化前
            if (this.Param72 == null)
            {
                return "0";
            }

            // The prm72 order alternates around the middle entry: index 2, 1, 3, 0, 4, then "0".
            // With Param72s the sequence is 1.0, 0.5, 2.0, 0.3, 3.0; index 4 or an unknown value
            // ends it.
            switch (Array.IndexOf(this.Param72, prm72))
            {
                case 2: return this.Param72[1];
                case 1: return this.Param72[3];
                case 3: return this.Param72[0];
                case 0: return this.Param72[4];
                // 最小値以下の値
                default:
                    return "0";
            }
        }

        #endregion

        #region 実行データ操作

        /// <summary>
        /// 点数分布表データを設定する
        /// </summary>
        public void SetScoreTableData(ScoreTableCellData data)
        {
            // The cell is stored at the coordinates it carries, so a G1 or G2 outside 0..15 throws
            // IndexOutOfRangeException.
            _scoreDatas[data.G1, data.G2] = data;
        }

        /// <summary>
        ///  指定した点数分布表データから点数を取得する
        /// </summary>
        /// <returns></returns>
        public int GetScore(int g1, int g2)
        {
            // 不正値チェック
            if (!IsValidG1G2(g1, g2))
            {
                // Invalid coordinates, including (0,0), return a score of 0 instead of throwing.
                return 0;
            }

            return this._scoreDatas[g1, g2].Score;
        
        }

        /// <summary>
        ///  最初に選択されたG1,G2を設定する
        /// </summary>
        /// <returns></returns>
        public void SetFirstG1G2(int g1, int g2)
        {
            this.FirstG1 = g1;
            this.FirstG2 = g2;

            return;
        }

        /// <summary>
        ///  探索動作中のG1,G2を設定する
        /// </summary>
        /// <returns></returns>
        public void SetSearchG1G2(int g1, int g2)
        {
            this.SearchG1 = g1;
            this.SearchG2 = g2;

            return;
        }

        /// <summary>
        ///  点数最大のG1,G2を設定する
        /// </summary>
        /// <returns></returns>
        public void SetMaxG1G2(int g1, int g2)
        {
            this.MaxG1 = g1;
            this.MaxG2 = g2;

            return;
        }

        /// <summary>
        ///  点数最大のprm67,prm72を設定する
        /// </summary>
        public void SetMaxPrm()
        {
            // Copies the current pair, so call it while Prm67 and Prm72 still hold the values that
            // produced the best score.
            this.Prm67Max = this.Prm67;
            this.Prm72Max = this.Prm72;

            return;
        }

        /// <summary>
        ///  探索動作の移動先G1,G2を取得する
        /// </summary>
        /// <returns>処理を続行可能な場合は true</returns>
        public bool GetSearchDestG1G2(ref int g1, ref int g2)
        {
            // 不正値チェック
            if (!IsValidG1G2(this.SearchDestG1, this.SearchDestG2))
            {
                // Fails when the destination was reset to (-1,-1) by a rejected move or was never
                // set (both 0). In that case g1 and g2 are left unchanged.
                return false;
            }

            g1 = this.SearchDestG1;
            g2 = this.SearchDestG2;

            return true;
        }

        /// <summary>
        ///  指定したG1,G2が最初に選択されたG1,G2か否かを判定する
        /// </summary>
        public bool IsFirstG1G2(int g1, int g2)
        {
            // Compares against the values from SetFirstG1G2; both are 0 until that method is
            // called.
            return (g1 == this.FirstG1 && g2 == this.FirstG2);
        }

        /// <summary>
        /// 移動先G1,G2を左下に移動した値に設定する。
        /// </summary>
        /// <param name="move">移動量</param>
        /// <returns>動作可能な場合 true</returns>
        public bool SetMoveLowerLeftSearchDestG1G2(int move)
        {
            // Moving lower-left raises G1 and lowers G2 by the same step; for example, from (3,5)
            // with move 2 the destination is (5,3).
            SearchDestG1 = SearchG1 + move;
            SearchDestG2 = SearchG2 - move;

            return IsValidG1G2();
        }

        /// <summary>
        /// 移動先G1,G2を右上に移動した値に設定する。
        /// </summary>
        /// <param name="move">移動量</param>
        /// <returns>動作可能な場合 true</returns>
        public bool SetMoveUpperRightSearchDestG1G2(int move)
        {
            // Upper-right is the mirror image: G1 falls and G2 rises. From (3,5) with move 4 this
            // gives (-1,9), which is rejected, and the destination becomes (-1,-1).
            SearchDestG1 = SearchG1 - move;
            SearchDestG2 = SearchG2 + move;

            return IsValidG1G2();
        }

        /// <summary>
        /// 移動先G1,G2を左に移動した値に設定する。
        /// </summary>
        /// <param name="move">移動量</param>
        /// <returns>動作可能な場合 true</returns>
        public bool SetMoveLeftSearchDestG2(int move)
        {
            // Left and right keep G1 and shift only G2; above and below keep G2 and shift only G1.
            SearchDestG1 = SearchG1;
            SearchDestG2 = SearchG2 - move;

            return IsValidG1G2();
        }

        /// <summary>
        /// 移動先G1,G2を右に移動した値に設定する。
        /// </summary>
        /// <param name="move">移動量</param>
        /// <returns>動作可能な場合 true</returns>
        public bool SetMoveRightSearchDestG2(int move)
        {
            SearchDestG1 = SearchG1;
            SearchDestG2 = SearchG2 + move;

            return IsValidG1G2();
        }

        /// <summary>
        /// 移動先G1,G2を上に移動した値に設定する。
        /// </summary>
        /// <param name="move">移動量</param>
        /// <returns>動作可能な場合 true</returns>
        public bool SetMoveAboveSearchDestG1(int move)
        {
            SearchDestG1 = SearchG1 - move;
            SearchDestG2 = SearchG2;

            return IsValidG1G2();
        }

        /// <summary>
        /// 移動先G1,G2を下に移動した値に設定する。
        /// </summary>
        /// <param name="move">移動量</param>
        /// <returns>動作可能な場合 true</returns>
        public bool SetMoveBlowSearchDestG1(int move)
        {
            SearchDestG1 = SearchG1 + move;
            SearchDestG2 = SearchG2;

            return IsValidG1G2();
        }

        /// <summary>
        ///  移動先G1,G2が有効値か否かを判定する
        /// </summary>
        /// <returns></returns>
        private bool IsValidG1G2()
        {
            // A rejected destination is overwritten with (-1,-1), so GetSearchDestG1G2 cannot pick
            // up a stale valid value from an earlier move.
            if (IsValidG1G2(this.SearchDestG1, this.SearchDestG2))
            {
                return true;
            }

            // 動作不能の場合は新しい値を設定されている可能性があるので不正な値を入れる
            this.SearchDestG1 = -1;
            this.SearchDestG2 = -1;

            return false;
        }

        /// <summary>
        ///  指定した点数分布表データが有効値か否かを判定する
        /// </summary>
        /// <returns></returns>
        private bool IsValidG1G2(int g1, int g2)
        {
            // 移動先が不正
            if (g1 == 0 && g2 == 0)
            {
                // The cell (0,0) counts as invalid even though it lies in range, so it is never
                // scored, searched or range-checked.
                return false;
            }
            // 移動先が範囲外
            if (g1 < 0 || ConstDefinition.G1_MAX < g1 || g2 < 0 || ConstDefinition.G2_MAX < g2)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        ///  指定したG1,G2の着目データが波形取得済か否かを取得する
        /// </summary>
        public bool IsGetWave(int g1, int g2)
        {
            if (!IsValidG1G2(g1, g2))
            {
                return false;
            }
            // Out-of-range coordinates report that no waveform was taken instead of throwing.
            return this._scoreDatas[g1, g2].IsGetWave;
        }


        /// <summary>
        ///  指定したG1,G2の着目データのPIDゲイン値範囲外チェックフラグを設定する
        /// </summary>
        private void SetPIDRangeIn(int g1, int g2, bool isPIDRangeIn)
        {
            if (!IsValidG1G2(g1, g2))
            {
                return;
            }
            // The flag is written only for valid coordinates; cell (0,0) keeps whatever value it
            // already held.
            this._scoreDatas[g1, g2].IsPIDRangeIn = isPIDRangeIn;
        }


        /// <summary>
        /// パラメータ情報を設定する
        /// </summary>
        /// <param name="paramInfo">パラメータ情報</param>
        public void SetParamInfo(XmlParamInfo paramInfo)
        {
            this._paramInfo = paramInfo;
        }

        /// <summary>
        ///  PIDゲイン値の値の範囲外を判定する
        /// </summary>
        /// <param name="iGain">iGain</param>
        /// <param name="pGain">pGain</param>
        /// <param name="dGain">dGain</param>
        /// <returns>範囲内の場合：true</returns>
        public bool CheckPIDValue(double iGain, double iGainOrigin, double pGain, double dGain)
        {
            if (!IsGainRangeIn(80, iGain))
            {
                return false;
            }

            if (!IsGainRangeIn(80, iGainOrigin))
            {
                return false;
            }

            if (!IsGainRangeIn(81, pGain))
            {
                return false;
            }

            if (!IsGainRangeIn(82, dGain))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        ///  PIDゲイン値の値の範囲外を判定する
        /// </summary>
        /// <returns>範囲内の場合：true</returns>
        private bool IsGainRangeIn(int paramNo, double value)
        {
            // Limits are read from the parameter list at parameter number minus one, so parameter
            // 80 reads Parameters[79]. The check includes both ends of the range.
            double min = GetParamMin(paramNo);
            double max = GetParamMax(paramNo);

			return (min <= value && value <= max);
        }

        /// <summary>
        /// パラメータmin値を取得
        /// 該当パラメータが取得できない場合は0.0
        /// </summary>
        /// <param name="paramNo">パラメータNo</param>
        /// <returns>パラメータmin値</returns>
        private double GetParamMin(int paramNo)
        {
            if (!IsValidParamNo(paramNo))
            {
                return 0.0;
            }

            return this._paramInfo.Parameters[paramNo - 1].MinValueDouble;
        }
        /// <summary>
        /// パラメータmax値を取得
        /// 該当パラメータが取得できない場合は0.0
        /// </summary>
        /// <param name="paramNo">パラメータNo</param>
        /// <returns>パラメータmax値</returns>
        private double GetParamMax(int paramNo)
        {
            if (!IsValidParamNo(paramNo))
            {
                return 0.0;
            }

            return this._paramInfo.Parameters[paramNo - 1].MaxValueDouble;
        }

        /// <summary>
        /// パラメータNoが範囲内か否かを判定する
        /// </summary>
        /// <param name="paramNo">パラメータNo</param>
        /// <returns>範囲内の場合はtrue</returns>
        private bool IsValidParamNo(int paramNo)
        {
            return (1 <= paramNo || paramNo <= 121);
        }


        /// <summary>
        ///  すべてのG1,G2でPIDゲイン値の値の範囲外をチェックし設定する
        /// </summary>
        public void SetRangeOverPIDAllG1G2(AIGainTableInfo gainTable)
        {
            // Without parameter info, the range flags are left as they are.
            if (this._paramInfo == null)
            {
                return;
            }

            // Every cell, (0,0) included, is evaluated, but SetPIDRangeIn ignores (0,0).
            for (int g1 = 0; g1 <= ConstDefinition.G1_MAX; g1++)
            {
                for (int g2 = 0; g2 <= ConstDefinition.G2_MAX; g2++)
                {
                    var pGain = gainTable.GetPGain(g1, g2);
                    var dGain = gainTable.GetDGain(g1, g2);
                    var iGain = gainTable.GetIGain(g1, g2);
                    double prm72;
                    double.TryParse(this.Prm72, out prm72);
                    var orgIGain = MathClass.GetRoundPoint(iGain * prm72, 4);

                    // 判定
                    SetPIDRangeIn(g1, g2, CheckPIDValue(orgIGain, iGain, pGain, dGain));

                }
            }

            return;
        }


        /// <summary>
        /// G1, G2結果を初期化します。
        /// </summary>
        public void InitG1G2Result()
        {
            // Clears the footprint G1 and every G2 success flag before a new pass.
            G1Result = 0;
            for (int i = 0; i < this.G2Result.Length; i++)
            {
                this.G2Result[i] = false;
            }
        }


        /// <summary>
        /// 注目のG2の成否を設定する
        /// </summary>
        /// <param name="g2">G2</param>
        /// <param name="result">成功ならTrue</param>
        public void SetG2Result(int g2, bool result)
        {
            // g2 must be in 0..G2_MAX; there is no other bounds check, so any other index throws
            // IndexOutOfRangeException.
            this.G2Result[g2] = result;
        }

        /// <summary>
        /// 注目しているG2の成否を取得する
        /// </summary>
        /// <param name="index">G2</param>
        /// <returns></returns>
        public bool GetG2Result(int index)
        {
            return this.G2Result[index];
        }

        /// <summary>
        ///  現在の点数分布表データを辞書に保存する
        /// </summary>
        public void SetScoreTableDataDic()
        {
            // The working array object itself is stored under the (prm67, prm72) key, replacing
            // any earlier entry. Later cell writes through SetScoreTableData therefore also show
            // up in that entry until InitScoreData creates a new array.
            this.ScoreTableDataDic[(this.Prm67, this.Prm72)] = this._scoreDatas;
            return;
        }

        /// <summary>
        /// 指定したG1，G2の点数分布表データを取得する
        /// </summary>
        /// <param name="g1">G1</param>
        /// <param name="g2">G2</param>
        /// <returns>点数分布表データ</returns>
        public ScoreTableCellData GetScoreTableCellData(int g1, int g2)
        {
            // Reads from the stored table for the current parameter pair when one exists,
            // otherwise from the working array.
            if (ScoreTableDataDic.ContainsKey((Prm67, Prm72)))
            {
                return ScoreTableDataDic[(Prm67, Prm72)][g1, g2];
            }
            return this._scoreDatas[g1, g2];
        }

        /// <summary>
        /// 指定したG1，G2の点数分布表データを設定する
        /// </summary>
        /// <param name="g1">G1</param>
        /// <param name="g2">G2</param>
        public void SetScoreTableDataDic(int g1, int g2)
        {
            // Copies just one cell into an existing entry; when the pair has no entry yet, the
            // whole working array is stored instead.
            if (ScoreTableDataDic.ContainsKey((Prm67, Prm72)))
            {
                ScoreTableDataDic[(Prm67, Prm72)][g1, g2] = this._scoreDatas[g1, g2];
            }
            else
            {
                SetScoreTableDataDic();
            }
            return;
        }
        #endregion
    }
}
