/*
 * A WPF user control that keeps a fixed list of six channel settings, CH0 to CH5, each with two
 * visibility check boxes, a name text block and a line colour. The constructor builds this list
 * after the XAML elements exist. SetInitValue then gives CH0 and CH1 their wave types and fills in
 * the units and scrollbar start values from a WaveTypeData. Host code reads the list or single
 * entries, counts checked boxes for the left scale (ViewCheckBox1) and the right scale
 * (ViewCheckBox2), and renames or clears channels. Check-box changes are passed on through
 * OnChLeftChecked and OnChChecked, and every lookup from a control goes through the channel number
 * stored in its Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MonitorSpeedControl;

namespace MonitorSpeedChControl
{
    /// <summary>
    /// ChSettingCtl.xaml の相互作用ロジック
    /// </summary>
    public partial class ChSettingCtl : UserControl
    {
        #region Dependency Property
        /// <summary>
        /// Registers ScopeName as a dependency property with an empty-string default, so it can be
        /// set or bound from XAML.
        /// </summary>
        public static readonly DependencyProperty ScopeNameProperty =
            DependencyProperty.Register("ScopeName", typeof(string), typeof(ChSettingCtl), new PropertyMetadata(string.Empty));

        public string ScopeName
        {
            get { return (string)GetValue(ScopeNameProperty); }
            set { SetValue(ScopeNameProperty, value); }
        }
        #endregion Dependency Property

        /// <summary>
        /// Placeholder text that ClearChName writes into the name text block of each channel it
        /// resets.
        /// </summary>
        private readonly string CH_NAME_UNDEFINE = "***";

        /// <summary>
        /// The list index equals the channel number because CreateChDataList adds CH0 to CH5 in
        /// order, and GetChSettingItem and SetChName rely on this when they index directly.
        /// </summary>
        private List<WaveViewSettingItem> WaveViewSettingList = new List<WaveViewSettingItem>();  // 波形Viewクラスリスト

        #region Constructer
        /// <summary>
        /// コンストラクター
        /// </summary>
        public ChSettingCtl()
        {
            // InitializeComponent must run first: the named check boxes and text blocks are null
            // until it does, and WaveViewSettingItem writes to their Tag.
            InitializeComponent();

            CreateChDataList();
        }

        /// <summary>
        /// ChDataListクラス設定
        /// </summary>
        private void CreateChDataList()
        {
            // ※WaveTypeNoはここでは設定しない
            WaveViewSettingList.Add(
                new WaveViewSettingItem(0, Ch0ViewCheckBox1, Ch0ViewCheckBox2, Ch0Type, "CH0", "#F6AA00"));

            // Each entry's first argument matches its position in the list, which keeps the
            // channel-number-as-index lookups valid.
            WaveViewSettingList.Add(
                new WaveViewSettingItem(1, Ch1ViewCheckBox1, Ch1ViewCheckBox2, Ch1Type, "CH1", "#03AF7A"));

            WaveViewSettingList.Add(
                new WaveViewSettingItem(2, Ch2ViewCheckBox1, Ch2ViewCheckBox2, Ch2Type, "CH2", "#FF4B00"));

            WaveViewSettingList.Add(
                new WaveViewSettingItem(3, Ch3ViewCheckBox1, Ch3ViewCheckBox2, Ch3Type, "CH3", "#804000"));

            WaveViewSettingList.Add(
                new WaveViewSettingItem(4, Ch4ViewCheckBox1, Ch4ViewCheckBox2, Ch4Type, "CH4", "#005AFF"));

            WaveViewSettingList.Add(
                new WaveViewSettingItem(5, Ch5ViewCheckBox1, Ch5ViewCheckBox2, Ch5Type, "CH5", "#4DC4FF"));
        }

        /// <summary>
        /// 初期値設定
        /// </summary>
        public void SetInitValue(WaveTypeData waveTypeData)
        {
            // Each wave type is assigned before SetUnitString runs, because SetUnitString looks up
            // the unit by the type passed to it.
            WaveViewSettingItem ch0 = WaveViewSettingList[0];
            ch0.WaveTypeNo = WaveTypeData.WaveTypeKeyVal.MOVE_POSI;
            SetUnitString(waveTypeData, ch0.WaveTypeNo, ch0);

            WaveViewSettingItem ch1 = WaveViewSettingList[1];
            ch1.WaveTypeNo = WaveTypeData.WaveTypeKeyVal.SPEED_FB;
            SetUnitString(waveTypeData, ch1.WaveTypeNo, ch1);

            // SetScrollbarValue is handed CH1's type, but it recomputes the start value for every
            // channel from that channel's own WaveTypeNo.
            SetScrollbarValue(waveTypeData, ch1.WaveTypeNo);
        }

        /// <summary>
        /// 単位文字列設定
        /// </summary>
        /// <param name="waveTypeNo"></param>
        /// <param name="waveViewSettingItem"></param>
        private static void SetUnitString(WaveTypeData waveTypeData, WaveTypeData.WaveTypeKeyVal waveTypeNo, WaveViewSettingItem waveViewSettingItem)
        {
            // When no item exists for the type, the method returns early and UnitString keeps
            // whatever value it had before.
            WaveTypeItem item = waveTypeData.GetWaveTypeItem(waveTypeNo);
            if (item == null)
            {
                return;
            }
            waveViewSettingItem.UnitString = item.ShowWaveUnit;
        }

        /// <summary>
        /// スクロールバー初期値設定
        /// </summary>
        /// <param name="waveTypeData"></param>
        /// <param name="waveTypeNo"></param>
        private void SetScrollbarValue(WaveTypeData waveTypeData, WaveTypeData.WaveTypeKeyVal waveTypeNo)
        {
            // Channels whose wave type has no item are skipped, so their ScrollbarValue is left
            // unchanged.
            for (int i = 0; i < WaveViewSettingList.Count; i++)
            {
                WaveViewSettingItem waveViewSettingItem = WaveViewSettingList[i];
                WaveTypeItem item = waveTypeData.GetWaveTypeItem(waveViewSettingItem.WaveTypeNo);
                if (item == null)
                {
                    continue;
                }
                // Convert.ToInt32 parses the entry at the initial index and throws FormatException
                // if the text is not a number.
                int maxComboNo = Convert.ToInt32(item.MaxComboDic[item.MaxComboIndexInit]);
                // The stored value is the negated number; for example, an entry of "100" gives a
                // ScrollbarValue of -100.
                waveViewSettingItem.ScrollbarValue = -1 * maxComboNo;
            }
        }

        #endregion Constructer

        #region Public Method

        /// <summary>
        /// ChData（波形グラフ設定のクラス）リスト取得
        /// </summary>
        /// <returns></returns>
        public List<WaveViewSettingItem> GetChDataList()
        {
            // Returns the live list rather than a copy, so callers that change items change this
            // control's state.
            return WaveViewSettingList;
        }

        /// <summary>
        /// ChData（波形グラフ設定のクラス）設定取得
        /// </summary>
        /// <param name="chNo"></param>
        /// <returns></returns>
        public WaveViewSettingItem GetChSettingItem(int chNo)
        {
            // Only chNo values at or above the count return null; a negative chNo passes this test
            // and makes the indexer throw ArgumentOutOfRangeException.
            if ((WaveViewSettingList == null) || (WaveViewSettingList.Count <= chNo))
            {
                return null;
            }
            return WaveViewSettingList[chNo];
        }

        /// <summary>
        /// ChData（波形グラフ設定のクラス）設定取得
        /// </summary>
        /// <param name="checkBox"></param>
        /// <returns></returns>
        public WaveViewSettingItem GetChSettingItem(CheckBox checkBox)
        {
            // Unboxes the Tag that WaveViewSettingItem set; a check box whose Tag is not a boxed
            // int makes this cast throw.
            int chNo = (int)checkBox.Tag;
            return GetChSettingItem(chNo);
        }

        /// <summary>
        /// 表示中のChのアイテム数（左）
        /// </summary>
        /// <returns></returns>
        public int GetChSelectCountLeft()
        {
            int selectedCount = 0;
            foreach (WaveViewSettingItem waveViewSetting in WaveViewSettingList)
            {
                // IsChecked is a bool?, so "!= false" counts both checked and indeterminate (null)
                // boxes as shown.
                if (waveViewSetting.ViewCheckBox1.IsChecked != false)
                {
                    selectedCount++;
                }
            }
            return selectedCount;
        }

        /// <summary>
        /// 他に表示中のChアイテムのチェックボックスNoのリスト取得
        /// </summary>
        /// <param name="chNo"></param>
        /// <param name="isLeft"></param>
        /// <returns></returns>
        public List<int> GetSelectOtherChNo(int chNo, bool isLeft)
        {
            // isLeft selects the ViewCheckBox1 column; otherwise the ViewCheckBox2 column is
            // scanned.
            if (isLeft)
            {
                return GetSelectOtherChNoLeft(chNo);
            }
            return GetSelectOtherChNoRight(chNo);
        }

        /// <summary>
        /// 他に表示中のChアイテムのチェックボックスNoのリスト取得（左）
        /// </summary>
        /// <param name="chNo"></param>
        /// <returns></returns>
        private List<int> GetSelectOtherChNoLeft(int chNo)
        {
            List<int> ret = new List<int>();
            foreach (WaveViewSettingItem waveViewSetting in WaveViewSettingList)
            {
                if (waveViewSetting.ViewCheckBox1.IsChecked != false)
                {
                    // The channel number comes from the check box's Tag, and the caller's own chNo
                    // is left out; for example, with CH0 and CH2 checked and chNo 0, the result is
                    // [2].
                    int targetChNo = (int)waveViewSetting.ViewCheckBox1.Tag;
                    if (targetChNo != chNo)
                    {
                        ret.Add(targetChNo);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 他に表示中のChアイテムのチェックボックスNoのリスト取得（右）
        /// </summary>
        /// <param name="chNo"></param>
        /// <returns></returns>
        private List<int> GetSelectOtherChNoRight(int chNo)
        {
            List<int> ret = new List<int>();
            foreach (WaveViewSettingItem waveViewSetting in WaveViewSettingList)
            {
                if (waveViewSetting.ViewCheckBox2.IsChecked != false)
                {
                    // Same rule as the left-hand scan, applied to ViewCheckBox2, with
                    // indeterminate boxes also counted as shown.
                    int targetChNo = (int)waveViewSetting.ViewCheckBox2.Tag;
                    if (targetChNo != chNo)
                    {
                        ret.Add(targetChNo);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 表示中のChのアイテム数（右）
        /// </summary>
        /// <returns></returns>
        public int GetChSelectCountRight()
        {
            int selectedCount = 0;
            foreach (WaveViewSettingItem waveViewSetting in WaveViewSettingList)
            {
                // Indeterminate right-hand boxes are counted here as well, matching
                // GetChSelectCountLeft.
                if (waveViewSetting.ViewCheckBox2.IsChecked != false)
                {
                    selectedCount++;
                }
            }
            return selectedCount;
        }

        /// <summary>
        /// 表示中のChの合計アイテム数（左目盛り＋右目盛り）
        /// </summary>
        /// <returns></returns>
        public int GetChSelectCount()
        {
            // 左右の数を加算する
            return GetChSelectCountLeft() + GetChSelectCountRight();
        }

        /// <summary>
        /// 目盛り用CheckboxにひもづくChの番号を取得
        /// </summary>
        /// <param name="checkBox"></param>
        /// <returns></returns>
        public int GetChNo(CheckBox checkBox)
        {
            // Performs the same unboxing as GetChSettingItem(CheckBox), without the list-range
            // check.
            return (int)checkBox.Tag;
        }

        /// <summary>
        /// Ch名称設定
        /// </summary>
        /// <param name="chNo">Ch番号</param>
        public void SetChName(WaveTypeData waveTypeData, int chNo, string name, WaveTypeData.WaveTypeKeyVal waveTypeNo)
        {
            // chNo indexes the list directly, so a value outside 0 to 5 throws.
            WaveViewSettingItem waveViewSetting = WaveViewSettingList[chNo];
            waveViewSetting.ChWaveName.Text = name;
            // The type is stored before the unit lookup; if the lookup finds no item, the name and
            // type change but the old unit text stays.
            waveViewSetting.WaveTypeNo = waveTypeNo;
            SetUnitString(waveTypeData, waveTypeNo, waveViewSetting);
        }

        /// <summary>
        /// Chデータ設定
        /// </summary>
        public void SetChData(List<WaveTypeItem> waveTypeListWaveTypeData, WaveTypeData waveTypeData)
        {
        }

        /// <summary>
        /// Ch名称クリア
        /// </summary>
        /// <param name="waveTypeData"></param>
        public void ClearChName(WaveTypeData waveTypeData)
        {
            // とりあえず、２番目～設定する
            for (int i = 2; i < WaveViewSettingList.Count; i++)
            {
                // The loop starts at 2, so CH0 and CH1, set up by SetInitValue, keep their names
                // and types, while CH2 to CH5 get the placeholder and OTHER.
                WaveViewSettingItem waveViewSetting = WaveViewSettingList[i];
                waveViewSetting.ChWaveName.Text = CH_NAME_UNDEFINE;
                waveViewSetting.WaveTypeNo = WaveTypeData.WaveTypeKeyVal.OTHER;
                SetUnitString(waveTypeData, WaveTypeData.WaveTypeKeyVal.OTHER, waveViewSetting);
            }
        }

        #endregion Public Method

        #region Public Event Handler

        /// <summary>
        /// Chのチェックボックスのチェック状態変更イベントのデリゲート
        /// </summary>
        public delegate void EventHandler(object sender, RoutedEventArgs e);

        /// <summary>
        /// Chのチェックボックスのチェック状態変更
        /// </summary>
        public event EventHandler OnChLeftChecked;

        /// <summary>
        /// Chのチェックボックスのチェック状態変更
        /// </summary>
        public event EventHandler OnChChecked;

        #endregion Public Event Handler

        #region Event
        /// <summary>
        /// Chのチェックボックスのチェック状態変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ch_LeftChangeChecked(object sender, RoutedEventArgs e)
        {
            // The event is raised only when something has subscribed; the sender is the original
            // check box, so a handler can pass it to GetChNo or GetChSettingItem.
            if (OnChLeftChecked == null)
            {
                return;
            }
            OnChLeftChecked(sender, e);
        }

        /// <summary>
        /// Chのチェックボックスのチェック状態変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ch_ChangeChecked(object sender, RoutedEventArgs e)
        {
            // Same forwarding as Ch_LeftChangeChecked, but through OnChChecked.
            if (OnChChecked == null)
            {
                return;
            }
            OnChChecked(sender, e);
        }

        #endregion Event
    }
}
