/*
 * Converts a driver's type to one picked from the loaded type file, then reports for each
 * parameter whether its current value was kept. The constructor sets the localized labels and
 * builds the type and actuator lookups that fill the two combo boxes. Picking a type fills the
 * actuator list. The convert button rewrites the parameter control's type, view and values and
 * collects one result item per parameter, which SetGrid then shows. The host reads GetIsChange
 * after a conversion and clears the flag with ResetIsChange.
 */
using ParamControl;
using ResourceManager;
using ResourceManager.XML;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TypeChangeControl
{
    public partial class TypeChangeControl : UserControl
    {
        /// <summary>
        /// Set only at the end of a completed conversion and cleared only by ResetIsChange.
        /// </summary>
        private bool _isChange { get; set; }
        private readonly string TopLeftCell = "No.";
        private readonly string RESULT_NA = "N/A";
        private readonly string RESULT_NG = "NG";
        private readonly string RESULT_OK = "OK";
        /// <summary>
        /// Message box title, replaced in the constructor with the localized application name.
        /// </summary>
        private readonly string AppName = "";

        private ResourceManager.ResourceManager _resource;
        private DriverInfo _driverInfo;
        private List<TypeChangeResultItem> _list = new List<TypeChangeResultItem>();
        private ParamControl.ParamControl _paramControl;
        private Action _initEditTab;
        /// <summary>
        /// Each selectable driver type maps to itself, so the combo can use Key as the selected
        /// value and Value as the display text.
        /// </summary>
        private Dictionary<string, string> _driverTypeDctionary;
        /// <summary>
        /// Actuators per driver type; an empty list means the actuator panel is hidden for that
        /// type.
        /// </summary>
        private Dictionary<string, List<string>> _actuatorDctionary;
        private readonly string ComboSelected = "Key";
        private readonly string ComboDisplay = "Value";
        // グリッドのインデックスを定数化
        private enum GridIndex
        {
            Name,
            Conversion
        }
        // パラメータ件数
        private readonly int PARAM_NUM = 120;
        /// <summary>
        /// AXD drivers carry 150 parameters instead of the usual 120.
        /// </summary>
        private readonly int PARAM_NUM_AXD = 150;
        /// <summary>
        /// Only runs InitializeComponent; the public constructor chains to it so controls exist
        /// before their texts are set.
        /// </summary>
        private TypeChangeControl()
        {
            InitializeComponent();
        }
        public TypeChangeControl(ResourceManager.ResourceManager resource, DriverInfo driverInfo, ParamControl.ParamControl paramControl, Action initEditTab) : this()
        {
            _resource = resource;
            AppName = _resource.getLanguage("RES_ID_APPNAME");
            _paramControl = paramControl;
            _initEditTab = initEditTab;
            _driverInfo = driverInfo;
            beforeType.Text = driverInfo.DriverType;
            grid.TopLeftCells[0, 0] = TopLeftCell;
            headerName.Header = _resource.getLanguage("RES_ID_ITEM_NAME");
            headerChange.Header = _resource.getLanguage("RES_ID_TYPE_CHANGE_CONVERSION");
            conversion.Content = _resource.getLanguage("RES_ID_TYPE_CHANGE_CONVERSION");
            description.Text = _resource.getLanguage("RES_ID_TYPE_CHANGE_DESCRIPTION");
            SetDispDriverType();
        }
        private void SetDispDriverType()
        {
            // Without a type file or driver list the combo stays empty and both lookups stay
            // unset.
            if (_resource.TypeFile == null || _resource.TypeFile.Drivers == null)
            {
                afterType.ItemsSource = null;
                return;
            }
            _driverTypeDctionary = new Dictionary<string, string>();
            _actuatorDctionary = new Dictionary<string, List<string>>();
            foreach (XmlTypeFile_Driver driver in _resource.TypeFile.Drivers)
            {
                if (!driver.TypeChangeSelect)
                {
                    continue;
                }
                // The first entry for a type adds its actuator only when non-empty, while later
                // entries for the same type append theirs unconditionally.
                if (_driverTypeDctionary.ContainsKey(driver.Type))
                {
                    _actuatorDctionary[driver.Type].Add(driver.Actuator);
                }
                else
                {
                    _driverTypeDctionary.Add(driver.Type, driver.Type);
                    _actuatorDctionary.Add(driver.Type, new List<string>());
                    if (!string.IsNullOrEmpty(driver.Actuator))
                    {
                        _actuatorDctionary[driver.Type].Add(driver.Actuator);
                    }
                }
            }
            afterType.ItemsSource = _driverTypeDctionary;
            afterType.SelectedValuePath = ComboSelected;
            afterType.DisplayMemberPath = ComboDisplay;
            // Preselects the first type, so conversion starts from a chosen target.
            afterType.SelectedIndex = 0;
        }
        private void Conversion_Click(object sender, RoutedEventArgs e)
        {
            // Cleared before the confirmation, so a cancel also leaves no stored results.
            _list.Clear();
            // 実行確認
            if (MessageBox.Show(Window.GetWindow(this), _resource.getLanguage("RES_ID_TYPE_CHANGE_MESSAGE_1"), AppName, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
            {
                return;
            }
            XmlParamInfo xmlParamInfoNew;
            XmlParamInfo xmlParamInfoOld;
            string value = afterType.SelectedValue as string;
            //型式追加
            if (panelActuator.Visibility == Visibility.Visible)
            {
                // With an actuator shown, the target becomes type, split marker and actuator
                // joined, the form that GetXmlParamInfo and SetDriverType then receive.
                value += $"{ResourceManager.ResourceManager.DRIVER_ACT_SPLIT_VALUE}{afterActuator.SelectedValue}";
            }

            //同じ型式
            if (DriverTypeManager.IsSameDriver(beforeType.Text, value))
            {
                // Converting to the same driver does nothing and shows no message.
                return;
            }

            //異なる型式
            xmlParamInfoOld = _resource.GetXmlParamInfo(beforeType.Text);
            xmlParamInfoNew = _resource.GetXmlParamInfo(value);

            // 未接続状態を考慮して、無条件にデータを批元上書きをかける
            _paramControl.UpdateType(xmlParamInfoNew);
            _paramControl.SetDriverType(value);
            _driverInfo.UpdateDriverType(value);

            // The view is sized by the new type and the update count by the old one; for example,
            // AXD to non-AXD gives viewNum 120 and updateNum 150.
            int viewNum = PARAM_NUM;
            int updateNum = PARAM_NUM;
            if (DriverTypeManager.IsAXDDriver(value))
            {
                viewNum = PARAM_NUM_AXD;
            }
            if (DriverTypeManager.IsAXDDriver(beforeType.Text))
            {
                updateNum = PARAM_NUM_AXD;
            }
            _paramControl.UpdateView(viewNum, updateNum);

            // All 150 parameters are compared only when both types are AXD; otherwise only the
            // first 120 get a result item.
            int loopNum = PARAM_NUM;
            if (DriverTypeManager.IsAXDDriver(value) && DriverTypeManager.IsAXDDriver(beforeType.Text))
            {
                loopNum = PARAM_NUM_AXD;
            }

            for (int num = 0; num < loopNum; num++)
            {
                TypeChangeResultItem item = new TypeChangeResultItem();
                item.ParameterNo = xmlParamInfoNew.Parameters[num].ParameterNo;
                item.Name = _resource.getLanguageNoValueBlank(xmlParamInfoNew.Parameters[num].Name);
                item.Write = xmlParamInfoNew.Parameters[num].Write;
                _list.Add(item);
                // Parameter numbers are 1-based while num indexes the 0-based Parameters list.
                int paraNo = (num + 1);
                string val = _paramControl.GetParamValue(paraNo) as string;
                _paramControl.SetNotEnableColor(num);
                _paramControl.SetParamNameLabel(num, item.Name);
                // Parameters 52 to 60 keep their value only if it is non-empty, both types allow
                // type change and the input check passes; otherwise they are reset to default.
                // Either way they report OK.
                if ((paraNo >= 52) && (paraNo <= 60))
                {
                    if (!string.IsNullOrEmpty(val) && xmlParamInfoNew.Parameters[num].TypeChange && xmlParamInfoOld.Parameters[num].TypeChange && _paramControl.UpdateTypeInputCheck(paraNo, val))
                    {

                    }
                    else
                    {
                        _paramControl.SetDefaltValue(num, xmlParamInfoNew);
                        _paramControl.UpdateCheckBox(paraNo, false);
                        item.ChangeResult = RESULT_OK;
                        continue;
                    }
                }
                else if (string.IsNullOrEmpty(val))
                {
                    _paramControl.UpdateCheckBox(paraNo, false);
                    item.ChangeResult = RESULT_NA;
                    continue;
                }
                else if (!xmlParamInfoNew.Parameters[num].TypeChange || !xmlParamInfoOld.Parameters[num].TypeChange)
                {
                    _paramControl.SetDefaltValue(num, xmlParamInfoNew);
                    _paramControl.UpdateCheckBox(paraNo, false);
                    item.ChangeResult = RESULT_NA;
                    continue;
                }
                else if (!_paramControl.UpdateTypeInputCheck(paraNo, val))
                {
                    _paramControl.SetDefaltValue(num, xmlParamInfoNew);
                    _paramControl.UpdateCheckBox(paraNo, false);
                    item.ChangeResult = RESULT_NG;
                    continue;
                }
                // Reaching here means the existing value was kept and passed the new type's input
                // check.
                item.ChangeResult = RESULT_OK;
                if (!xmlParamInfoNew.Parameters[num].TypeChange)
                {
                    _paramControl.UpdateCheckBox(paraNo, false);
                }
                else if (!xmlParamInfoOld.Parameters[num].TypeChange)
                {
                    _paramControl.UpdateCheckBox(paraNo, false);
                }
            }
            // The parameter control is refreshed only after every value has been set, then the
            // edit tab is re-initialised through the callback.
            _paramControl.UpdateShowParam();
            _paramControl.SetRowHeadersSize();
            _paramControl.ReadCheckBoxUpdate(false);
            _initEditTab();
            MessageBox.Show(Window.GetWindow(this), _resource.getLanguage("RES_ID_TYPE_CHANGE_MESSAGE_2"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
            _isChange = true;
            // The new type becomes the baseline for the next conversion and for the same-driver
            // check.
            beforeType.Text = value;
            SetGrid();
            grid.Focus();
        }
        /// <summary>
        /// Rebuilds one grid row per result item from _list, in parameter order.
        /// </summary>
        private void SetGrid()
        {
            grid.Rows.Clear();
            for (int num = 0; num < _list.Count; num++)
            {
                grid.Rows.Add(new C1.WPF.FlexGrid.Row());
                grid.RowHeaders[num, (int)GridIndex.Name] = _list[num].ParameterNo;
                grid[num, (int)GridIndex.Name] = _list[num].Name;
                grid[num, (int)GridIndex.Conversion] = _list[num].ChangeResult;
                // Rows for non-writable parameters, or for parameters with a blank localized name,
                // are hidden.
                grid.Rows[num].Visible = _list[num].Write;
                if (string.IsNullOrEmpty(_list[num].Name))
                {
                    grid.Rows[num].Visible = false;
                }
            }
            // Sizes the row header column to fit the parameter numbers.
            double width = grid.RowHeaders.AutoSizeColumn((int)GridIndex.Name, 5, true);
            grid.RowHeaders.Columns[0].Width = new System.Windows.GridLength(width);
            grid.AutoSizeRows(0, grid.Rows.Count - 1, 0, true);
        }
        public bool GetIsChange()
        {
            return _isChange;
        }
        public void ResetIsChange()
        {
            _isChange = false;
        }

        private void afterType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the selected type has no actuator entry, the previous actuator list stays bound;
            // the panel visibility follows whatever list is bound.
            string val = afterType.SelectedValue.ToString();
            if (_actuatorDctionary.ContainsKey(val))
            {
                afterActuator.ItemsSource = _actuatorDctionary[val];
                afterActuator.SelectedIndex = 0;
            }
            panelActuator.Visibility = afterActuator.Items.Count == 0 ? Visibility.Hidden : Visibility.Visible;
        }
    }
}
