/*
 * Dialog for choosing a scope number and which filters to apply, with a button that opens
 * DetailSetWindow for the finer settings. It edits one AiFilterSetting object. Calling
 * SetSettingVal before showing loads that object and checks the matching radio. After OK,
 * GetSettingVal returns it with FilterApply updated and with any detail changes the user
 * confirmed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MonitorFFTControl;

namespace AiFilterControl.Dialogs
{
    /// <summary>
    /// AiFilterWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AiFilterWindow : Window
    {
        private AiFilterSetting _aiFilterSetting = new AiFilterSetting();
        /// <summary>
        /// The combo is bound to a Dictionary, whose items are KeyValuePairs: Key is the selected
        /// value and Value is the displayed text.
        /// </summary>
        private readonly string cmbSelectedPath = "Key";
        private readonly string cmbDisplayPath = "Value";
        private Dictionary<int, string> scopeDic = new Dictionary<int, string>();
        public AiFilterWindow()
        {
            InitializeComponent();
            SetCombo();
        }

        private void SetCombo()
        {
            // Scope numbers run from 1 to MonitorFFT.MaxScopeNum; calling SetCombo a second time
            // would throw on the duplicate keys.
            for (int scopeNo = 1; scopeNo <= MonitorFFT.MaxScopeNum; scopeNo++)
            {
                scopeDic.Add(scopeNo, scopeNo.ToString());
            }

            ScopeNoCmb.ItemsSource = scopeDic;

            ScopeNoCmb.SelectedValuePath = cmbSelectedPath;
            ScopeNoCmb.DisplayMemberPath = cmbDisplayPath;
            ScopeNoCmb.SelectedIndex = 0;
        }

        private void DetailSet_Click(object sender, RoutedEventArgs e)
        {
            DetailSetWindow setVal = new DetailSetWindow();
            // The detail dialog receives the same object reference and writes into it on OK, so a
            // confirmed edit changes this setting in place; on cancel nothing is written.
            setVal.SetDetalValue(_aiFilterSetting.DetailSetting);
            setVal.Owner = Application.Current.MainWindow;
            setVal.ShowDialog();
            if (setVal.DialogResult == false)
            {
                return;
            }
            //詳細設定値取得
            _aiFilterSetting.DetailSetting = setVal.GetSetDetailVal();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            //フィルタ適用に対する使用フィルタ取得
            _aiFilterSetting.FilterApply = GetFilterApply();

            DialogResult = true;
        }

        /// <summary>
        /// 設定値を取得する
        /// </summary>
        public AiFilterSetting GetSettingVal()
        {
            return _aiFilterSetting;
        }

        /// <summary>
        /// 設定値を設定する
        /// </summary>
        /// <param name="aiFilterSetting"></param>
        public void SetSettingVal(AiFilterSetting aiFilterSetting)
        {
            //フィルタ適用に対するラジオボタン設定
            SetFilterApply(aiFilterSetting.FilterApply);

            //AIフィルタ設定値
            _aiFilterSetting = aiFilterSetting;
        }

        /// <summary>
        /// フィルタ適用に対する使用フィルタ取得
        /// </summary>
        private AiFilter.FILTER_APPLY GetFilterApply()
        {
            // With no radio checked, this falls back to LPF_NTH.
            if(LpfNthRadio.IsChecked == true)
            {
                return AiFilter.FILTER_APPLY.LPF_NTH;
            }
            else if (OnlyLpfRadio.IsChecked == true)
            {
                return AiFilter.FILTER_APPLY.ONLY_LPF;
            }
            else if (OnlyNthRadio.IsChecked == true)
            {
                return AiFilter.FILTER_APPLY.ONLY_NTH;
            }
            else
            {
                //デフォルト
                return AiFilter.FILTER_APPLY.LPF_NTH;
            }
        }

        /// <summary>
        /// フィルタ適用に対する使用フィルタをラジオボタンに設定
        /// </summary>
        private void SetFilterApply(AiFilter.FILTER_APPLY filterApply)
        {
            // A value outside these three leaves the radios as they were.
            if (filterApply == AiFilter.FILTER_APPLY.LPF_NTH)
            {
                LpfNthRadio.IsChecked = true;
            }
            else if (filterApply == AiFilter.FILTER_APPLY.ONLY_LPF)
            {
                OnlyLpfRadio.IsChecked = true;
            }
            else if (filterApply == AiFilter.FILTER_APPLY.ONLY_NTH)
            {
                OnlyNthRadio.IsChecked = true;
            }
        }
    }
}
