/*
 * Hosts three tabs (operation, adjustment and terminal), each filled with its own child control,
 * and passes calls from the host on to those children. The constructor builds the children first
 * and then the shared OpertionTabModel, which needs the adjustment control. It stores that model
 * in the static Model field so that other code can reach it without a reference to this control.
 * Status updates come in through UpdateTickInfo or UpdateInfo and are handed to each child, while
 * SetEnabled and the image setters act on all three at once.
 */
using System;
using System.Windows.Controls;
using ResourceManager;
using ValrivelCommLibrary;

namespace Operation1Library
{
    public partial class OpertionTabControl : TabControl
    {
        readonly private ResourceManager.ResourceManager _resource;
        /// <summary>
        /// Static, so each construction of this control replaces the model, and with it the model's
        /// own static resource, connection and adjustment references.
        /// </summary>
        public static OpertionTabModel Model;
        Operation1Control _operation1Control;
        Adjustment _adjustmentControl;
        TerminalTab _TerminalTabControl;

        public OpertionTabControl(ResourceManager.ResourceManager resource, Action testRunAxSpeed, Func<DriverInfo> getDriverInfo)
        {
            InitializeComponent();

            _resource = resource;
            _operation1Control = new Operation1Control(_resource);
            _adjustmentControl = new Adjustment(_resource, testRunAxSpeed, getDriverInfo);
            _TerminalTabControl = new TerminalTab(_resource);

            // Must come after _adjustmentControl is created, because the model keeps that instance
            // for AdjustmentUpdateGainValue.
            Model = new OpertionTabModel(_resource, _adjustmentControl);

            OperationTab.Header = _resource.getLanguage("RES_ID_RIBBON_OPERATION");
            AdjustmentTab.Header = _resource.getLanguage("RES_ID_RIBBON_ADJUST");
            TerminalTab.Header = _resource.getLanguage("RES_ID_TERMINAL_TAB");
            OperationTab.Content = _operation1Control;
            AdjustmentTab.Content = _adjustmentControl;
            TerminalTab.Content = _TerminalTabControl;
        }

        public void SetOffLineImage(string activeTabDriverType)
        {
            _operation1Control.SetOffLineImage();
            _adjustmentControl.SetOffLineImage(activeTabDriverType);
            _TerminalTabControl.SetOffLineImage();
        }

        public void SetMoniteringImage(string activeTabDriverType)
        {
            _operation1Control.SetOffLineImage();
            _adjustmentControl.SetOffLineImage(activeTabDriverType);
            _TerminalTabControl.SetOffLineImage();
        }

        public void SetAdjustmentDriverType(string activeTabDriverType)
        {
            _adjustmentControl.SetOffLineImage(activeTabDriverType);
        }

        public void SetEnabled(bool isEnabled)
        {
            _operation1Control.OperationGrid.IsEnabled = isEnabled;
            _adjustmentControl.AdjustmentGrid.IsEnabled = isEnabled;
            _TerminalTabControl.TerminalGrid.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Records the status in the shared model before the children refresh; the adjustment tab
        /// receives only the driver type string, not the status object.
        /// </summary>
        public void UpdateTickInfo(DriverStatusClass driverStatusClass, string activeTabDriverType)
        {
            OpertionTabControl.Model.SetDriverStatus(driverStatusClass);
            _operation1Control.UpdateInfo(driverStatusClass);
            _adjustmentControl.UpdateTickInfo(activeTabDriverType);
            _TerminalTabControl.UpdateInfo(driverStatusClass);
        }

        /// <summary>
        /// Unlike UpdateTickInfo, this leaves the status stored in the model unchanged.
        /// </summary>
        public void UpdateInfo(DriverStatusClass driverStatusClass)
        {
            _operation1Control.UpdateInfo(driverStatusClass);
            _adjustmentControl.UpdateInfo();
            _TerminalTabControl.UpdateInfo(driverStatusClass);
        }

        public void UpdateAdjustment()
        {
            _adjustmentControl.UpdateInfo();
        }

        public void SelectAdjust()
        {
            this.SelectedItem = AdjustmentTab;
        }

        public void SelectOperation()
        {
            this.SelectedItem = OperationTab;
        }
    }
}
