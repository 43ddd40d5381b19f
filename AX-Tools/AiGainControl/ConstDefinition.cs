namespace AiGainControl
{
    /// <summary>
    ///  UI定義クラス　致ゲイン調整で使用する定数・設定値を一元管理するクラス
    ///  定数のみを集約しているクラスのため、処理を実装しない
    /// </summary>
    public class ConstDefinition
    {
        /// <summary> アラーム状態ない </summary>
        public const string NO_ALARM = "NO ALARM";

        /// <summary> 採取可能な最大波形数 </summary>
        public const int WAVE_NUM_MAX = 1000;

        /// <summary> 取得可能な最大アンプワイザパラメータ波形数 </summary>
        public const int PARAM_NUM_MAX = 121;

        /// <summary> 波形なし時の点数画面上での表示値 </summary>
        public const string DISP_VALUE_DEFAULT = "-";
        /// <summary> アラーム発生時の点数画面上での表示値 </summary>
        public const string DISP_VALUE_ALARM = "ALM";

        /// <summary> G1_MAX </summary>
        public const int G1_MAX = 15;

        /// <summary> G2_MAX </summary>
        public const int G2_MAX = 15;

        /// <summary> ゲイン調整のデフォルト値 </summary>
        public const int GAIN_ADJ_VALUE_DEFAULT = 1;

        /// <summary> 待ち時間、秒 </summary>
        public const double WAIT_TIME_DEFAULT = 0.1;
        /// <summary> Wait用（ms） 1000ms </summary>
        public const int WAIT_MSEC1000 = 1000;
        /// <summary> Wait用（ms） 500ms </summary>
        public const int WAIT_MSEC500 = 500;
        /// <summary> Wait用（ms） 300sec(5分) </summary>
        public const int WAIT_SEC300 = 300;

        /// <summary> アラームチェックワードのLEDの色確認（2：赤色確認） </summary>
        public const int ALARM_CHECK_END = 2;
        #region 移動ウィザードパラメータ定義

        #region 共通
        /// <summary> 移動ウィザード_移動時間デフォルト値 </summary>
        public const double MOVE_TIME_INI = 1.0;

        /// <summary> 移動ウィザード_移動時間Minimum </summary>
        public const double MOVE_TIME_MIN = 0.01;

        /// <summary> 移動ウィザード_移動時間Maximum </summary>
        public const double MOVE_TIME_MAX = 9.0;

        /// <summary> 移動ウィザード_移動角デフォルト値 </summary>
        public const double MOVE_ANGLE_INI = 90;

        /// <summary> 移動ウィザード_移動角Minimum </summary>
        public const double MOVE_ANGLE_MIN = 1;

        /// <summary> 移動ウィザード_移動角Maximum </summary>
        public const double MOVE_ANGLE_MAX = 360;

        /// <summary> 移動ウィザード_プログラムNOデフォルト値 </summary>
        public const int PRG_NO_INI = 998;

        /// <summary> 移動ウィザード_プログラムNOMinimum </summary>
        public const int PRG_NO_MIN = 0;

        /// <summary> 移動ウィザード_プログラムNOMaximum </summary>
        public const int RPG_NO_MAX = 998;

        /// <summary> 最大グラフ表示数 </summary>
        public const int MAX_GRAPH_NO = 10;
        #endregion 共通

        #region パラメータ
        /// <summary>Prm1初期値 </summary>
        public const int PRM1_INI = 1;

        #region 角度、時間

        /// <summary>角度初期値 </summary>
        public const double ANGLE_INI = 0.1;
        /// <summary>角度Min </summary>
        public const double ANGLE_MIN = 0.01;
        /// <summary>角度Max </summary>
        public const double ANGLE_MAX = 1.0;
        /// <summary>時間初期値 </summary>
        public const double TIME_INI = 0.1;
        /// <summary>時間Min </summary>
        public const double TIME_MIN = 0.01;
        /// <summary>時間Max </summary>
        public const double TIME_MAX = 1.0;
        #endregion

        #region Prm19
        /// <summary>Prm19初期値 </summary>
        public const int PRM19_INI = 200;
        /// <summary>Prm19Min（1） </summary>
        public const int PRM19_MIN = 1;
        /// <summary>Prm19Max（driver_typeが200番台または「CVMK_E」以外は540672） </summary>
        public const int PRM19_MAX = 540672;
        /// <summary>Prm19初期値(CVMK_E) </summary>
        public const int PRM19_XS_INI = 2000;
        /// <summary>Prm19Min（1／CVMK_E） </summary>
        public const int PRM19_XS_MIN = 1;
        /// <summary>Prm19Max（4194304／CVMK_E） </summary>
        public const int PRM19_XS_MAX = 4194304;
        #endregion Prm19

        #region 移動パラメータ
        /// <summary>移動プログラムのPrm16初期値</summary>
        public const int MOVE_PRM16_INI = 10000;
        /// <summary>移動プログラムのPrm16Min（1）</summary>
        public const int MOVE_PRM16_MIN = 1;
        /// <summary>移動プログラムのPrm16Max（10000）（Driver_typeが200番台または「CVMK_E」以外）</summary>
        public const int MOVE_PRM16_MAX = 10000;
        /// <summary>移動プログラムのPrm16初期値（CVMK_E）</summary>
        public const int MOVE_PRM16_XS_INI = 80000;
        /// <summary>移動プログラムのPrm16Min（1／CVMK_E）</summary>
        public const int MOVE_PRM16_XS_MIN = 1;
        /// <summary>移動プログラムのPrm16Max（80000／CVMK_E）</summary>
        public const int MOVE_PRM16_XS_MAX = 80000;

        /// <summary>移動プログラムのPrm17初期値（Driver_typeが「CVMK_E」以外）</summary>
        public const int MOVE_PRM17_INI = 1;
        /// <summary>移動プログラムのPrm17Min（1）</summary>
        public const int MOVE_PRM17_MIN = 1;
        /// <summary>移動プログラムのPrm17Max（2000）</summary>
        public const int MOVE_PRM17_MAX = 2000;

        /// <summary>移動プログラムのPrm19初期値（Driver_typeが200番台または「CVMK_E」以外）</summary>
        public const int MOVE_PRM19_INI = 1000;
        /// <summary>移動プログラムのPrm19初期値（CVMK_E）</summary>
        public const int MOVE_PRM19_XS_INI = 7500;

        #endregion 移動パラメータ

        #region 安定判定
        #region 振幅
        /// <summary>安定判定1の振幅初期値</summary>
        public const int STAB1_AMP_INI = 30;
        /// <summary>安定判定2の振幅初期値</summary>
        public const int STAB2_AMP_INI = 5;

        /// <summary>安定判定の振幅Min（1）</summary>
        public const int STAB_AMP_MIN = 1;
        /// <summary>安定判定の振幅Max（10000）</summary>
        public const int STAB_AMP_MAX = 10000;
        #endregion 振幅

        /// <summary>安定判定1ため率初期値</summary>
        public const double STAB1_WEIGHT_INI = 0.1;
        /// <summary>安定判定2ため率初期値</summary>
        public const double STAB2_WEIGHT_INI = 0.02;
        /// <summary>安定判定Min(0.01)</summary>
        public const double STAB_WEIGHT_MIN = 0.01;
        /// <summary>安定判定Max(1.0)</summary>
        public const double STAB_WEIGHT_MAX = 1.00;

        #endregion 安定判定

        #region 採点条件
        /// <summary> 採点条件_条件番号NUM Max</summary>
        public const int CND_NUM_MAX = 10;

        /// <summary> 採点条件_条件1　採点条件_条件デフォルト値_採点条件値 </summary>
        public const int CND1_AMP_INI = 30;
        /// <summary> 採点条件_条件2　採点条件_条件デフォルト値_採点条件値 </summary>
        public const int CND2_AMP_INI = 100;
        /// <summary> 採点条件_条件3　採点条件_条件デフォルト値_採点条件値 </summary>
        public const int CND3_AMP_INI = 1;

        /// <summary> 採点条件_デフォルト値_採点条件値 </summary>
        public const int CND_AMP_INI = 30;

        /// <summary> 採点条件_条件デフォルト値_採点条件値_Min </summary>
        public const int CND_AMP_MIN = 1;
        /// <summary> 採点条件_条件デフォルト値_採点条件値_Max</summary>
        public const int CND_AMP_MAX = 10000;

        /// <summary> 採点条件_条件1　採点条件_条件デフォルト値_繰返し回数 </summary>
        public const int CND1_TIMES_INI = 3;
        /// <summary> 採点条件_条件2　採点条件_条件デフォルト値_繰返し回数 </summary>
        public const int CND2_TIMES_INI = 3;
        /// <summary> 採点条件_条件3　採点条件_条件デフォルト値_繰返し回数 </summary>
        public const int CND3_TIMES_INI = 100;

        /// <summary> 採点条件_デフォルト値_繰返し回数 </summary>
        public const int CND_TIMES_INI = 1;

        /// <summary> 採点条件_繰返し回数Min </summary>
        public const int CND_TIMES_MIN = 1;

        /// <summary> 採点条件_繰返し回数Max</summary>
        public const int CND_TIMES_MAX = 1000;

        /// <summary> 採点条件_条件1　採点条件_条件デフォルト値_範囲外のマイナス点 </summary>
        public const int CND1_MINUS_INI = 10;
        /// <summary> 採点条件_条件2　採点条件_条件デフォルト値_範囲外のマイナス点 </summary>
        public const int CND2_MINUS_INI = 100;
        /// <summary> 採点条件_条件3　採点条件_条件デフォルト値_範囲外のマイナス点 </summary>
        public const int CND3_MINUS_INI = 10;

        /// <summary> 採点条件_デフォルト値_範囲外のマイナス点 </summary>
        public const int CND_MINUS_INI = 0;
        /// <summary> 採点条件_デフォルト値_範囲外のマイナス点Min </summary>
        public const int CND_MINUS_MIN = 0;
        /// <summary> 採点条件_デフォルト値_範囲外のマイナス点Max </summary>
        public const int CND_MINUS_MAX = 100;
        #endregion
        #endregion
        #endregion
    }
}
