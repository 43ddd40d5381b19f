/*
 * Manages five rows, each linking a wave type to a scale combo box, a maximum combo box and a unit
 * text block, and passes their UI events on to outside subscribers. The constructor builds the
 * rows in a fixed order. SetInitMaxCmb must then run to give each maximum combo box its choices,
 * initial index, maximum value, display range and unit from WaveTypeData. Lookups accept either a
 * combo box, read through the wave type stored in its Tag, or a wave type, with speed and current
 * command types mapped to their feedback rows. A private flag, set while the control changes a
 * maximum combo box itself, lets the max-change handler ignore those changes.
 */
using MonitorSpeedControl;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static MonitorSpeedControl.WaveTypeData;
using ResourceManager;

namespace MonitorSpeedChControl
{
    /// <summary>
    /// ScaleSettingCtl.xaml の相互作用ロジック
    /// </summary>
    public partial class ScaleSettingCtl : UserControl
    {
        #region メンバー変数
        /// <summary>
        /// True only while SetComboUnit fills a maximum combo box, so ChMax_TextChanged drops the
        /// events raised by that programmatic change.
        /// </summary>
        private bool _ChMaxCombChangePg = false;
        #endregion

        #region プロパティ

        #endregion

        #region イベント
        public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
        public event SelectionChangedEventHandler? OnScaleCmb_SelectionChanged;

        /// <summary>
        /// Inside this class the name EventHandler refers to this nested delegate, which takes
        /// RoutedEventArgs, not to System.EventHandler.
        /// </summary>
        public delegate void EventHandler(object sender, RoutedEventArgs e);
        public event EventHandler? OnChMax_TextChanged;
        #endregion

        /// <summary>
        /// Holds one row per wave type, in the order the constructor adds them; the last entry is
        /// the fallback returned by GetWaveTypeSettingItem.
        /// </summary>
        List<WaveScaleSettingItem> _waveScaleSettingList = new List<WaveScaleSettingItem>();
        /// <summary>
        /// These paths bind the combo boxes to a dictionary: the key becomes SelectedValue and the
        /// value is the text shown.
        /// </summary>
        private readonly String CMB_SELECTED_PATH = "Key";
        private readonly String CMB_DISPLAY_PATH = "Value";
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ScaleSettingCtl()
        {
            InitializeComponent();
            // Order matters because the last row added, OTHER, is the lookup fallback; each item
            // also stores its wave type in the controls' Tag, which the combo-box lookups read
            // back.
            _waveScaleSettingList.Add(new WaveScaleSettingItem(WaveTypeKeyVal.MOVE_POSI, Wave0ScaleCmb, Wave0MaxCmb, Wave0TextUnit));
            _waveScaleSettingList.Add(new WaveScaleSettingItem(WaveTypeKeyVal.SPEED_FB, Wave1ScaleCmb, Wave1MaxCmb, Wave1TextUnit));
            _waveScaleSettingList.Add(new WaveScaleSettingItem(WaveTypeKeyVal.I_FB, Wave2ScaleCmb, Wave2MaxCmb, Wave2TextUnit));
            _waveScaleSettingList.Add(new WaveScaleSettingItem(WaveTypeKeyVal.POSITION_DEVIATION, Wave3ScaleCmb, Wave3MaxCmb, Wave3TextUnit));
            _waveScaleSettingList.Add(new WaveScaleSettingItem(WaveTypeKeyVal.OTHER, Wave4ScaleCmb, Wave4MaxCmb, Wave4TextUnit));
        }
        #region スタイル設定
        /// <summary>
        /// 各画面のスタイルを設定する
        /// </summary>
        /// <param name="lang">言語</param>
        public void SetStyle(string lang)
        {
            // Only English switches the speed and current name text blocks to the English style
            // from the grid resources; other languages keep the styles set in XAML.
            if (lang != ResourceManager.ResourceManager.LANG_ENGLISH)
            {
                return;
            }
            Style enTextBlockStyle = SpeedScaleGrid.Resources["enTextBlockStyle"] as Style;
            Wave1Type.Style = enTextBlockStyle;
            Wave2Type.Style = enTextBlockStyle;
        }
        #endregion

        /// <summary>
        /// 各行の波形名を設定する（速度・電流の指令は FB の行で表示する）
        /// </summary>
        /// <param name="resource">文字列リソース</param>
        public void SetWaveName(ResourceManager.ResourceManager resource)
        {
            // The MOVE_POSI row is labelled with the order-wave text, and the speed and current
            // rows show the FB names because command waves share those rows.
            Wave0Type.Text = resource.getLanguage("RES_ID_SPEED_MONITOR_WAVE_ORDER");
            Wave1Type.Text = resource.getLanguage("RES_ID_SPEED_MONITOR_WAVE_SPEED_FB");
            Wave2Type.Text = resource.getLanguage("RES_ID_SPEED_MONITOR_WAVE_I_FB");
            Wave3Type.Text = resource.getLanguage("RES_ID_SPEED_MONITOR_WAVE_POSITION_DEVIATION");
            Wave4Type.Text = resource.getLanguage("RES_ID_SPEED_MONITOR_WAVE_OTHER");
        }

        /// <summary>
        /// 初期最大値を設定する ComboBox に初期値を設定する
        /// </summary>
        /// <param name="waveTypeData">選択値リスト</param>
        public void SetInitMaxCmb(WaveTypeData waveTypeData)
        {
            // For each row, fetches the settings keyed by the row's wave type and applies them to
            // that row's maximum combo box and unit text.
            for (int i = 0; i < _waveScaleSettingList.Count; i++)
            {
                WaveScaleSettingItem settingItem = _waveScaleSettingList[i];
                WaveTypeItem? waveTypeItem = waveTypeData.GetWaveTypeItem(settingItem.WaveTypeNo);
                SetComboUnit(settingItem, waveTypeItem);
            }
        }

        /// <summary>
        /// WaveTypeItem が持つ情報を使用する
        /// </summary>
        /// <param name="item">WaveScaleSettingItem の情報</param>
        /// <param name="waveTypeItem">WaveTypeItem の情報</param>
        private void SetComboUnit(WaveScaleSettingItem item, WaveTypeItem waveTypeItem)
        {
            _ChMaxCombChangePg = true; // ComboBox の SelectionChanged イベント発行を抑止する
            ComboBox cmb = item.MaxCmb;
            cmb.ItemsSource = waveTypeItem.MaxComboDic;
            cmb.SelectedValuePath = CMB_SELECTED_PATH;
            cmb.DisplayMemberPath = CMB_DISPLAY_PATH;
            // Selecting the initial index can raise change events; the flag set above keeps them
            // from reaching subscribers.
            cmb.SelectedIndex = waveTypeItem.MaxComboIndexInit;
            // Max 値は MaxCmb の SelectedValue から取得する
            int key = (int)cmb.SelectedValue;
            // The displayed value for the selected key is converted to an integer and becomes
            // MaxValue; for example, an entry shown as "500" gives MaxValue 500.
            int val = Convert.ToInt32(waveTypeItem.MaxComboDic[key]);
            item.MaxValue = val;
            item.ShowMin = waveTypeItem.ShowMin;
            item.ShowMax = waveTypeItem.ShowMax;
            item.UnitString.Text = waveTypeItem.ShowWaveUnit;
            // Cleared only after every assignment, so that later user changes reach subscribers;
            // if a step above throws, the flag stays true and max-change events stay suppressed.
            _ChMaxCombChangePg = false;
        }

        /// <summary>
        /// WaveScaleSettingItem のリストを返す
        /// </summary>
        /// <returns>WaveScaleSettingItem のリスト</returns>
        public List<WaveScaleSettingItem> GetScaleDataList()
        {
            // Returns the field itself, not a copy, so callers see and change the same row objects
            // the control uses.
            return _waveScaleSettingList;
        }

        /// <summary>
        /// WaveTypeNo の Wave に対象の Wave が含まれているか判定する
        /// </summary>
        /// <param name="comboBox">判定対象の ComboBox</param>
        /// <param name="targetWaveTypeNo">対象の Wave No</param>
        /// <returns></returns>
        public bool IsTargetContainsWave(ComboBox comboBox, WaveTypeKeyVal targetWaveTypeNo)
        {
            // ComboBox の Tag から波形を判定
            WaveTypeKeyVal waveTypeNo = (WaveTypeKeyVal)comboBox.Tag;
            // Matches directly on the Tag's wave type. For example, the Wave1 combo box (Tag
            // SPEED_FB) matches SPEED_FB, and also SPEED_OPE below, but not I_OPE.
            if(targetWaveTypeNo == waveTypeNo)
            {
                return true;
            }
            // 操作指令か
            if(targetWaveTypeNo == WaveTypeKeyVal.SPEED_OPE)
            {
                if(waveTypeNo == WaveTypeKeyVal.SPEED_FB)
                {
                    return true;
                }
            }
            else if(targetWaveTypeNo == WaveTypeKeyVal.I_OPE)
            {
                if (waveTypeNo == WaveTypeKeyVal.I_FB)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 対象の Wave 表示項目情報を返す
        /// </summary>
        /// <param name="comboBox">対象の Wave 情報を表示しているコンボボックス</param>
        /// <returns>Wave 表示項目情報</returns>
        public WaveScaleSettingItem GetWaveTypeSettingItem(ComboBox comboBox)
        {
            // ComboBox の Tag から波形を判定
            WaveTypeKeyVal waveTypeNo = (WaveTypeKeyVal)comboBox.Tag;
            // The Tag must hold a WaveTypeKeyVal, as set by WaveScaleSettingItem; a null or other
            // Tag makes the cast above throw.
            return GetWaveTypeSettingItem(waveTypeNo);
        }

        /// <summary>
        /// 対象の Wave 表示項目情報を返す
        /// </summary>
        /// <param name="waveTypeNo">対象の波形 NO</param>
        /// <returns>Wave 表示項目情報</returns>
        public WaveScaleSettingItem GetWaveTypeSettingItem(WaveTypeKeyVal waveTypeNo)
        {
            // Command types map to their FB rows, as in IsTargetContainsWave, so a command wave
            // uses the same scale controls as its feedback.
            WaveTypeKeyVal tmpWaveNo = waveTypeNo;
            // 操作指令は FB と同じ取り扱いにする
            if (tmpWaveNo == WaveTypeKeyVal.SPEED_OPE)
            {
                tmpWaveNo = WaveTypeKeyVal.SPEED_FB;
            }
            else if (tmpWaveNo == WaveTypeKeyVal.I_OPE)
            {
                tmpWaveNo = WaveTypeKeyVal.I_FB;
            }

            for (int i = 0; i < _waveScaleSettingList.Count; i++)
            {
                if (_waveScaleSettingList[i].WaveTypeNo == tmpWaveNo)
                {
                    return _waveScaleSettingList[i];
                }
            }
            // When no row matches, the last row as built (OTHER) is returned, so any wave type
            // without its own row uses OTHER's controls. The constructor always adds five rows, so
            // the index is never negative.
            return _waveScaleSettingList[_waveScaleSettingList.Count - 1];
        }

        /// <summary>
        /// スケール設定のコンボボックス選択変更イベント
        /// </summary>
        /// <param name="sender">スケール設定の ComboBox</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void Ch_ScaleCmb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes scale-combo changes on unchanged; with no subscriber there is nothing to
            // invoke, so it returns.
            if (null == OnScaleCmb_SelectionChanged)
            {
                return;    // 外部 公開のメソッドがなければ何もしないで本メソッドを抜ける
            }
            OnScaleCmb_SelectionChanged(sender, e);//外部 公開のメソッド
        }
        /// <summary>
        /// チャネル情報設定コントロールのMaxComboBoxの変更イベント
        /// </summary>
        /// <param name="sender">WaveNMaxCmb</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ChMax_TextChanged(object sender, RoutedEventArgs e)
        {
            if (null == OnChMax_TextChanged)
            {
                return;    // 外部 公開のメソッドがなければ何もしないで本メソッドを抜ける
            }
            // Checks for a subscriber first, then skips events caused by SetComboUnit's own
            // changes, so only user edits reach OnChMax_TextChanged.
            if(_ChMaxCombChangePg)
            {   // 初期設定変更によるイベントの時は本メソッドを抜ける
                return;
            }
            OnChMax_TextChanged(sender, e);//外部 公開のメソッド
        }
    }

    /// <summary>
    /// ScaleSettingCtl 内の WaveScaleSettingItem クラス
    /// </summary>
    public class WaveScaleSettingItem
    {
        // Wave種類
        public WaveTypeKeyVal WaveTypeNo { get; set; }
        // スケール
        public ComboBox ScaleCmb { get; set; }
        // 最大値
        public ComboBox MaxCmb { get; set; }
        // 単位文字列
        public TextBlock UnitString { get; set; }

        // 最大値
        public double MaxValue { get; set; } = 100;

        //最小値
        public double ShowMin { get; set; } = 4;

        // 最大値
        public double ShowMax { get; set; } = 100000;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="waveTypeNo">表示する Wave NO</param>
        /// <param name="scaleCmb">Y軸Scale</param>
        /// <param name="maxCmb">Y軸Max</param>
        /// <param name="unitString">Unit</param>
        public WaveScaleSettingItem(WaveTypeKeyVal waveTypeNo, ComboBox scaleCmb, ComboBox maxCmb, TextBlock unitString)
        {
            // Until SetComboUnit runs, MaxValue, ShowMin and ShowMax keep their defaults of 100, 4
            // and 100000.
            WaveTypeNo = waveTypeNo;
            ScaleCmb = scaleCmb;
            MaxCmb = maxCmb;
            UnitString = unitString;

            // The Tags let handlers and lookups recover the row's wave type from the sender
            // control alone.
            ScaleCmb.Tag = waveTypeNo;
            MaxCmb.Tag = waveTypeNo;
            UnitString.Tag = waveTypeNo;

        }
    }
}
