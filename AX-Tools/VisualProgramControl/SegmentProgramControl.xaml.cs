/*
 * A WPF user control for editing one segment-indexing program. It turns that program into NC code
 * and reads NC code back into the control. Field limits come from an embedded XML resource, picked
 * by driver type and cached per driver group. GotFocus handlers show localized help in the
 * description text. Selection handlers enable, disable or reset dependent inputs.
 * NumericBox_LostFocus calls checkTime, which checks the move time against a limit built from cam
 * data read over the device link. GetSegmentPrg, ConvertToNcCode and ConvertToSegment read or
 * write the whole set of controls in a fixed field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using C1.WPF;
using ResourceManager;
using ValrivelCommLibrary;

namespace VisualProgramControl;

public partial class SegmentProgramControl : UserControl
{
    private readonly string AppName = string.Empty;
    /// <summary>
    /// Highest M-code number offered in the three M-code bit combos. It is read once in the
    /// constructor, before SetInitValue fills the lists.
    /// </summary>
    private readonly int _maxMCode;
    private ResourceManager.ResourceManager _resource;
    private readonly DriverInfo _driverInfo;

    /// <summary>
    /// Cache of parsed XML program definitions, keyed by driver group, so each embedded resource is
    /// loaded at most once per control instance.
    /// </summary>
    private Dictionary<global::VisualProgram.DriverType, XML.XmlProgram> _xmlProgramDic = new();

    /// <summary>
    /// _resource and _driverInfo must be assigned before anything touches XmlNcProgram, because its
    /// getter reads _driverInfo.DriverType.
    /// </summary>
    public SegmentProgramControl(ResourceManager.ResourceManager resource, DriverInfo driverInfo)
    {
        InitializeComponent();

        _resource = resource;
        _driverInfo = driverInfo;

        AppName = _resource.getLanguage("RES_ID_APPNAME");

        // Finds the XML entry whose No equals the combo's Tag. FirstOrDefault returns null when
        // nothing matches, so the definition must contain that entry or the property access
        // throws.
        _maxMCode = XmlNcProgram.Values.Where(x => x.No == cmbMcode1.Tag.ToString()).FirstOrDefault().MaxValueInt;

        // The segments box gets its upper limit and starting value from the XML entry matched by
        // its Tag, with the same requirement that the entry exists.
        var segmentsValueParam = XmlNcProgram.Values.Where(x => x.No == segmentsValue.Tag.ToString()).FirstOrDefault();
        segmentsValue.Maximum = segmentsValueParam.MaxValueInt;
        segmentsValue.Value = segmentsValueParam.InitValueInt; ;

        // Runs last because its M-code loop uses _maxMCode, which has just been set.
        SetInitValue();
    }

    /// <summary>
    /// Maps the driver type to one of four groups and a resource name. The non-EXP AXD test runs
    /// before the EXP test, and anything that matches none of the three tests falls back to Other
    /// and the default file. The parsed result is then stored per group.
    /// </summary>
    private XML.XmlProgram XmlNcProgram
    {
        get
        {
            var readDriver = _driverInfo.DriverType;

            var fileName = "VisualProgramControl.XMLOrigin.Program.xml";
            var driverManagerType = global::VisualProgram.DriverType.Other;
            if (DriverTypeManager.IsAXD_NOT_EXP_Driver(readDriver))
            {
                driverManagerType = global::VisualProgram.DriverType.AXD_AX4R_TYPE;
                fileName = "VisualProgramControl.XMLOrigin.Program_AXD_AX4R.xml";
            }
            else if (DriverTypeManager.IsAXD_EXP_Driver(readDriver))
            {
                driverManagerType = global::VisualProgram.DriverType.AXD_AX4R_E_TYPE;
                fileName = "VisualProgramControl.XMLOrigin.Program_AXD_AX4R_E.xml";
            }
            else if (readDriver == ResourceManager.ResourceManager.XS_TYPE)
            {
                driverManagerType = global::VisualProgram.DriverType.XS_TYPE;
                fileName = "VisualProgramControl.XMLOrigin.Program_XS.xml";
            }

            // A cache hit returns the stored object, so later edits to it are seen by every caller
            // for that group.
            if (_xmlProgramDic.ContainsKey(driverManagerType))
            {
                return _xmlProgramDic[driverManagerType];
            }

            // Loads the embedded manifest resource as UTF-8 XML. The resource name must exactly
            // match the embedded file name.
            var result = ResourceManager.FileOperation.LoadXmlFile<XML.XmlProgram>(
                                           System.Reflection.Assembly
                                           .GetExecutingAssembly()
                                           .GetManifestResourceStream(fileName), "UTF-8");

            _xmlProgramDic[driverManagerType] = result;
            return result;
        }
    }

    /// <summary>
    /// The pulse-unit lower limit is the negated MaxValueInt of parameter 18 for this driver. For
    /// example, MaxValueInt 1000 gives -1000.
    /// </summary>
    private double GetShiftAmountMinimum()
    {
        var readDriver = _driverInfo.DriverType;
        return -_resource.GetXmlParamInfo(readDriver).Parameters[18].MaxValueInt;
    }

    /// <summary>
    /// The pulse-unit upper limit is one less than the same MaxValueInt, so 1000 gives 999 and the
    /// range is -1000 to 999.
    /// </summary>
    private double GetShiftAmountMaximum()
    {
        var readDriver = _driverInfo.DriverType;
        return _resource.GetXmlParamInfo(readDriver).Parameters[18].MaxValueInt - 1;
    }

    /// <summary>
    /// Sets the default selections and formats for a new segment. Dwell, delay timer and M-code
    /// output-bit inputs start disabled to match the chosen defaults.
    /// </summary>
    private void SetInitValue()
    {
        cmbHomePos.SelectedItem = cmbItemHomePos2;
        cmbHomePosDirection.SelectedItem = cmbItemHomePosDirection1;
        cmbHomePosSpeedUnit.SelectedItem = cmbItemHomePosUnitRpm;
        homePosSpeedValue.Format = "F2";
        cmbShiftAmountUnit.SelectedItem = cmbItemShiftAmountUnitDeg;
        shiftAmountValue.Format = "F3";
        cmbTurnDirection.SelectedItem = cmbItemTurnDirection1;

        cmbAfterStop.SelectedItem = cmbItemAfterStop1;
        dwellValue.IsEnabled = false;

        cmbBrake.SelectedItem = cmbItemBrake2;
        delayTimerCheck.IsChecked = false;
        delayTimerValue.IsEnabled = false;

        cmbMCode.SelectedItem = cmbItemMCode3;
        mcodeOutputBit.IsEnabled = false;

        // Adds the int values 0 to _maxMCode inclusive to each bit combo, so index equals value.
        // For example, _maxMCode 15 gives 16 items. Because the items are ints, SetMCodeBit can
        // select one by int value.
        for (int i = 0; i <= _maxMCode; ++i)
        {
            cmbMcode1.Items.Add(i);
            cmbMcode2.Items.Add(i);
            cmbMcode3.Items.Add(i);
        }
    }

    /// <summary>
    /// Shows the localized help text for the combo that took focus. An unmatched combo clears the
    /// description, because str stays empty.
    /// </summary>
    private void ComboBox_GotFocus(object sender, RoutedEventArgs e)
    {
        var cmb = sender as ComboBox;
        if (cmb == null)
        {
            return;
        }

        string str = string.Empty;
        if (cmb == cmbHomePos)
        {
            str = _resource.getLanguage("RES_ID_SEGMENT_HOME_POS_DESCRIPTION");
        }
        else if (cmb == cmbHomePosDirection)
        {
            str = _resource.getLanguage("RES_ID_SEGMENT_HOME_POS_DIREC_DESCRIPTION");
        }
        else if (cmb == cmbHomePosSpeedUnit || cmb == cmbShiftAmountUnit)
        {
            str = _resource.getLanguage("RES_ID_SEGMENT_SELCT_UNIT_DESCRIPTION");
        }
        else if (cmb == cmbTurnDirection)
        {
            str = _resource.getLanguage("RES_ID_SEGMENT_DIREC_ROT_DESCRIPTION");
        }
        else if (cmb == cmbAfterStop)
        {
            str = _resource.getLanguage("RES_ID_SEGMENT_STOP_PROC_DESCRIPTION");
        }
        else if (cmb == cmbBrake)
        {
            str = _resource.getLanguage("RES_ID_SEGMENT_BRAKE_DESCRIPTION");
        }
        else if (cmb == cmbMCode)
        {
            str = _resource.getLanguage("RES_ID_SEGMENT_MCODE_DESCRIPTION");
        }
        else if (cmb == cmbMcode1 || cmb == cmbMcode2 || cmb == cmbMcode3)
        {
            str = _resource.getLanguage("RES_ID_SEGMENT_MCODEBIT_MCODE_DESCRIPTION");
        }
        description.Text = str;
    }

    /// <summary>
    /// Shows help for the focused numeric box. The home-speed help depends on the home-position
    /// mode and, in the second mode, on the speed unit.
    /// </summary>
    private void NumericBox_GotFocus(object sender, RoutedEventArgs e)
    {
        var num = sender as C1NumericBox;
        if (num == null)
        {
            return;
        }

        string str = string.Empty;
        if (num == homePosSpeedValue)
        {
            if (cmbHomePos.SelectedItem == cmbItemHomePos1)
            {
                str = _resource.getLanguage("RES_ID_SEGMENT_HOME_POS_SPEED_DESCRIPTION");
            }
            else if (cmbHomePos.SelectedItem == cmbItemHomePos2)
            {
                if (cmbHomePosSpeedUnit.SelectedItem == cmbItemHomePosUnitSec)
                {
                    str = _resource.getLanguage("RES_ID_SEGMENT_POS_SPD_SEC_DESCRIPTION");
                }
                else if (cmbHomePosSpeedUnit.SelectedItem == cmbItemHomePosUnitRpm)
                {
                    str = _resource.getLanguage("RES_ID_SEGMENT_POS_SPD_RPM_DESCRIPTION");
                }
            }
        }
        else if (num == shiftAmountValue)
        {
            // Refreshes the allowed range before building the message, so the shown limits match
            // the current unit. The message uses the pulse limits whatever unit is selected.
            ChangeShiftAmountUnitRamge();
            str = string.Format(_resource.getLanguage("RES_ID_SEGMENT_HOME_POS_SHIFT_DESCRIPTION"), GetShiftAmountMinimum(), GetShiftAmountMaximum());
        }
        else if (num == segmentsValue)
        {
            str = _resource.getLanguage("RES_ID_SEGMENT_SEGMENT_DESCRIPTION");
        }
        else if (num == moveTimeValue)
        {
            str = _resource.getLanguage("RES_ID_SEGMENT_MOV_TIME_DESCRIPTION");
        }
        else if (num == dwellValue)
        {
            str = _resource.getLanguage("RES_ID_SEGMENT_DWELL_DESCRIPTION");
        }
        else if (num == delayTimerValue)
        {
            str = _resource.getLanguage("RES_ID_SEGMENT_DELAY_TIMER_DESCRIPTION");
        }
        description.Text = str;
    }

    /// <summary>
    /// Same pattern as the other focus handlers, for the two check boxes.
    /// </summary>
    private void CheckBox_GotFocus(object sender, RoutedEventArgs e)
    {
        var num = sender as CheckBox;
        if (num == null)
        {
            return;
        }

        string str = string.Empty;
        if (num == homePosSpeedCheck)
        {
            str = _resource.getLanguage("RES_ID_SEGMENT_HOME_POS_CHK_DESCRIPTION");
        }
        else if (num == delayTimerCheck)
        {
            str = _resource.getLanguage("RES_ID_SEGMENT_DELAY_TIMER_CHK_DESCRIPTION");
        }
        description.Text = str;
    }

    private void NumericBox_LostFocus(object sender, RoutedEventArgs e)
    {
        var num = sender as C1NumericBox;
        if (num == null)
        {
            return;
        }

        // Skips validation while keyboard focus is still inside the numeric box, for example on
        // its inner text part. checkTime runs only once focus leaves the whole control.
        if (num.IsKeyboardFocusWithin)
        {
            return;
        }

        // Only the segment count and move time feed the move-time limit, so only these two boxes
        // trigger checkTime.
        if (num == segmentsValue || num == moveTimeValue)
        {
            checkTime();
        }
    }

    /// <summary>
    /// Switches the dependent inputs between the two home-position modes.
    /// </summary>
    private void cmbHomePos_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // In the first mode, direction option 3 and the seconds unit are hidden. The speed
        // checkbox is shown unchecked, the speed range and unit are reset, and the shift amount is
        // disabled because ConvertToNcCode writes a shift only in the second mode.
        if (cmbHomePos.SelectedItem == cmbItemHomePos1)
        {
            cmbItemHomePosDirection3.Visibility = Visibility.Collapsed;
            homePosSpeedCheck.IsChecked = false;

            homePosSpeedCheck.Visibility = Visibility.Visible;

            homePosSpeedValue.Minimum = 1;
            homePosSpeedValue.Maximum = 100;
            homePosSpeedValue.Format = "F2";
            cmbHomePosSpeedUnit.SelectedItem = cmbItemHomePosUnitRpm;

            cmbItemHomePosUnitSec.Visibility = Visibility.Collapsed;

            shiftAmountValue.IsEnabled = false;
            cmbShiftAmountUnit.IsEnabled = false;
        }
        else if (cmbHomePos.SelectedItem == cmbItemHomePos2)
        {
            cmbItemHomePosDirection3.Visibility = Visibility.Visible;

            // In the second mode the speed is always used, so the checkbox is forced on and
            // hidden. GetSegmentPrg and ConvertToNcCode then always include the speed.
            homePosSpeedCheck.IsChecked = true;
            homePosSpeedCheck.Visibility = Visibility.Collapsed;

            cmbItemHomePosUnitSec.Visibility = Visibility.Visible;

            shiftAmountValue.IsEnabled = true;
            cmbShiftAmountUnit.IsEnabled = true;
        }
    }

    /// <summary>
    /// The speed value and its unit can be edited only while the checkbox is ticked.
    /// IsChecked.Value expects the box never to be in the null (indeterminate) state.
    /// </summary>
    private void homePosSpeedCheck_CheckedChange(object sender, RoutedEventArgs e)
    {
        homePosSpeedValue.IsEnabled = homePosSpeedCheck.IsChecked.Value;
        cmbHomePosSpeedUnit.IsEnabled = homePosSpeedCheck.IsChecked.Value;
    }

    /// <summary>
    /// Each unit change resets the range and overwrites the value: 1 for the seconds unit (minimum
    /// 0.01) and 2 for rpm (minimum 1). Any value entered earlier is lost.
    /// </summary>
    private void cmbHomePosSpeedUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cmbHomePosSpeedUnit.SelectedItem == cmbItemHomePosUnitSec)
        {
            homePosSpeedValue.Minimum = 0.01;
            homePosSpeedValue.Maximum = 100;
            homePosSpeedValue.Format = "F2";
            homePosSpeedValue.Value = 1;
        }
        else if (cmbHomePosSpeedUnit.SelectedItem == cmbItemHomePosUnitRpm)
        {
            homePosSpeedValue.Minimum = 1;
            homePosSpeedValue.Maximum = 100;
            homePosSpeedValue.Format = "F2";
            homePosSpeedValue.Value = 2;
        }
    }

    /// <summary>
    /// Changing the unit resets the shift to 0, because a number in one unit has no meaning in the
    /// other.
    /// </summary>
    private void cmbShiftAmountUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ChangeShiftAmountUnitRamge();
        shiftAmountValue.Value = 0;
    }

    /// <summary>
    /// Pulse units get device-derived integer limits (format F0). Degree units get a fixed -360 to
    /// 360 with three decimals.
    /// </summary>
    private void ChangeShiftAmountUnitRamge()
    {
        if (cmbShiftAmountUnit.SelectedItem == cmbItemShiftAmountUnitPls)
        {
            shiftAmountValue.Minimum = GetShiftAmountMinimum();
            shiftAmountValue.Maximum = GetShiftAmountMaximum();
            shiftAmountValue.Format = "F0";
        }
        else if (cmbShiftAmountUnit.SelectedItem == cmbItemShiftAmountUnitDeg)
        {
            shiftAmountValue.Minimum = -360;
            shiftAmountValue.Maximum = 360;
            shiftAmountValue.Format = "F3";
        }
    }

    /// <summary>
    /// The first brake option turns the delay timer on and the second turns it off, which in turn
    /// enables or disables the timer value through delayTimerCheck_CheckedChange.
    /// </summary>
    private void cmbBrake_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cmbBrake.SelectedItem == cmbItemBrake1)
        {
            delayTimerCheck.IsChecked = true;
        }
        else if (cmbBrake.SelectedItem == cmbItemBrake2)
        {
            delayTimerCheck.IsChecked = false;
        }
    }

    /// <summary>
    /// Dwell time applies only to the second after-stop option. GetSegmentPrg and ConvertToNcCode
    /// also write it only in that case.
    /// </summary>
    private void cmbAfterStop_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cmbAfterStop.SelectedItem == cmbItemAfterStop1)
        {
            dwellValue.IsEnabled = false;
        }
        else if (cmbAfterStop.SelectedItem == cmbItemAfterStop2)
        {
            dwellValue.IsEnabled = true;
        }
    }

    private void delayTimerCheck_CheckedChange(object sender, RoutedEventArgs e)
    {
        delayTimerValue.IsEnabled = delayTimerCheck.IsChecked.Value;
    }

    /// <summary>
    /// Only the first M-code option uses output bits. Selecting it enables bits 1 and 2 at value 0.
    /// Any other option clears their selection to -1, which also disables bit 3 through
    /// cmbMcode2_SelectionChanged.
    /// </summary>
    private void cmbMCode_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cmbMCode.SelectedItem == cmbItemMCode1)
        {
            mcodeOutputBit.IsEnabled = true;

            cmbMcode1.IsEnabled = true;
            cmbMcode1.SelectedIndex = 0;
            cmbMcode2.IsEnabled = true;
            cmbMcode2.SelectedIndex = 0;
        }
        else
        {
            mcodeOutputBit.IsEnabled = false;

            cmbMcode1.IsEnabled = false;
            cmbMcode1.SelectedIndex = -1;
            cmbMcode2.IsEnabled = false;
            cmbMcode2.SelectedIndex = -1;
        }
    }

    /// <summary>
    /// Bit 3 is usable only when bit 2 holds a nonzero value (index above 0, which equals a value
    /// above 0). When it is disabled it is reset to value 0.
    /// </summary>
    private void cmbMcode2_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        cmbMcode3.IsEnabled = cmbMcode2.SelectedIndex > 0;

        if (!cmbMcode3.IsEnabled)
        {
            cmbMcode3.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Checks that the move time is long enough for the segment angle. It warns and, in some
    /// branches, raises the move time. Without an open link to a matching driver it uses maxRpm 100
    /// and cam "1".
    /// </summary>
    private void checkTime()
    {
        var valrivelCom = _resource.ValrivelComm;
        int maxRpm = 100;
        var mc2Time = 0F;
        var camName = "1";
        var mc2Value = 1.0f;

        // The segment count is converted to an int and divides float values below, so a count of 0
        // gives Infinity rather than an exception.
        int segment = Convert.ToInt32(this.segmentsValue.Value);
        float moveTime = (float)this.moveTimeValue.Value;

        // Device values are read only when the link is open and the connected driver matches this
        // control's driver type. Otherwise the defaults hold and mc2Value stays 1.0.
        if (!valrivelCom.IsOpen() || !DriverTypeManager.IsSameDriver(_resource.ConnectDriverType, _driverInfo.DriverType))
        {
            maxRpm = 100;
            camName = "1";
        }
        else
        {
            maxRpm = Models.MaxRpmValue.GetMaxRpm(_driverInfo.DriverType, _resource.RomVer, valrivelCom);
            mc2Time = 0;
            camName = Models.MaxRpmValue.GetCamValue(valrivelCom);
            mc2Value = Convert.ToSingle(Models.MaxRpmValue.GetMC2Value(valrivelCom));
        }

        // Cams "1" to "4" each use a fixed time factor. Any other name except "5" leaves mc2Time
        // at 0, so the limit below is 0 and no warning appears.
        if (camName != "5")
        {
            if (camName == "1")
            {
                mc2Time = 1.76f;
            }
            else if (camName == "2")
            {
                mc2Time = 1.28f;
            }
            else if (camName == "3")
            {
                mc2Time = 2.0f;
            }
            else if (camName == "4")
            {
                mc2Time = 2.18f;
            }

            // Worked example: cam "1", 8 segments, move time 0.1, maxRpm 100. perAng is 45 and
            // mc2TimeVal is 1.76*45/0.6 = 132. That is above 100, so benValue = 79.2/600 = 0.132,
            // which rounds up to 0.14 and is written back.
            var perAng = 360.0f / segment;
            var mc2TimeVal = mc2Time * perAng / (6 * moveTime);

            if (maxRpm < mc2TimeVal)
            {
                var benValue = mc2Time * perAng / 6 / maxRpm;
                benValue = GetModifyValue(benValue);

                MessageBox.Show(Window.GetWindow(this), string.Format(_resource.getLanguage("RES_ID_SEGMENT_MOVE_TIME_ERR"), benValue), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                this.moveTimeValue.Value = benValue;
            }
        }
        else
        {
            // Cam "5" path. Worked example: maxRpm 100, 4 segments, mc2Value 0.5, so 2*mc2Value =
            // 1.0. benValue = 105.6/100/4 = 0.264. A move time of 0.3 only warns, while 0.2 is
            // raised to 0.27.
            if (moveTime < 2 * mc2Value)
            {
                var benValue = 105.6f / maxRpm / segment;
                // When the move time already reaches benValue, the user gets a different message
                // and the value is left unchanged.
                if (benValue <= moveTime)
                {
                    MessageBox.Show(Window.GetWindow(this), string.Format(_resource.getLanguage("RES_ID_SEGMENT_TURN_MS_MESSAGE"), benValue), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (moveTime < benValue && benValue < 2 * mc2Value)
                {
                    benValue = GetModifyValue(benValue);
                    MessageBox.Show(Window.GetWindow(this), string.Format(_resource.getLanguage("RES_ID_SEGMENT_MOVE_TIME_ERR"), benValue), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    this.moveTimeValue.Value = benValue;
                }
                else if (2 * mc2Value < benValue)
                {
                    // When benValue is above twice mc2Value, the replacement is 60/maxRpm/segment
                    // plus 0.863*mc2Value. For example, 100 rpm, 4 segments and mc2Value 0.5 give
                    // 0.15+0.4315, which rounds up to 0.59.
                    var rpmValue = (60f / maxRpm) / segment + 0.863f * mc2Value;
                    rpmValue = GetModifyValue(rpmValue);

                    MessageBox.Show(Window.GetWindow(this), string.Format(_resource.getLanguage("RES_ID_SEGMENT_MOVE_TIME_ERR"), rpmValue), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    this.moveTimeValue.Value = rpmValue;
                }
            }
            else
            {
                // When the move time is at least twice mc2Value, this only warns and shows the
                // current move time. The value is not changed.
                var rpmValue = (60f / maxRpm) / segment + 0.863f * mc2Value;
                if (moveTime < rpmValue)
                {
                    MessageBox.Show(Window.GetWindow(this), string.Format(_resource.getLanguage("RES_ID_SEGMENT_MOVE_TIME_ERR"), moveTimeValue.Value), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
    }

    /// <summary>
    /// Rounds up to two decimals. For example, 0.132 becomes 13.2, then 14 after Ceiling, then
    /// 0.14.
    /// </summary>
    private float GetModifyValue(float modifyValue)
    {
        return (float)(Math.Ceiling(modifyValue * 100) / 100);
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the copy's control fields point to the same child
    /// controls as this instance.
    /// </summary>
    public SegmentProgramControl CopySegmentProgram()
    {
        return (SegmentProgramControl)MemberwiseClone();
    }

    /// <summary>
    /// Copies every input from another instance by index, value or check state. Each unit is copied
    /// before its value, the brake before the timer check and the M-code option before the bits,
    /// because those handlers reset the dependent values. Assigning the value afterwards keeps the
    /// copied one.
    /// </summary>
    public void SetSegmentProgram(SegmentProgramControl segPrg)
    {
        this.cmbHomePos.SelectedIndex = segPrg.cmbHomePos.SelectedIndex;
        this.cmbHomePosDirection.SelectedIndex = segPrg.cmbHomePosDirection.SelectedIndex;
        this.homePosSpeedCheck.IsChecked = segPrg.homePosSpeedCheck.IsChecked;
        this.cmbHomePosSpeedUnit.SelectedIndex = segPrg.cmbHomePosSpeedUnit.SelectedIndex;
        this.homePosSpeedValue.Value = segPrg.homePosSpeedValue.Value;

        this.cmbShiftAmountUnit.SelectedIndex = segPrg.cmbShiftAmountUnit.SelectedIndex;
        this.shiftAmountValue.Value = segPrg.shiftAmountValue.Value;

        this.segmentsValue.Value = segPrg.segmentsValue.Value;
        this.moveTimeValue.Value = segPrg.moveTimeValue.Value;
        this.cmbTurnDirection.SelectedIndex = segPrg.cmbTurnDirection.SelectedIndex;

        this.cmbAfterStop.SelectedIndex = segPrg.cmbAfterStop.SelectedIndex;
        this.dwellValue.Value = segPrg.dwellValue.Value;

        this.cmbBrake.SelectedIndex = segPrg.cmbBrake.SelectedIndex;
        this.delayTimerCheck.IsChecked = segPrg.delayTimerCheck.IsChecked;
        this.delayTimerValue.Value = segPrg.delayTimerValue.Value;

        this.cmbMCode.SelectedIndex = segPrg.cmbMCode.SelectedIndex;
        this.cmbMcode1.SelectedIndex = segPrg.cmbMcode1.SelectedIndex;
        this.cmbMcode2.SelectedIndex = segPrg.cmbMcode2.SelectedIndex;
        this.cmbMcode3.SelectedIndex = segPrg.cmbMcode3.SelectedIndex;
    }

    /// <summary>
    /// Builds a semicolon-separated summary in a fixed field order. Combo fields hold their XML
    /// attribute text, numeric fields hold "value unit" or empty when unused, and the M-code field
    /// holds the bit list.
    /// </summary>
    public string GetSegmentPrg()
    {
        string ret = string.Empty;

        ret += GetCmbValue(cmbHomePos.SelectedItem) + ";";                                           // HomePos
        ret += GetCmbValue(cmbHomePosDirection.SelectedItem) + ";";                                  // HomePosDirection
        ret += GetTxtValue(homePosSpeedValue.Value, homePosSpeedCheck.IsChecked, GetCmbValue(cmbHomePosSpeedUnit.SelectedItem)) + ";";   // HomePosSpeed
        ret += GetTxtValue(shiftAmountValue.Value, true, GetCmbValue(cmbShiftAmountUnit.SelectedItem)) + ";"; // ShiftAmount
        // The segment count has no unit, so it comes out as the number followed by a single
        // trailing space, for example "8 ".
        ret += GetTxtValue(segmentsValue.Value, true, string.Empty) + ";";                           // Segments
        ret += GetTxtValue(moveTimeValue.Value, true, moveTimeUnit.Text) + ";";                      // MoveTime
        ret += GetCmbValue(cmbTurnDirection.SelectedItem) + ";";                                     // TurnDirection
        ret += GetCmbValue(cmbAfterStop.SelectedItem) + ";";                                         // AfterStop
        ret += GetTxtValue(dwellValue.Value, (cmbAfterStop.SelectedItem == cmbItemAfterStop2), dwellUnit.Text) + ";";      // Dwell
        ret += GetCmbValue(cmbBrake.SelectedItem) + ";";                                             // Brake
        ret += GetTxtValue(delayTimerValue.Value, delayTimerCheck.IsChecked, delayTimerUnit.Text) + ";"; // DelayTimer 
        ret += GetCmbValue(cmbMCode.SelectedItem) + ";";                                             // Mcode
        ret += GetMCodeValue() + ";";                                                                // Mcode [x],[x],[x]/M01,M02
        // Eight empty trailing fields follow the thirteen filled ones.
        ret += ";;;;;;;;";

        return ret;
    }

    /// <summary>
    /// Returns the item's XML attribute text. It returns empty when there is no selection or the
    /// item content is not an XmlAttribute.
    /// </summary>
    private string GetCmbValue(object obj)
    {
        if ((obj as ComboBoxItem)?.Content is not System.Xml.XmlAttribute xmlAttr)
        {
            return string.Empty;
        }
        return xmlAttr.Value;
    }

    /// <summary>
    /// Gives empty unless isChecked is exactly true, so a null check state counts as unchecked.
    /// Otherwise it gives, for example, "2 rpm".
    /// </summary>
    private string GetTxtValue(double value, bool? isChecked, string unit)
    {
        if (isChecked != true)
        {
            return string.Empty;
        }
        return $"{value} {unit}";
    }

    /// <summary>
    /// Gives "[0] [3] [0]" style text only for the first M-code option, and empty otherwise.
    /// </summary>
    private string GetMCodeValue()
    {
        if (cmbMCode.SelectedItem != cmbItemMCode1)
        {
            return string.Empty;
        }

        return $"[{GetMCodeBitValue(cmbMcode1)}] [{GetMCodeBitValue(cmbMcode2)}] [{GetMCodeBitValue(cmbMcode3)}]";
    }

    /// <summary>
    /// Calls ToString on the selected item, so each bit combo needs a selection at this point. A
    /// non-integer item becomes a single space inside the brackets.
    /// </summary>
    private string GetMCodeBitValue(ComboBox cmb)
    {
        if (!int.TryParse(cmb.SelectedItem.ToString(), out var bit))
        {
            return " ";
        }

        return bit.ToString();
    }

    private void MenuItem_Click(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Emits NC blocks in a fixed order, each ended by ';'. ConvertToSegment reads them back in the
    /// same order, so any change to the order or content here must be matched there.
    /// </summary>
    public string ConvertToNcCode(bool isAddLast = false)
    {
        string ret = string.Empty;

        // The shift blocks are written only in the second home mode. N1_1 or N1_2 marks degrees or
        // pulses, and the shift value follows N2.
        if (cmbHomePos.SelectedItem == cmbItemHomePos2)
        {
            if (cmbShiftAmountUnit.SelectedItem == cmbItemShiftAmountUnitDeg)
            {
                ret += NcCode.N1_1 + ";" + NcCode.N2;
            }
            else if (cmbShiftAmountUnit.SelectedItem == cmbItemShiftAmountUnitPls)
            {
                ret += NcCode.N1_2 + ";" + NcCode.N2;
            }

            ret += GetValueString(shiftAmountValue) + ";";
        }

        // The segment count always goes out on the N3 block, which ConvertToSegment treats as
        // required.
        ret += NcCode.N3 + GetValueString(segmentsValue) + ";";

        // The first brake option wraps blocks in extra steps: N4 here, N8 and N10 around N9, N12
        // and N13 after the move, and N16_1 instead of N16_2.
        bool isBrakeDelay = cmbBrake.SelectedItem == cmbItemBrake1;
        if (isBrakeDelay)
        {
            ret += NcCode.N4 + ";";
        }

        // In the first home mode the speed block is written only when ticked. The direction goes
        // out as its 1-based index after N6_1, so the first item is written as 1.
        if (cmbHomePos.SelectedItem == cmbItemHomePos1)
        {
            if (homePosSpeedCheck.IsChecked.GetValueOrDefault())
            {
                ret += NcCode.N5_1 + GetValueString(homePosSpeedValue) + ";";
            }
            ret += NcCode.N6_1 + GetValueIndex(cmbHomePosDirection) + ";" + NcCode.N7_1 + ";";
        }
        else if (cmbHomePos.SelectedItem == cmbItemHomePos2)
        {
            if (cmbHomePosSpeedUnit.SelectedItem == cmbItemHomePosUnitRpm)
            {
                ret += NcCode.N5_2 + ";";
            }
            else
            {
                ret += NcCode.N5_3 + ";";
            }

            // In the second home mode the direction picks the N6 variant, and the speed value
            // rides on that N6 block. ConvertToSegment therefore reads the speed from the N6 text.
            if (cmbHomePosDirection.SelectedItem == cmbItemHomePosDirection1)
            {
                ret += NcCode.N6_2;
            }
            else if (cmbHomePosDirection.SelectedItem == cmbItemHomePosDirection2)
            {
                ret += NcCode.N6_3;
            }
            else if (cmbHomePosDirection.SelectedItem == cmbItemHomePosDirection3)
            {
                ret += NcCode.N6_4;
            }
            ret += GetValueString(homePosSpeedValue) + ";";

            if (cmbMCode.SelectedItem == cmbItemMCode2)
            {
                // MCode2
                ret += NcCode.N7_2 + ";";
            }
        }
        if (isBrakeDelay)
        {
            ret += NcCode.N8 + ";";
        }
        // N9 is always written, and ConvertToSegment fails if it is missing.
        ret += NcCode.N9 + ";";
        if (isBrakeDelay)
        {
            ret += NcCode.N10 + ";";
        }

        // The turn direction picks the N11 variant, and the move time follows it.
        if (cmbTurnDirection.SelectedItem == cmbItemTurnDirection1)
        {
            ret += NcCode.N11_1;
        }
        else if (cmbTurnDirection.SelectedItem == cmbItemTurnDirection2)
        {
            ret += NcCode.N11_2;
        }
        ret += GetValueString(moveTimeValue) + ";";

        if (isBrakeDelay)
        {
            if (delayTimerCheck.IsChecked.GetValueOrDefault())
            {
                ret += NcCode.N12 + GetValueString(delayTimerValue) + ";";
            }
        }
        if (isBrakeDelay)
        {
            ret += NcCode.N13 + ";";
        }

        // The first M-code option writes N14_1 followed by one M2n token per bit, for example bits
        // 0, 3 and 0 give M20M23M20. The second option writes N14_2 alone.
        if (cmbMCode.SelectedItem == cmbItemMCode1)
        {
            ret += NcCode.N14_1 + GetMcodeBit(cmbMcode1);
            ret += GetMcodeBit(cmbMcode2);
            ret += GetMcodeBit(cmbMcode3) + ";";
        }
        else if (cmbMCode.SelectedItem == cmbItemMCode2)
        {
            ret += NcCode.N14_2 + ";";
        }

        // ConvertToSegment looks for this M0 inside the N14 block to restore the first after-stop
        // option.
        if (cmbAfterStop.SelectedItem == cmbItemAfterStop1)
        {
            if (cmbMCode.SelectedItem == cmbItemMCode3)
            {
                ret += NcCode.N15_1 + ";";
            }
            else
            {
                // MCode出力が選択されているのにN15_1を使用するとMCodeが出力されないため。
                ret = ret.TrimEnd(';') + NcCode.M0 + ";";
            }
        }
        else if (cmbAfterStop.SelectedItem == cmbItemAfterStop2)
        {
            ret += NcCode.N15_2 + GetValueString(dwellValue) + ";";
        }

        // The final block has no ';'. ConvertToSegment expects the remaining text to equal N16_1
        // or N16_2 followed by N17, which is what this method produces when isAddLast is true.
        if (isBrakeDelay)
        {
            ret += NcCode.N16_1;
        }
        else
        {
            ret += NcCode.N16_2;
        }

        if (isAddLast)
        {
            ret += NcCode.N17;
        }

        return ret;
    }

    /// <summary>
    /// Uses double.ToString with the current culture, so the decimal separator follows the thread
    /// culture.
    /// </summary>
    private string GetValueString(C1NumericBox numericBox)
    {
        return numericBox.Value.ToString();
    }

    /// <summary>
    /// Turns a bit value into an "M2" token, for example 3 becomes "M23". A non-integer item gives
    /// an empty string, and ToString on the selection needs an item to be selected.
    /// </summary>
    private string GetMcodeBit(ComboBox cmb)
    {
        if (!int.TryParse(cmb.SelectedItem.ToString(), out var bit))
        {
            return string.Empty;
        }

        return $"M2{bit}";
    }

    /// <summary>
    /// Converts to 1-based, so index 0 becomes 1. SetSelectedIndex subtracts the 1 again when
    /// parsing.
    /// </summary>
    private int GetValueIndex(ComboBox cmb)
    {
        return cmb.SelectedIndex + 1;
    }

    private void MenuItem_Click_1(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Parses NC text in the order ConvertToNcCode writes it and sets the controls as it goes. A
    /// false return can leave some controls already changed. Required blocks are N3, N9, N11 and,
    /// with brake delay, N8, N10 and N13. The tail must match exactly.
    /// </summary>
    public bool ConvertToSegment(string ncCode)
    {
        // N1 (切り替え位置+階段状割り出し)
        var target1 = GetNcCode(ncCode, "N1");     //(N1;)
        // res keeps the N1 block so the shift unit can be set later. That happens after the home
        // mode is set, because the mode handler can change the shift inputs.
        var res = target1.ncCode;
        var target2 = GetNcCode(target1.nextCode, "N2");    // (N2 XXX.XXX)
        var repTarget = target2.ncCode;

        var target3 = GetNcCode(target2.nextCode, "N3");    // (N3 XXXXXXXXXX)
        // Optional blocks that are absent come back empty, with the text left unconsumed. So N3
        // missing from the result means the required segment block was not found.
        if (!target3.ncCode.Contains(NcCode.N3))
        {
            return false;
        }
        SetValueString(this.segmentsValue, target3.ncCode, NcCode.N3);

        var target4 = GetNcCode(target3.nextCode, "N4");     // (N4 SXXX.XXXMS00) ブレーキ遅延
        if (target4.ncCode.Contains(NcCode.N4))
        {
            SetSelectedItem(this.cmbBrake, this.cmbItemBrake1);
        }
        else
        {
            SetSelectedItem(this.cmbBrake, this.cmbItemBrake2);
            // Without brake delay the timer value is reset to 0.1. An empty repTarget makes
            // GetReplaceValue return "0.1" unchanged for parsing.
            SetValueString(this.delayTimerValue, "0.1", string.Empty);
        }

        var target5 = GetNcCode(target4.nextCode, "N5");     // (N5 SXXXXXXMSXxxx) 原点復帰スピード
        var ncCode5 = target5.ncCode;
        var target6 = GetNcCode(target5.nextCode, "N6");     // (N6 X01) or (N6 SXXXRP)原点復帰方向
        var ncCode6 = target6.ncCode;
        // N5_1 means the first home mode with speed enabled. N5_2 or N5_3 means the second mode
        // with an rpm or seconds unit. N6_1 with no N5 means the first mode with speed off and a
        // default of 2.0.
        if (ncCode5.Contains(NcCode.N5_1))
        {
            SetSelectedItem(this.cmbHomePos, this.cmbItemHomePos1);
            SetSelectedIndex(this.cmbHomePosDirection, ncCode6, NcCode.N6_1);
            SetCheckedValue(this.homePosSpeedCheck, true);
            SetValueString(this.homePosSpeedValue, ncCode5, NcCode.N5_1);
        }
        else if (ncCode5.Contains(NcCode.N5_2) || ncCode5.Contains(NcCode.N5_3))
        {
            SetSelectedItem(this.cmbHomePos, this.cmbItemHomePos2);
            string repStr = string.Empty;
            if (ncCode6.Contains(NcCode.N6_2))
            {
                SetSelectedItem(this.cmbHomePosDirection, this.cmbItemHomePosDirection1);
                repStr = NcCode.N6_2;
            }
            else if (ncCode6.Contains(NcCode.N6_3))
            {
                SetSelectedItem(this.cmbHomePosDirection, this.cmbItemHomePosDirection2);
                repStr = NcCode.N6_3;
            }
            else if (ncCode6.Contains(NcCode.N6_4))
            {
                SetSelectedItem(this.cmbHomePosDirection, this.cmbItemHomePosDirection3);
                repStr = NcCode.N6_4;
            }
            else
            {
                return false;
            }
            if (ncCode5.Contains(NcCode.N5_2))
            {
                SetSelectedItem(this.cmbHomePosSpeedUnit, this.cmbItemHomePosUnitRpm);
            }
            else if (ncCode5.Contains(NcCode.N5_3))
            {
                SetSelectedItem(this.cmbHomePosSpeedUnit, this.cmbItemHomePosUnitSec);
            }
            // The unit was selected just before, so the unit handler's reset of the value is
            // overwritten by the speed parsed from the N6 block.
            SetValueString(this.homePosSpeedValue, ncCode6, repStr);
        }
        else if (ncCode6.Contains(NcCode.N6_1))
        {
            // A first-mode program without a speed block: direction from the N6_1 index, speed
            // unticked, and the value reset to 2.0.
            SetSelectedItem(this.cmbHomePos, this.cmbItemHomePos1);
            SetSelectedIndex(this.cmbHomePosDirection, ncCode6, NcCode.N6_1);
            SetCheckedValue(this.homePosSpeedCheck, false);
            SetValueString(this.homePosSpeedValue, "2.0", string.Empty);
        }

        if (res.Contains(NcCode.N1_1))
        {
            SetSelectedItem(this.cmbShiftAmountUnit, this.cmbItemShiftAmountUnitDeg);
        }
        else if (res.Contains(NcCode.N1_2))
        {
            SetSelectedItem(this.cmbShiftAmountUnit, this.cmbItemShiftAmountUnitPls);
        }

        // Parses whatever follows N2 as the shift value. If no N2 block was found, the empty text
        // fails to parse and the current value stays.
        SetValueString(this.shiftAmountValue, repTarget, NcCode.N2);

        var target7 = GetNcCode(target6.nextCode, "N7");     // N7

        // The brake choice was taken from N4 above and decides which of the following blocks are
        // required.
        bool isN4 = cmbBrake.SelectedItem == cmbItemBrake1;
        var target8 = GetNcCode(target7.nextCode, "N8");
        if (isN4 && !target8.ncCode.Contains(NcCode.N8))
        {
            return false;
        }

        var target9 = GetNcCode(target8.nextCode, "N9");     // N9
        if (!target9.ncCode.Contains(NcCode.N9))
        {
            return false;
        }
        var target10 = GetNcCode(target9.nextCode, "N10");

        if (isN4 && !target10.ncCode.Contains(NcCode.N10))
        {
            return false;
        }

        var target11 = GetNcCode(target10.nextCode, "N11");  // (N11 A/BXXX.XMS00)
        if (target11.ncCode.Contains(NcCode.N11_1))
        {
            SetSelectedItem(this.cmbTurnDirection, this.cmbItemTurnDirection1);
            SetValueString(this.moveTimeValue, target11.ncCode, NcCode.N11_1);
        }
        else if (target11.ncCode.Contains(NcCode.N11_2))
        {
            SetSelectedItem(this.cmbTurnDirection, this.cmbItemTurnDirection2);
            SetValueString(this.moveTimeValue, target11.ncCode, NcCode.N11_2);
        }
        else
        {
            return false;
        }

        var target12 = GetNcCode(target11.nextCode, "N12");  // (N12 SXXX.XXXS00)
        var ncCode12 = target12.ncCode;
        if (ncCode12.Contains(NcCode.N12))
        {
            SetValueString(this.delayTimerValue, ncCode12, NcCode.N12);
            SetCheckedValue(this.delayTimerCheck, true);
        }

        var target13 = GetNcCode(target12.nextCode, "N13");
        if (isN4 && !target13.ncCode.Contains(NcCode.N13))
        {
            return false;
        }

        var target14 = GetNcCode(target13.nextCode, "N14");  // (N14;)
        var ncCode14 = target14.ncCode;

        var target15 = GetNcCode(target14.nextCode, "N15");  // (N15 XXXXXXX)
        var ncCode15 = target15.ncCode;

        // N14_2 is the second M-code option and N14_1 plus MCode is the first. The first
        // after-stop option is recognised by M0 inside N14 in those cases, and by N15_1 otherwise.
        if (ncCode14.Contains(NcCode.N14_2))
        {
            SetSelectedItem(this.cmbMCode, this.cmbItemMCode2);
            if (ncCode14.Contains(NcCode.M0))
            {
                SetSelectedItem(this.cmbAfterStop, this.cmbItemAfterStop1);
            }
            else if (ncCode15.Contains(NcCode.N15_2))
            {
                SetSelectedItem(this.cmbAfterStop, this.cmbItemAfterStop2);
            }
        }
        else if (ncCode14.Contains(NcCode.N14_1 + NcCode.MCode))
        {
            SetSelectedItem(this.cmbMCode, this.cmbItemMCode1);
            SetMCodeBit(ncCode14);
            if (ncCode14.Contains(NcCode.M0))
            {
                SetSelectedItem(this.cmbAfterStop, this.cmbItemAfterStop1);
            }
            else if (ncCode15.Contains(NcCode.N15_2))
            {
                SetSelectedItem(this.cmbAfterStop, this.cmbItemAfterStop2);
            }
        }
        else
        {
            SetSelectedItem(this.cmbMCode, this.cmbItemMCode3);
            if (ncCode15.Contains(NcCode.N15_1))
            {
                SetSelectedItem(this.cmbAfterStop, this.cmbItemAfterStop1);
            }
            else if (ncCode15.Contains(NcCode.N15_2))
            {
                SetSelectedItem(this.cmbAfterStop, this.cmbItemAfterStop2);
            }
        }

        // Dwell is read only for the second after-stop option, matching ConvertToNcCode.
        if (cmbAfterStop.SelectedItem == cmbItemAfterStop2)
        {
            SetValueString(this.dwellValue, ncCode15, NcCode.N15_2);
        }

        // After N15, nothing may remain except the closing pair. Any extra or missing text fails
        // the whole parse.
        var target16 = target15.nextCode;
        if (isN4 && target16 != NcCode.N16_1 + NcCode.N17)
        {
            return false;
        }
        else if (!isN4 && target16 != NcCode.N16_2 + NcCode.N17)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Takes the text up to the first ';' as the block and the rest, with leading ';' removed, as
    /// the remainder. With no ';' or no match it returns an empty block and the unchanged input, so
    /// optional blocks can be skipped.
    /// </summary>
    private (string ncCode, string nextCode) GetNcCode(string ncCode, string target)
    {
        var num = ncCode.IndexOf(";");
        if (num == -1)
        {
            return (string.Empty, ncCode);
        }

        var ret = ncCode.Substring(0, num);
        // Requires the target to be followed by a non-digit, so "N1" does not match inside "N10".
        // The regex is run on the whole remaining text rather than only the first block.
        var match = Regex.Match(ncCode, target + @"[^0-9]");

        if (!match.Success)
        {
            return (string.Empty, ncCode);
        }

        var next = ncCode.Substring(num + 1).TrimStart(';');

        return (ret, next);
    }

    /// <summary>
    /// Parses the number left after removing repTarget and selects the item at that 1-based
    /// position. For example, 2 selects index 1. Non-numeric text leaves the selection unchanged.
    /// </summary>
    private void SetSelectedIndex(ComboBox cmb, string ncCode, string repTarget)
    {
        if(!int.TryParse(GetReplaceValue(ncCode, repTarget), out var selectValue))
        {
            return;
        }

        cmb.SelectedIndex = selectValue - 1;
    }

    private void SetSelectedItem(ComboBox cmb, ComboBoxItem cmbItem)
    {
        cmb.SelectedItem = cmbItem;
    }

    /// <summary>
    /// Removes the N14_1 and M0 markers, splits on MCode and drops empty pieces. Up to three
    /// leading integers are then selected as the int items of bits 1 to 3.
    /// </summary>
    private void SetMCodeBit(string ncCode)
    {
        // The two constants are joined into a regex pattern, so any regex metacharacters in them
        // take their regex meaning.
        string[] arr = Regex.Replace(ncCode, NcCode.N14_1 + "|" + NcCode.M0, string.Empty).Split((NcCode.MCode ?? ""), StringSplitOptions.None).Where(x => { return x != string.Empty; }).ToArray();

        if (arr.Length != 0)
        {
            if (int.TryParse(arr[0], out var setValue))
            {
                cmbMcode1.SelectedItem = setValue;
            }
        }
        if (arr.Length > 1)
        {
            if (int.TryParse(arr[1], out var setValue))
            {
                cmbMcode2.SelectedItem = setValue;
            }
        }
        if (arr.Length > 2)
        {
            if (int.TryParse(arr[2], out var setValue))
            {
                cmbMcode3.SelectedItem = setValue;
            }
        }
    }

    private void SetCheckedValue(CheckBox checkBox, bool isChecked)
    {
        checkBox.IsChecked = isChecked;
    }

    /// <summary>
    /// Parses the text left after removing repTarget. On failure the numeric box keeps its current
    /// value.
    /// </summary>
    private void SetValueString(C1NumericBox c1Numeric, string ncCode, string repTarget)
    {
        if (!double.TryParse(GetReplaceValue(ncCode, repTarget), out var value))
        {
            return;
        }

        c1Numeric.Value = value;
    }

    /// <summary>
    /// An empty repTarget returns the text unchanged. Otherwise every occurrence of repTarget is
    /// removed, not only a leading one.
    /// </summary>
    private string GetReplaceValue(string ncCode, string repTarget)
    {
        if (repTarget == string.Empty)
        {
            return ncCode;
        }

        string ret = ncCode.Replace(repTarget, string.Empty);
        return ret;
    }
}
