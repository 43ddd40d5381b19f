/*
 * Lets the user edit the settings for an appropriate-gain adjustment run and keeps them in one
 * XmlAIGainSettings object, which Settings returns. The constructor sets each numeric control's
 * range and format, fills the controls from the XML file or from built-in defaults, resets the
 * adjustment parameters to driver-type defaults, and then copies every control back into that
 * object. Each time the window becomes visible, the controls are refilled from the object. Edits
 * therefore survive only when OK copies them back before the window hides; Cancel, the initialize
 * button and the close box leave the object as it was. Closing is always cancelled and turned into
 * Hide, so the same instance can be shown again with its held values.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using AiGainControl.Models;

namespace AiGainControl.Dialogs
{
    /// <summary>
    /// AIGainSettingDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class AIGainSettingDialog : Window
    {
        /// <summary>
        /// リソースマネージャ
        /// </summary>
        private ResourceManager.ResourceManager _resource = null;

        /// <summary>
        /// ドライバ情報
        /// </summary>
        private readonly ResourceManager.DriverInfo _driverInfo = null;

        /// <summary>
        /// 使用可能パラメータ候補No配列
        /// </summary>
        private readonly int[] Param1No = { 1, 3, 4 };

        /// <summary>
        /// 保存場所関連データクラス
        /// </summary>
        private ResourceManager.XML.XmlAIGainSettings _settingData;
        /// <summary>
        /// 適正ゲイン調整設定(XML使用) パブリック
        /// </summary>
        public ResourceManager.XML.XmlAIGainSettings Settings { get { return _settingData; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resource">Resource</param>
        /// <param name="driverInfo">ドライバ情報</param>
        /// <param name="fileName">適正ゲイン調整設定保存場所</param>
        public AIGainSettingDialog(ResourceManager.ResourceManager resource, ResourceManager.DriverInfo driverInfo, string fileName )
        {
            // InitializeComponent has to come first because every later step reads or writes the
            // named controls it creates. After it the order is fixed. Ranges and formats are set
            // before any value is assigned. File values or defaults then fill the controls.
            // SetInitParamValue overwrites angle, time constant and the No.16/17/19 parameters
            // with driver defaults, even when the file held other values. Finally HodlSettingValue
            // copies the controls into _settingData and creates it when the load yielded null, so
            // _settingData is never null once construction ends.
            InitializeComponent();

            // Both references must be stored before InitSetting runs, because it reads the
            // language text from _resource and the driver type from _driverInfo; SetInitParamValue
            // reads the driver type again later in the constructor.
            _resource = resource;
            _driverInfo = driverInfo;

            //--------------------
            // 値の最大値と最小値を定義
            //--------------------
            InitSetting();

            //--------------------
            // 適正ゲイン調整設定(XML使用)内容を読込
            //--------------------
            _settingData = ResourceManager.FileOperation.LoadXmlFile< ResourceManager.XML.XmlAIGainSettings >( fileName, "UTF-8" );
            // 適正ゲイン調整設定(XML使用)の設定値が存在しない場合
            if( _settingData == null )
                // 初期化
                SetInitValue();
            // 適正ゲイン調整設定(XML使用)の設定値が存在する場合
            else
                // 読込んだ値の設定
                SetSettingValue();

            // 適正ゲイン調整パラメータ初期化
            SetInitParamValue();

            // 値を保持
            HodlSettingValue();
        }

        /// <summary>
        /// 表示状態が変更されたときに呼ばれる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to Visible matters. The event also fires when Hide makes the window
            // hidden, and that case must not overwrite anything. Refilling here throws away edits
            // left by Cancel, the close box or the initialize button, since only OK writes the
            // controls back into _settingData, which the constructor has already made non-null.
            if( Visibility != Visibility.Visible )
                return;

            // 保持している設定データで初期化
            SetSettingValue();
            // 適正ゲイン調整パラメータも初期化
            SetSettingParamValue();
        }

        /// <summary>
        /// OKボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            // 現在の値を保持する
            HodlSettingValue();

            // Close does not end the window: Window_Closing cancels it and hides the window
            // instead, so the values held just above stay available through Settings.
            Close();
        }

        /// <summary>
        /// キャンセルボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // No values are copied back, so the next time the window becomes visible,
            // Window_IsVisibleChanged restores the controls from the last held settings and the
            // edits are lost.
            Close();
        }

        /// <summary>
        /// 初期化ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InitBtn_Click(object sender, RoutedEventArgs e)
        {
            // 初期化
            SetInitValue();

            // 適正ゲイン調整パラメータも初期化
            SetInitParamValue();
        }

        /// <summary>
        /// ウィンドウが閉じる直前に発生するイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling every close keeps the window object and its controls alive so it can be
            // shown again. The window never really closes through this handler, whatever started
            // the close: OK, Cancel or the title-bar button.
            e.Cancel = true;

            // Hiding raises IsVisibleChanged, which Window_IsVisibleChanged ignores because the
            // window is then no longer Visible.
            Hide();
        }

        #region メソッド群

        /// <summary>
        ///  初期化の設定(値の最大値と最小値を設定)
        /// </summary>
        private void InitSetting()
        {
            //--------------------
            // 編集パラメータの定義
            //--------------------
            // No.1
            var textList = _resource.getLanguage("RES_ID_PARAMETER_CANDIDATE_1").Split('|');
            // The language text is a '|'-separated list of entries of the form number:label. For
            // example, "1:A|2:B|3:C" would add only items 1 and 3, because 2 is not in Param1No.
            foreach (var Prams in textList)
            {
                // Only the first two ':'-separated parts are used, so an entry such as "4:A:B"
                // gets the label "A" and the rest is ignored.
                var prambuff = Prams.Split(':');
                // An entry is skipped when it has no ':', when its number does not parse as an
                // int, or when the number is not in Param1No. Repeated numbers are not filtered
                // out, so a duplicated entry adds a second item.
                if (prambuff.Length >= 2 && int.TryParse(prambuff[0], out int strNo) && Param1No.Contains(strNo))
                {
                    // Each item carries its candidate number next to its label. HodlSettingValue
                    // later casts SelectedValue to int, so saving needs a selected item whose
                    // value is a boxed int.
                    Param1Cmb.Items.Add(new AIGainComboBoxItem(prambuff[1], strNo));
                }
            }

            //--------------------
            // ドライバ種別によって設定を切替
            //--------------------
            var drvType = _driverInfo.DriverType;
            // ドライバ種別が MU / XS / TS / S / GS シリーズ以外の場合
            if ( drvType != ResourceManager.ResourceManager.MU_TYPE && 
                 drvType != ResourceManager.ResourceManager.XS_TYPE &&
                 drvType != ResourceManager.ResourceManager.TS_TYPE &&
                 drvType != ResourceManager.ResourceManager.S_TYPE &&
                 drvType != ResourceManager.ResourceManager.GS_TYPE )
                // 自動チューニングは無効化
                UseAutoTuning.IsEnabled = false;

            //--------------------
            // 動作時に調整した適正ゲイン値適用時に保存する値の定義
            //--------------------
            // 角度
            AngleValue.Minimum = 0.01;           // 最小値
            AngleValue.Maximum = 1.0;            // 最大値
            // GetFormat is handed the control only after its Minimum and Maximum are assigned, and
            // every control below keeps the same order of range first, then format.
            AngleValue.Format  = AiGainControl.Models.MathClass.GetFormat( AngleValue );        // 小数点

            // 時定数
            TimeValue.Minimum = 0.01;           // 最小値
            TimeValue.Maximum = 1.0;            // 最大値
            TimeValue.Format  = AiGainControl.Models.MathClass.GetFormat( TimeValue );        // 小数点

            // フィードフォワード加算率 不感帯幅倍率
            MovePrm17Value.Minimum = 1;           // 最小値
            // The MovePrm17 range of 1 to 2000 is the same for every driver type, unlike the No.19
            // and No.16 ranges chosen by driver type below.
            MovePrm17Value.Maximum = 2000;        // 最大値
            MovePrm17Value.Format  = AiGainControl.Models.MathClass.GetFormat( MovePrm17Value );        // 小数点

            // ドライバ種別が XSの場合
            if( drvType == ResourceManager.ResourceManager.XS_TYPE )
            {
                // No.19
                Prm19Value.Minimum = 1;               // 最小値
                // XS drivers get the wider limits: No.19 up to 4194304 and No.16 up to 80000,
                // against 540672 and 10000 for the others. The defaults in SetInitParamValue
                // follow the same split.
                Prm19Value.Maximum = 4194304;         // 最大値

                // 第１速度レギュレータチューニング時 / 適正ゲイン調整時の速度パターン 目標速度
                MovePrm16Value.Minimum = 1;           // 最小値
                MovePrm16Value.Maximum = 80000;       // 最大値
            }
            else
            {
                // No.19
                Prm19Value.Minimum = 1;               // 最小値
                Prm19Value.Maximum = 540672;          // 最大値

                // 第１速度レギュレータチューニング時 / 適正ゲイン調整時の速度パターン 目標速度
                MovePrm16Value.Minimum = 1;           // 最小値
                MovePrm16Value.Maximum = 10000;       // 最大値
            }

            // No.19
            Prm19Value.Format = AiGainControl.Models.MathClass.GetFormat( Prm19Value );             // 小数点

            // 第１速度レギュレータチューニング時 / 適正ゲイン調整時の速度パターン 目標速度
            MovePrm16Value.Format = AiGainControl.Models.MathClass.GetFormat( MovePrm16Value );     // 小数点

            // 位置偏差計数器 / 偏差オーバーフロー検出レベル
            MovePrm19Value.Minimum = Prm19Value.Minimum;    // 最小値
            // MovePrm19 copies Prm19's range and format, so these lines must stay after both the
            // driver-type branch and the Prm19 format assignment. Moved earlier, they would copy
            // whatever values the control held before those steps.
            MovePrm19Value.Maximum = Prm19Value.Maximum;    // 最大値
            MovePrm19Value.Format  = Prm19Value.Format;     // 小数点

            //--------------------
            // 安定性評価時に保存する値の定義
            //--------------------
            // 第1条件
            Stab1AmpValue.Minimum = 1;               // 最小値
            Stab1AmpValue.Maximum = 10000;           // 最大値
            Stab1AmpValue.Format  = AiGainControl.Models.MathClass.GetFormat( Stab1AmpValue );   // 小数点

            Stab1WeightValue.Minimum = 0.01;          // 最小値
            // The weight range of 0.01 to 1 holds the default weights 0.1 and 0.02 that
            // SetInitValue assigns to the two stability conditions.
            Stab1WeightValue.Maximum = 1;             // 最大値
            Stab1WeightValue.Format  = AiGainControl.Models.MathClass.GetFormat( Stab1WeightValue );  // 小数点

            // 第2条件
            Stab2AmpValue.Minimum = Stab1AmpValue.Minimum;             // 最小値
            // The second stability condition copies condition 1's range and format, and
            // appropriate-evaluation conditions 2 to 10 below copy from Con1 in the same way.
            // Changing a first-condition limit or format therefore changes all the conditions
            // copied from it.
            Stab2AmpValue.Maximum = Stab1AmpValue.Maximum;             // 最大値
            Stab2AmpValue.Format  = Stab1AmpValue.Format;              // 小数点

            Stab2WeightValue.Minimum = Stab1WeightValue.Minimum;         // 最小値
            Stab2WeightValue.Maximum = Stab1WeightValue.Maximum;         // 最大値
            Stab2WeightValue.Format  = Stab1WeightValue.Format;           // 小数点

            //--------------------
            // 適正評価時に保存する値の定義
            //--------------------
            // 第1条件
            Con1AmpValue.Minimum = 1;               // 最小値
            Con1AmpValue.Maximum = 10000;           // 最大値
            Con1AmpValue.Format  = AiGainControl.Models.MathClass.GetFormat( Con1AmpValue );   // 小数点

            Con1TimesValue.Minimum = 1;              // 最小値
            Con1TimesValue.Maximum = 1000;           // 最大値
            Con1TimesValue.Format  = AiGainControl.Models.MathClass.GetFormat( Con1TimesValue );   // 小数点

            // The subtraction value is the only condition field whose minimum is 0, which allows
            // the default 0 used for conditions 4 to 10.
            Con1MinusValue.Minimum = 0;              // 最小値
            Con1MinusValue.Maximum = 100;            // 最大値
            Con1MinusValue.Format  = AiGainControl.Models.MathClass.GetFormat( Con1MinusValue );   // 小数点

            // 第2条件
            Con2AmpValue.Minimum = Con1AmpValue.Minimum;           // 最小値
            Con2AmpValue.Maximum = Con1AmpValue.Maximum;         // 最大値
            Con2AmpValue.Format = Con1AmpValue.Format;  // 小数点

            Con2TimesValue.Minimum = Con1TimesValue.Minimum;            // 最小値
            Con2TimesValue.Maximum = Con1TimesValue.Maximum;          // 最大値
            Con2TimesValue.Format = Con1TimesValue.Format; // 小数点

            Con2MinusValue.Minimum = Con1MinusValue.Minimum;            // 最小値
            Con2MinusValue.Maximum = Con1MinusValue.Maximum;          // 最大値
            Con2MinusValue.Format = Con1MinusValue.Format; // 小数点

            // 第3条件
            Con3AmpValue.Minimum = Con1AmpValue.Minimum;           // 最小値
            Con3AmpValue.Maximum = Con1AmpValue.Maximum;         // 最大値
            Con3AmpValue.Format = Con1AmpValue.Format;  // 小数点

            Con3TimesValue.Minimum = Con1TimesValue.Minimum;            // 最小値
            Con3TimesValue.Maximum = Con1TimesValue.Maximum;          // 最大値
            Con3TimesValue.Format = Con1TimesValue.Format; // 小数点

            Con3MinusValue.Minimum = Con1MinusValue.Minimum;            // 最小値
            Con3MinusValue.Maximum = Con1MinusValue.Maximum;          // 最大値
            Con3MinusValue.Format = Con1MinusValue.Format; // 小数点

            // 第4条件
            Con4AmpValue.Minimum = Con1AmpValue.Minimum;           // 最小値
            Con4AmpValue.Maximum = Con1AmpValue.Maximum;         // 最大値
            Con4AmpValue.Format = Con1AmpValue.Format;  // 小数点

            Con4TimesValue.Minimum = Con1TimesValue.Minimum;            // 最小値
            Con4TimesValue.Maximum = Con1TimesValue.Maximum;          // 最大値
            Con4TimesValue.Format = Con1TimesValue.Format; // 小数点

            Con4MinusValue.Minimum = Con1MinusValue.Minimum;            // 最小値
            Con4MinusValue.Maximum = Con1MinusValue.Maximum;          // 最大値
            Con4MinusValue.Format = Con1MinusValue.Format; // 小数点

            // 第5条件
            Con5AmpValue.Minimum = Con1AmpValue.Minimum;           // 最小値
            Con5AmpValue.Maximum = Con1AmpValue.Maximum;         // 最大値
            Con5AmpValue.Format = Con1AmpValue.Format;  // 小数点

            Con5TimesValue.Minimum = Con1TimesValue.Minimum;            // 最小値
            Con5TimesValue.Maximum = Con1TimesValue.Maximum;          // 最大値
            Con5TimesValue.Format = Con1TimesValue.Format; // 小数点

            Con5MinusValue.Minimum = Con1MinusValue.Minimum;            // 最小値
            Con5MinusValue.Maximum = Con1MinusValue.Maximum;          // 最大値
            Con5MinusValue.Format = Con1MinusValue.Format; // 小数点

            // 第6条件
            Con6AmpValue.Minimum = Con1AmpValue.Minimum;           // 最小値
            Con6AmpValue.Maximum = Con1AmpValue.Maximum;         // 最大値
            Con6AmpValue.Format = Con1AmpValue.Format;  // 小数点

            Con6TimesValue.Minimum = Con1TimesValue.Minimum;            // 最小値
            Con6TimesValue.Maximum = Con1TimesValue.Maximum;          // 最大値
            Con6TimesValue.Format = Con1TimesValue.Format; // 小数点

            Con6MinusValue.Minimum = Con1MinusValue.Minimum;            // 最小値
            Con6MinusValue.Maximum = Con1MinusValue.Maximum;          // 最大値
            Con6MinusValue.Format = Con1MinusValue.Format; // 小数点

            // 第7条件
            Con7AmpValue.Minimum = Con1AmpValue.Minimum;           // 最小値
            Con7AmpValue.Maximum = Con1AmpValue.Maximum;         // 最大値
            Con7AmpValue.Format = Con1AmpValue.Format;  // 小数点

            Con7TimesValue.Minimum = Con1TimesValue.Minimum;            // 最小値
            Con7TimesValue.Maximum = Con1TimesValue.Maximum;          // 最大値
            Con7TimesValue.Format = Con1TimesValue.Format; // 小数点

            Con7MinusValue.Minimum = Con1MinusValue.Minimum;            // 最小値
            Con7MinusValue.Maximum = Con1MinusValue.Maximum;          // 最大値
            Con7MinusValue.Format = Con1MinusValue.Format; // 小数点

            // 第8条件
            Con8AmpValue.Minimum = Con1AmpValue.Minimum;           // 最小値
            Con8AmpValue.Maximum = Con1AmpValue.Maximum;         // 最大値
            Con8AmpValue.Format = Con1AmpValue.Format;  // 小数点

            Con8TimesValue.Minimum = Con1TimesValue.Minimum;            // 最小値
            Con8TimesValue.Maximum = Con1TimesValue.Maximum;          // 最大値
            Con8TimesValue.Format = Con1TimesValue.Format; // 小数点

            Con8MinusValue.Minimum = Con1MinusValue.Minimum;            // 最小値
            Con8MinusValue.Maximum = Con1MinusValue.Maximum;          // 最大値
            Con8MinusValue.Format = Con1MinusValue.Format; // 小数点

            // 第9条件
            Con9AmpValue.Minimum = Con1AmpValue.Minimum;           // 最小値
            Con9AmpValue.Maximum = Con1AmpValue.Maximum;         // 最大値
            Con9AmpValue.Format = Con1AmpValue.Format;  // 小数点

            Con9TimesValue.Minimum = Con1TimesValue.Minimum;            // 最小値
            Con9TimesValue.Maximum = Con1TimesValue.Maximum;          // 最大値
            Con9TimesValue.Format = Con1TimesValue.Format; // 小数点

            Con9MinusValue.Minimum = Con1MinusValue.Minimum;            // 最小値
            Con9MinusValue.Maximum = Con1MinusValue.Maximum;          // 最大値
            Con9MinusValue.Format = Con1MinusValue.Format; // 小数点

            // 第10条件
            Con10AmpValue.Minimum = Con1AmpValue.Minimum;           // 最小値
            Con10AmpValue.Maximum = Con1AmpValue.Maximum;         // 最大値
            Con10AmpValue.Format = Con1AmpValue.Format;  // 小数点

            Con10TimesValue.Minimum = Con1TimesValue.Minimum;            // 最小値
            Con10TimesValue.Maximum = Con1TimesValue.Maximum;          // 最大値
            Con10TimesValue.Format = Con1TimesValue.Format; // 小数点

            Con10MinusValue.Minimum = Con1MinusValue.Minimum;            // 最小値
            Con10MinusValue.Maximum = Con1MinusValue.Maximum;          // 最大値
            Con10MinusValue.Format = Con1MinusValue.Format; // 小数点
        }

        /// <summary>
        /// 適正ゲイン調整設定(XML使用)の初期化を設定
        /// </summary>
        private void SetInitValue()
        {
            // Selecting 1 relies on InitSetting having added the No.1 candidate to the combo box.
            Param1Cmb.SelectedValue = 1;           // 編集パラメータNo.1選択
            // Only SpeedMode is assigned here; AdjustMode is not touched, and HodlSettingValue
            // saves only SpeedMode's state as TuningMode.
            SpeedMode.IsChecked = true;            // 速度パターン

            UsePrm67.IsChecked = true;             // 速度パターンチューニングで No.67 を使用する
            UsePrm72.IsChecked = true;             // 速度パターンチューニングで No.72 を使用する

            // Auto tuning defaults to off, even for the driver types where InitSetting left this
            // check box enabled.
            UseAutoTuning.IsChecked = false;       // 自動チューニングを使用する

            //--------------------
            // 安定性評価時
            //--------------------
            // 第1条件
            Stab1AmpValue.Value = 30;              // 振幅
            // Stability condition 1 defaults to amplitude 30 and weight 0.1, and condition 2 to
            // amplitude 5 and weight 0.02. All four lie inside the ranges set in InitSetting.
            Stab1WeightValue.Value = 0.1;            // 評価割合

            // 第2条件
            Stab2AmpValue.Value = 5;               // 振幅
            Stab2WeightValue.Value = 0.02;           // 評価割合

            //--------------------
            // 適正評価時
            //--------------------
            // 第1条件
            Con1AmpValue.Value = 30;                // 振幅
            // Conditions 1 to 3 have no use check box here and get their own defaults. Conditions
            // 4 to 10 below all start unchecked, with amplitude 30, multiplier 1 and subtraction
            // 0.
            Con1TimesValue.Value = 3;               // 倍率
            Con1MinusValue.Value = 10;              // 押しつけ力引きます

            // 第2条件
            Con2AmpValue.Value = 100;               // 振幅
            Con2TimesValue.Value = 3;               // 倍率
            Con2MinusValue.Value = 100;             // 押しつけ力引きます

            // 第3条件
            Con3AmpValue.Value = 1;                 // 振幅
            Con3TimesValue.Value = 100;             // 倍率
            Con3MinusValue.Value = 10;              // 押しつけ力引きます

            // 第4条件
            UseCon4.IsChecked = false;              // 第4条件の判定を使用する
            Con4AmpValue.Value = 30;                // 振幅
            Con4TimesValue.Value = 1;               // 倍率
            Con4MinusValue.Value = 0;               // 押しつけ力引きます

            // 第5条件
            UseCon5.IsChecked = false;              // 第5条件の判定を使用する
            Con5AmpValue.Value = 30;                // 振幅
            Con5TimesValue.Value = 1;               // 倍率
            Con5MinusValue.Value = 0;               // 押しつけ力引きます

            // 第6条件
            UseCon6.IsChecked = false;              // 第6条件の判定を使用する
            Con6AmpValue.Value = 30;                // 振幅
            Con6TimesValue.Value = 1;               // 倍率
            Con6MinusValue.Value = 0;               // 押しつけ力引きます

            // 第7条件
            UseCon7.IsChecked = false;              // 第7条件の判定を使用する
            Con7AmpValue.Value = 30;                // 振幅
            Con7TimesValue.Value = 1;               // 倍率
            Con7MinusValue.Value = 0;               // 押しつけ力引きます

            // 第8条件
            UseCon8.IsChecked = false;              // 第8条件の判定を使用する
            Con8AmpValue.Value = 30;                // 振幅
            Con8TimesValue.Value = 1;               // 倍率
            Con8MinusValue.Value = 0;               // 押しつけ力引きます

            // 第9条件
            UseCon9.IsChecked = false;              // 第9条件の判定を使用する
            Con9AmpValue.Value = 30;                // 振幅
            Con9TimesValue.Value = 1;               // 倍率
            Con9MinusValue.Value = 0;               // 押しつけ力引きます

            // 第10条件
            UseCon10.IsChecked = false;             // 第10条件の判定を使用する
            Con10AmpValue.Value = 30;               // 振幅
            Con10TimesValue.Value = 1;              // 倍率
            Con10MinusValue.Value = 0;              // 押しつけ力引きます
        }

        /// <summary>
        /// 適正ゲイン調整パラメータ初期化
        /// </summary>
        private void SetInitParamValue()
        {
            //--------------------
            // 設定パラメータ
            //--------------------
            AngleValue.Value = 0.1;                             // 角度
            // Angle and time constant default to 0.1, and MovePrm17 to 1, for every driver type.
            // During construction these overwrite any values read from the file.
            TimeValue.Value = 0.1;                              // 時定数
            MovePrm17Value.Value = 1;                           // フィードフォワード加算率 不感帯幅倍率

            // ドライバ種別が XSの場合
            if( _driverInfo.DriverType == ResourceManager.ResourceManager.XS_TYPE )
            {
                // XS defaults: MovePrm16 starts at its XS maximum of 80000, while Prm19 at 2000
                // and MovePrm19 at 7500 sit far below the 4194304 limit.
                Prm19Value.Value = 2000;                           // 速度偏差オーバーフロー
                MovePrm16Value.Value = 80000;                      // 第１速度レギュレータチューニング時 / 適正ゲイン調整時の速度パターン 目標速度
                MovePrm19Value.Value = 7500;                       // 位置偏差計数器 / 偏差オーバーフロー検出レベル
            }
            else
            {
                // Non-XS defaults: MovePrm16 again starts at its maximum, here 10000, while Prm19
                // at 200 and MovePrm19 at 1000 sit far below the 540672 limit.
                Prm19Value.Value = 200;                            // 速度偏差オーバーフロー
                MovePrm16Value.Value = 10000;                      // 第１速度レギュレータチューニング時 / 適正ゲイン調整時の速度パターン 目標速度
                MovePrm19Value.Value = 1000;                       // 位置偏差計数器 / 偏差オーバーフロー検出レベル
            }

        }

        /// <summary>
        /// 設定データから表示用データへ設定値を登録
        /// </summary>
        private void SetSettingValue()
        {
            // Reads _settingData without a null check. The constructor calls this only when the
            // load returned an object, and Window_IsVisibleChanged runs only after
            // HodlSettingValue has made sure one exists.
            Param1Cmb.SelectedValue = _settingData.CamCurvePrm1;                    // 編集パラメータNo.1

            // 速度パターンチューニング
            if( _settingData.TuningMode == true )
                SpeedMode.IsChecked = true;
            else
                AdjustMode.IsChecked = true;

            // The tuning mode is restored from the single TuningMode flag above: true checks
            // SpeedMode and false checks AdjustMode. This mirrors HodlSettingValue, which stores
            // only SpeedMode's state.
            UsePrm67.IsChecked = _settingData.TuningUsePrm67;        // 速度パターンチューニングで No.67 を使用する
            UsePrm72.IsChecked = _settingData.TuningUsePrm72;        // 速度パターンチューニングで No.72 を使用する
            // Disabling UseAutoTuning in InitSetting does not change IsChecked. For driver types
            // outside the five listed there, a true value read from the file is still shown, and
            // it is saved again by HodlSettingValue.
            UseAutoTuning.IsChecked = _settingData.AutoTuning;      // 自動チューニングを使用する

            //--------------------
            // 安定性評価時
            //--------------------
            // 第1条件
            Stab1AmpValue.Value = _settingData.Stab1Amplitude;                     // 振幅
            // Integer fields such as Stab1Amplitude are assigned to the controls' double values
            // here, the reverse of the int casts in HodlSettingValue, so a value that went through
            // a save comes back unchanged.
            Stab1WeightValue.Value = _settingData.Stab1Weight;                      // 評価割合

            // 第2条件
            Stab2AmpValue.Value = _settingData.Stab2Amplitude;                    // 振幅
            Stab2WeightValue.Value = _settingData.Stab2Weight;                    // 評価割合

            //--------------------
            // 適正評価時
            //--------------------
            // 第1条件
            Con1AmpValue.Value = _settingData.Condition1Amplitude;                    // 振幅
            Con1TimesValue.Value = _settingData.Condition1Times;                    // 倍率
            Con1MinusValue.Value = _settingData.Condition1Minus;                    // 押しつけ力引きます

            // 第2条件
            Con2AmpValue.Value = _settingData.Condition2Amplitude;                    // 振幅
            Con2TimesValue.Value = _settingData.Condition2Times;                    // 倍率
            Con2MinusValue.Value = _settingData.Condition2Minus;                    // 押しつけ力引きます

            // 第3条件
            Con3AmpValue.Value = _settingData.Condition3Amplitude;                    // 振幅
            Con3TimesValue.Value = _settingData.Condition3Times;                    // 倍率
            Con3MinusValue.Value = _settingData.Condition3Minus;                    // 押しつけ力引きます

            // 第4条件
            UseCon4.IsChecked = _settingData.Condition4Check;                    // 第4条件の判定を使用する
            // Each of conditions 4 to 10 restores its use flag together with its three values. A
            // condition switched off still keeps its numbers, ready for when it is switched back
            // on.
            Con4AmpValue.Value = _settingData.Condition4Amplitude;                    // 振幅
            Con4TimesValue.Value = _settingData.Condition4Times;                    // 倍率
            Con4MinusValue.Value = _settingData.Condition4Minus;                    // 押しつけ力引きます

            // 第5条件
            UseCon5.IsChecked = _settingData.Condition5Check;                    // 第5条件の判定を使用する
            Con5AmpValue.Value = _settingData.Condition5Amplitude;                    // 振幅
            Con5TimesValue.Value = _settingData.Condition5Times;                    // 倍率
            Con5MinusValue.Value = _settingData.Condition5Minus;                    // 押しつけ力引きます

            // 第6条件
            UseCon6.IsChecked = _settingData.Condition6Check;                    // 第6条件の判定を使用する
            Con6AmpValue.Value = _settingData.Condition6Amplitude;                    // 振幅
            Con6TimesValue.Value = _settingData.Condition6Times;                    // 倍率
            Con6MinusValue.Value = _settingData.Condition6Minus;                    // 押しつけ力引きます

            // 第7条件
            UseCon7.IsChecked = _settingData.Condition7Check;                    // 第7条件の判定を使用する
            Con7AmpValue.Value = _settingData.Condition7Amplitude;                    // 振幅
            Con7TimesValue.Value = _settingData.Condition7Times;                    // 倍率
            Con7MinusValue.Value = _settingData.Condition7Minus;                    // 押しつけ力引きます

            // 第8条件
            UseCon8.IsChecked = _settingData.Condition8Check;                    // 第8条件の判定を使用する
            Con8AmpValue.Value = _settingData.Condition8Amplitude;                    // 振幅
            Con8TimesValue.Value = _settingData.Condition8Times;                    // 倍率
            Con8MinusValue.Value = _settingData.Condition8Minus;                    // 押しつけ力引きます

            // 第9条件
            UseCon9.IsChecked = _settingData.Condition9Check;                    // 第9条件の判定を使用する
            Con9AmpValue.Value = _settingData.Condition9Amplitude;                    // 振幅
            Con9TimesValue.Value = _settingData.Condition9Times;                    // 倍率
            Con9MinusValue.Value = _settingData.Condition9Minus;                    // 押しつけ力引きます

            // 第10条件
            UseCon10.IsChecked = _settingData.Condition10Check;                    // 第10条件の判定を使用する
            Con10AmpValue.Value = _settingData.Condition10Amplitude;                    // 振幅
            Con10TimesValue.Value = _settingData.Condition10Times;                    // 倍率
            Con10MinusValue.Value = _settingData.Condition10Minus;                    // 押しつけ力引きます
        }

        /// <summary>
        /// 設定データから表示用データへ設定値を登録( 適正ゲイン調整パラメータ )
        /// </summary>
        private void SetSettingParamValue()
        {
            //--------------------
            // 設定パラメータ
            //--------------------
            AngleValue.Value = _settingData.Angle;                  // 角度
            // Unlike SetInitParamValue, this copies the held adjustment parameters with no
            // driver-type split. The limits already differ by driver type through the ranges set
            // in InitSetting.
            TimeValue.Value = _settingData.Time;                    // 時定数
            MovePrm17Value.Value = _settingData.MovePrm17;          // フィードフォワード加算率 不感帯幅倍率
            // Prm19, MovePrm16 and MovePrm19 are held as int and shown as double, so they always
            // reach the controls as whole numbers.
            Prm19Value.Value = _settingData.Prm19;                  // 速度偏差オーバーフロー
            MovePrm16Value.Value = _settingData.MovePrm16;          // 第１速度レギュレータチューニング時 / 適正ゲイン調整時の速度パターン 目標速度
            MovePrm19Value.Value = _settingData.MovePrm19;          // 位置偏差計数器 / 偏差オーバーフロー検出レベル

        }

        /// <summary>
        /// 適正ゲイン調整設定(XML使用)の値を保持
        /// </summary>
        public void HodlSettingValue()
        {
            // This is null only on the constructor's call when the XML load yielded nothing. After
            // that, _settingData is never reassigned, and this method only overwrites its fields.
            if( _settingData == null )
                _settingData = new ResourceManager.XML.XmlAIGainSettings();

            // The cast needs SelectedValue to hold an int. With no item selected it is null, and
            // unboxing null to int throws.
            _settingData.CamCurvePrm1 = (int)Param1Cmb.SelectedValue;                         // 編集パラメータNo.1
            // Only SpeedMode is saved, so false means AdjustMode on reload. GetValueOrDefault
            // turns an indeterminate (null) check state into false, here and for every check box
            // below.
            _settingData.TuningMode = SpeedMode.IsChecked.GetValueOrDefault();                        // 速度パターンチューニング

            _settingData.TuningUsePrm67 = UsePrm67.IsChecked.GetValueOrDefault();                     // 速度パターンチューニングで No.67 を使用する
            _settingData.TuningUsePrm72 = UsePrm72.IsChecked.GetValueOrDefault();                     // 速度パターンチューニングで No.72 を使用する

            _settingData.AutoTuning = UseAutoTuning.IsChecked.GetValueOrDefault();                    // 自動チューニングを使用する

            //--------------------
            // 安定性評価時
            //--------------------
            // 第1条件
            _settingData.Stab1Amplitude = (int)Stab1AmpValue.Value;                       // 振幅
            // Weights, angle and time constant are kept as doubles. Amplitudes, multipliers,
            // subtraction values and the No.16/17/19 parameters are truncated toward zero by the
            // int cast, so an entry of 30.7 is stored as 30.
            _settingData.Stab1Weight = Stab1WeightValue.Value;                      // 評価割合

            // 第2条件
            _settingData.Stab2Amplitude = (int)Stab2AmpValue.Value;                      // 振幅
            _settingData.Stab2Weight = Stab2WeightValue.Value;                      // 評価割合

            //--------------------
            // 適正評価時
            //--------------------
            // 第1条件
            _settingData.Condition1Amplitude = (int)Con1AmpValue.Value;                      // 振幅
            _settingData.Condition1Times = (int)Con1TimesValue.Value;                      // 倍率
            _settingData.Condition1Minus = (int)Con1MinusValue.Value;                      // 押しつけ力引きます

            // 第2条件
            _settingData.Condition2Amplitude = (int)Con2AmpValue.Value;                      // 振幅
            _settingData.Condition2Times = (int)Con2TimesValue.Value;                      // 倍率
            _settingData.Condition2Minus = (int)Con2MinusValue.Value;                      // 押しつけ力引きます

            // 第3条件
            _settingData.Condition3Amplitude = (int)Con3AmpValue.Value;                      // 振幅
            _settingData.Condition3Times = (int)Con3TimesValue.Value;                      // 倍率
            _settingData.Condition3Minus = (int)Con3MinusValue.Value;                      // 押しつけ力引きます

            // 第4条件
            _settingData.Condition4Check = UseCon4.IsChecked.GetValueOrDefault();                     // 第4条件の判定を使用する
            // Use flags and values are saved independently, so an unchecked condition still writes
            // its amplitude, multiplier and subtraction value.
            _settingData.Condition4Amplitude = (int)Con4AmpValue.Value;                      // 振幅
            _settingData.Condition4Times = (int)Con4TimesValue.Value;                      // 倍率
            _settingData.Condition4Minus = (int)Con4MinusValue.Value;                      // 押しつけ力引きます

            // 第5条件
            _settingData.Condition5Check = UseCon5.IsChecked.GetValueOrDefault();                     // 第5条件の判定を使用する
            _settingData.Condition5Amplitude = (int)Con5AmpValue.Value;                      // 振幅
            _settingData.Condition5Times = (int)Con5TimesValue.Value;                      // 倍率
            _settingData.Condition5Minus = (int)Con5MinusValue.Value;                      // 押しつけ力引きます

            // 第6条件
            _settingData.Condition6Check = UseCon6.IsChecked.GetValueOrDefault();                     // 第6条件の判定を使用する
            _settingData.Condition6Amplitude = (int)Con6AmpValue.Value;                      // 振幅
            _settingData.Condition6Times = (int)Con6TimesValue.Value;                      // 倍率
            _settingData.Condition6Minus = (int)Con6MinusValue.Value;                      // 押しつけ力引きます

            // 第7条件
            _settingData.Condition7Check = UseCon7.IsChecked.GetValueOrDefault();                     // 第7条件の判定を使用する
            _settingData.Condition7Amplitude = (int)Con7AmpValue.Value;                      // 振幅
            _settingData.Condition7Times = (int)Con7TimesValue.Value;                      // 倍率
            _settingData.Condition7Minus = (int)Con7MinusValue.Value;                      // 押しつけ力引きます

            // 第8条件
            _settingData.Condition8Check = UseCon8.IsChecked.GetValueOrDefault();                     // 第8条件の判定を使用する
            _settingData.Condition8Amplitude = (int)Con8AmpValue.Value;                      // 振幅
            _settingData.Condition8Times = (int)Con8TimesValue.Value;                      // 倍率
            _settingData.Condition8Minus = (int)Con8MinusValue.Value;                      // 押しつけ力引きます

            // 第9条件
            _settingData.Condition9Check = UseCon9.IsChecked.GetValueOrDefault();                     // 第9条件の判定を使用する
            _settingData.Condition9Amplitude = (int)Con9AmpValue.Value;                      // 振幅
            _settingData.Condition9Times = (int)Con9TimesValue.Value;                      // 倍率
            _settingData.Condition9Minus = (int)Con9MinusValue.Value;                      // 押しつけ力引きます

            // 第10条件
            _settingData.Condition10Check = UseCon10.IsChecked.GetValueOrDefault();                    // 第10条件の判定を使用する
            _settingData.Condition10Amplitude = (int)Con10AmpValue.Value;                      // 振幅
            _settingData.Condition10Times = (int)Con10TimesValue.Value;                      // 倍率
            _settingData.Condition10Minus = (int)Con10MinusValue.Value;                      // 押しつけ力引きます

            //--------------------
            // 適正ゲイン調整パラメータ
            //--------------------
            _settingData.Angle = AngleValue.Value;                      // 角度
            // The adjustment parameters are held here as well, so OK keeps the user's values. On
            // the constructor's call, though, they are the driver defaults from SetInitParamValue,
            // not the file's values.
            _settingData.Time = TimeValue.Value;                        // 時定数
            // The largest allowed value, 4194304 for XS drivers, fits in an int, so the cast only
            // drops any fractional part.
            _settingData.Prm19 = (int)Prm19Value.Value;                       // 速度偏差オーバーフロー
            _settingData.MovePrm16 = (int)MovePrm16Value.Value;               // 第１速度レギュレータチューニング時 / 適正ゲイン調整時の速度パターン 目標速度
            _settingData.MovePrm17 = (int)MovePrm17Value.Value;               // フィードフォワード加算率 不感帯幅倍率
            _settingData.MovePrm19 = (int)MovePrm19Value.Value;               // 位置偏差計数器 / 偏差オーバーフロー検出レベル
        }
        #endregion
    }
}
