/*
 * Hosts the auto-tuning panel for a servo driver and runs three operator actions against it
 * through OpertionTabModel.ValrivelComm: writing a servo gain, writing an inertia value, and a
 * load-estimation run. Each action first passes a chain of guard checks, and any failed check
 * shows a localized warning and stops. The load-estimation run hands its long, blocking steps to a
 * progress dialog's Loaded handler, which works on a background task. That task reaches the combo
 * boxes and the gain control only through Dispatcher.Invoke. The driver kind reported by
 * OpertionTabModel and ResourceMng chooses between the Axd, Mu and other code paths.
 */
using ValrivelCommLibrary;
using Operation1Library.Dialogs;
using ProgressWindow = AxRchkControl.Dialogs.ProgressWindow;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Operation1Library
{
    /// <summary>
    /// AutoTuning.xaml の相互作用ロジック
    /// </summary>
    public partial class AutoTuning : UserControl
    {
        /// <summary>
        /// The registered name is nameof(SetViewType), which matches the CLR wrapper below, so XAML
        /// and bindings reach this property through that wrapper. The default is Other, so a host
        /// that never sets it gets the non-Axd layout in UserControl_Loaded.
        /// </summary>
        public static readonly DependencyProperty ViewTypeProperty
        = DependencyProperty.Register(
            nameof(SetViewType),
            typeof(ViewType),
            typeof(AutoTuning),
            new PropertyMetadata(ViewType.Other));

        /// <summary>
        /// Only Axd is tested anywhere in this class, so Mu and Other behave the same here.
        /// </summary>
        public enum ViewType : byte
        {
            Mu,
            Axd,
            Other
        }
        /// <summary>
        /// Set on the first Loaded event so that the layout changes run once, even if WPF raises
        /// Loaded again when the control is re-added to the visual tree. A later change to
        /// SetViewType is therefore not reapplied to the layout.
        /// </summary>
        private bool _setVisible;
        public AutoTuning()
        {
            InitializeComponent();
            // This must come after InitializeComponent, because the combo items it selects exist
            // only once the XAML is loaded. UserControl_Loaded replaces these defaults with the
            // Axd ones when the view type is Axd.
            SetDefCmbValue();
        }
        private void SetDefCmbValue()
        {
            FrictionCmb.SelectedItem = FrictionSmall;
            OscillationAngCmb.SelectedItem = OscillationAngLarge;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_setVisible)
            {
                return;
            }

            _setVisible = true;

            // The branch depends on the SetViewType property, not on the connected driver. The Axd
            // layout hides the gain control and its button, while every other view hides
            // InertiaRomGrid instead.
            if (SetViewType == ViewType.Axd)
            {
                // Axd用の処理
                ServoGainVal.Visibility = Visibility.Hidden;
                ServoGainLabel.Visibility = Visibility.Hidden;

                // 負荷摩擦トルク
                LoadFrictionLabel.Visibility = Visibility.Visible;
                // 摩擦トルク
                FrictionLabel.Visibility = Visibility.Hidden;

                GainChangeBtn.Visibility = Visibility.Hidden;

                // The Axd defaults are medium friction and small angle, instead of the small
                // friction and large angle chosen in the constructor.
                SetAxdDefCmbValue();
            }
            else
            {
                // Mu用の処理
                // 負荷摩擦トルク
                LoadFrictionLabel.Visibility = Visibility.Hidden;
                // 摩擦トルク
                FrictionLabel.Visibility = Visibility.Visible;

                InertiaRomGrid.Visibility = Visibility.Hidden;
            }
        }

        private void SetAxdDefCmbValue()
        {
            FrictionCmb.SelectedItem = FrictionMedium;
            OscillationAngCmb.SelectedItem = OscillationAngSmall;
        }

        public ViewType SetViewType
        {
            get { return (ViewType)GetValue(ViewTypeProperty); }
            set { SetValue(ViewTypeProperty, value); }
        }

        /// <summary>
        /// Restores the gain and the combo defaults. The gain comes from the connected driver: 10
        /// for the new-driver check, 5 for the old-driver check, and 0 otherwise. The combos follow
        /// the view type, so the two can disagree if the view type does not match the driver.
        /// </summary>
        private void DefaultSet_Click(object sender, RoutedEventArgs e)
        {
            if (OpertionTabModel.IsTuningNewDriver())
            {
                ServoGainVal.Value = 10;
            }
            else if (OpertionTabModel.IsTuningOldDriver())
            {
                ServoGainVal.Value = 5;
            }
            else
            {
                ServoGainVal.Value = 0;
            }
            if (SetViewType == ViewType.Axd)
            {
                SetAxdDefCmbValue();
                return;
            }

            SetDefCmbValue();
        }

        /// <summary>
        /// Writes the gain control's value to SERVO_PARAM only after each of these guards passes,
        /// in this order: pre-check, a non-zero gain, the new-driver check, SetNcNotOut, a readable
        /// current SERVO_PARAM, G1/G2 zero for the driver kind, and the mode not being MODE_M5.
        /// </summary>
        private void GainChange_Click(object sender, RoutedEventArgs e)
        {
            if (!OpertionTabModel.PreCheck())
            {
                return;
            }

            if (!CheckServoGain())
            {
                return;
            }

            if (!OpertionTabModel.IsTuningNewDriver())
            {
                MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_NOT_TS_MU_XS_TYPE_MESSAGE"), OpertionTabModel.APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!OpertionTabControl.Model.SetNcNotOut())
            {
                return;
            }

            var ret = OpertionTabModel.ValrivelComm.L9_ParamDataOut(OpertionTabModel.SERVO_PARAM, false);
            if (ret.Result != CONNECT_RESULT.SUCCESS)
            {
                OpertionTabControl.Model.ResultErrorCommand(ret);
                return;
            }

            // A current SERVO_PARAM value of exactly "0" blocks the gain change. The test is a
            // string comparison, so the value must match "0" character for character.
            if (ret.Value == "0")
            {
                MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_TUNING_AFTER_AUTO_ERR"), OpertionTabModel.APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (OpertionTabModel.ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.MU_TYPE)
            {
                if (!OpertionTabModel.IsMuG1G2Zero())
                {
                    MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_GAIN_G1G2_NOT_ZERO"), OpertionTabModel.APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else
            {
                if (!OpertionTabModel.IsTsXsSGsG1G2Zero())
                {
                    MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_GAIN_G1G2_NOT_ZERO"), OpertionTabModel.APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            var modeRet = OpertionTabModel.ValrivelComm.L21_ModeOut();
            if (modeRet.Result != CONNECT_RESULT.SUCCESS)
            {
                OpertionTabControl.Model.ResultErrorCommand(modeRet);
                return;
            }

            // The gain change is refused while L21_ModeOut reports MODE_M5, the same mode the load
            // estimation uses.
            if (modeRet.Value == OpertionTabModel.MODE_M5)
            {
                MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_SEMIAUTO_SERVOOFF_ERR"), OpertionTabModel.APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var outVal = OpertionTabModel.ValrivelComm.L7_ParamDataIn(OpertionTabModel.SERVO_PARAM, ServoGainVal.Value.ToString(), false);
            if (outVal.Result == CONNECT_RESULT.SUCCESS)
            {
                // The gain display is refreshed only after a successful write; a failed write
                // shows the write-error message below.
                OpertionTabModel.AdjustmentUpdateGainValue();
                MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_SAVE_CMP_MESSAGE"), OpertionTabModel.APP_NAME, MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_TUNING_SERVO_GAIN_WRITE_ERR"), OpertionTabModel.APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Unlike the other two actions, this one runs only the pre-check before writing and does
        /// not test the gain or call SetNcNotOut.
        /// </summary>
        private void InertiaSet_Click(object sender, RoutedEventArgs e)
        {
            if (!OpertionTabModel.PreCheck())
            {
                return;
            }

            // イナーシャ(PRM120)を書き込み、PRM83を0、G2(PRM122)を-1にする
            if (!OpertionTabModel.InertiaValCmd(InertiaVal.Text))
            {
                MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_SAVE_ERR_MESSAGE"), OpertionTabModel.APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            OpertionTabModel.AdjustmentUpdateGainValue();
            MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_SAVE_CMP_MESSAGE"), OpertionTabModel.APP_NAME, MessageBoxButton.OK, MessageBoxImage.None);
        }

        /// <summary>
        /// This is an async void event handler. Its steps are the guards, the G1/G2 preparation for
        /// the driver kind, an operator confirmation, a switch to jog mode, a safety confirmation,
        /// the modal progress run, and then an alarm check. Returning at a Cancel leaves the driver
        /// in whatever state the earlier steps set.
        /// </summary>
        private async void LoadEstimation_Click(object sender, RoutedEventArgs e)
        {
            if (!OpertionTabModel.PreCheck())
            {
                return;
            }

            if (!CheckServoGain())
            {
                return;
            }

            if (!OpertionTabControl.Model.SetNcNotOut())
            {
                return;
            }

            // An Axd driver gets G2 written to -1, and a Mu driver gets G1 and G2 written to 0.
            // Any other driver is only checked for G1/G2 zero; nothing is written to it.
            if (OpertionTabModel.IsAxdDriver())
            {
                if (!SetAxdG2())
                {
                    MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_G2-1_ERR_MESSAGE"), OpertionTabModel.APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else if (OpertionTabModel.ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.MU_TYPE)
            {
                if (!SetMuG1G2())
                {
                    MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_TUNING_G1G2_WRITE00_ERR"), OpertionTabModel.APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else
            {
                if (!OpertionTabModel.IsTsXsSGsG1G2Zero())
                {
                    MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_G1G2_SWITCH_NOT_ZERO"), OpertionTabModel.APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            var mRet = MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_SERVO_OFF_QUESTION_MESS"), OpertionTabModel.APP_NAME, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            if (mRet == MessageBoxResult.Cancel)
            {
                return;
            }

            var jogRet = OpertionTabModel.ValrivelComm.M5_JogMode();
            if (jogRet.Result != CONNECT_RESULT.SUCCESS)
            {
                OpertionTabControl.Model.ResultErrorCommand(jogRet);
                return;
            }

            // Waits 500 ms on a worker thread so the UI stays responsive while jog mode takes
            // effect, before the safety prompt appears.
            await Task.Run(() =>
            {
                System.Threading.Thread.Sleep(500);
            });

            var ckRet = MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_AUTO_TUNING_CHECK_SAFE_MESSAGE"), OpertionTabModel.APP_NAME, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            if (ckRet == MessageBoxResult.Cancel)
            {
                return;
            }
            var pdlg = new ProgressWindow(OpertionTabModel.ResourceMng.getLanguage("RES_ID_LOAD_ESTIMATION_RUN")) { Owner = Application.Current.MainWindow };
            // Subscribing before ShowDialog makes the run start when the dialog appears.
            // ShowDialog blocks here until Pdlg_LoadedAsync sets DialogResult and closes the
            // window.
            pdlg.Loaded += Pdlg_LoadedAsync;
            pdlg.ShowDialog();

            if (pdlg.DialogResult.Value == false)
            {
                return;
            }

            var outVal = OpertionTabModel.ValrivelComm.L1_AlarmNumOut();
            // Completion needs both a successful read and the value NO_ALARM. A failed read is
            // reported as a tuning error, the same as an active alarm.
            if (outVal.Result == CONNECT_RESULT.SUCCESS && outVal.Value == OpertionTabModel.NO_ALARM)
            {
                MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_AUTOTUNING_COMP_MESS"), OpertionTabModel.APP_NAME, MessageBoxButton.OK, MessageBoxImage.Information);
                // After a clean run the driver is put back into automatic operation mode. If that
                // fails, the method returns before the gain refresh below.
                var automod = OpertionTabModel.ValrivelComm.M1_AutomaticOperationMode();
                if (automod.Result != CONNECT_RESULT.SUCCESS)
                {
                    OpertionTabControl.Model.ResultErrorCommand(automod);
                    return;
                }
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_AUTO_TUNING_ERROR_MESSAGE"), OpertionTabModel.APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            OpertionTabModel.AdjustmentUpdateGainValue();
        }

        /// <summary>
        /// Runs the physical estimation on a background task while the modal dialog is shown. The
        /// task writes the friction and angle parameters, writes the servo parameter, waits for
        /// rotation, and then waits for the motor to stop. Its boolean result becomes the dialog's
        /// DialogResult.
        /// </summary>
        private async void Pdlg_LoadedAsync(object sender, RoutedEventArgs e)
        {
            ProgressWindow pdlg = sender as ProgressWindow;
            var ret = await Task.Run(() =>
            {
                if (!SetFrictionAngle(pdlg)) return false;

                // Waits 1.5 s after the friction and angle writes before the servo parameter is
                // written.
                System.Threading.Thread.Sleep(1500);

                string servoValue = "";
                // An Axd driver always receives "1". Other drivers receive the gain control's
                // value, which must be read on the UI thread through the dispatcher.
                if (OpertionTabModel.IsAxdDriver())
                {
                    servoValue = "1";
                }
                else
                {
                    pdlg.Dispatcher.Invoke((Action)delegate
                    {
                        servoValue = ServoGainVal.Value.ToString();
                    });
                }

                var ret = OpertionTabModel.ValrivelComm.L7_ParamDataIn(OpertionTabModel.SERVO_PARAM, servoValue, false);
                if (ret.Result != CONNECT_RESULT.SUCCESS)
                {
                    OpertionTabControl.Model.DispacherResultError(ret, pdlg);
                    return false;
                }

                // 回転
                System.Threading.Thread.Sleep(6000);

                // モータが移動しているかをチェック
                for (int i = 0; i < 100; i++)
                {
                    if (!MovingChk())
                    {
                        break;
                    }
                }

                return true;
            });

            // DialogResult and Close must run on the dialog's own thread, because this
            // continuation is not guaranteed to run there.
            pdlg.Dispatcher.Invoke((Action)delegate
            {
                pdlg.DialogResult = ret;
                pdlg.Close();
            });
        }

        /// <summary>
        /// Samples the position twice, one second apart, and reports motion when the two samples
        /// differ by more than 0.01. For example, 12.345 then 12.350 gives a difference of 0.005,
        /// so the result is false (stopped). A missing status, a disconnected driver, a null result
        /// or an unparsable value also return false, which ends the caller's polling loop.
        /// </summary>
        private static bool MovingChk()
        {
            System.Threading.Thread.Sleep(1000);
            var st = OpertionTabControl.Model.GetDriverStatus();
            if (st == null || st.IsConnect == false)
                return false;

            var result = st.CurrentPosUserDegResult;
            if (result == null)
            {
                return false;
            }
            if (!double.TryParse(result.Value, out double pos1))
            {
                return false;
            }
            System.Threading.Thread.Sleep(1000);
            // The second sample is taken from the same st object fetched before the first sleep,
            // not from a new GetDriverStatus call.
            result = st.CurrentPosUserDegResult;
            if (result == null)
            {
                return false;
            }
            if (!double.TryParse(result.Value, out double pos2))
            {
                return false;
            }

            if (0.01f < Math.Abs(pos1 - pos2))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs on the background task. It fails if reading either parameter fails. It writes a
        /// parameter only when the value from the combos differs from the value read, and the
        /// comparison is textual. Each communication error is reported through the dialog's
        /// dispatcher before it returns false.
        /// </summary>
        private bool SetFrictionAngle(ProgressWindow pdlg)
        {
            var ret = OpertionTabModel.ValrivelComm.L9_ParamDataOut(OpertionTabModel.FRICTION_PARAM, false);
            if (ret.Result != CONNECT_RESULT.SUCCESS)
            {
                OpertionTabControl.Model.DispacherResultError(ret, pdlg);
                return false;
            }
            var ret_a = OpertionTabModel.ValrivelComm.L9_ParamDataOut(OpertionTabModel.OSCILLATION_ANGLE_PARAM, false);
            if (ret_a.Result != CONNECT_RESULT.SUCCESS)
            {
                OpertionTabControl.Model.DispacherResultError(ret_a, pdlg);
                return false;
            }

            string setFrictionVal = "";
            // The combo boxes are UI objects, so the setting is computed on the dialog's
            // dispatcher. For an Axd driver this also sends a parameter read from inside that
            // dispatcher call.
            pdlg.Dispatcher.Invoke((Action)delegate
            {
                setFrictionVal = GetThunTrqSettingValue();
            });

            if (setFrictionVal != ret.Value)
            {
                var ret2 = OpertionTabModel.ValrivelComm.L7_ParamDataIn(OpertionTabModel.FRICTION_PARAM, setFrictionVal, false);
                if (ret2.Result != CONNECT_RESULT.SUCCESS)
                {
                    OpertionTabControl.Model.DispacherResultError(ret2, pdlg);
                    return false;
                }
            }

            string setAnglenVal = "";
            pdlg.Dispatcher.Invoke((Action)delegate
            {
                setAnglenVal = GetThunSpdSettingValue();
            });

            if (setAnglenVal != ret_a.Value)
            {
                var ret2 = OpertionTabModel.ValrivelComm.L7_ParamDataIn(OpertionTabModel.OSCILLATION_ANGLE_PARAM, setAnglenVal, false);
                if (ret2.Result != CONNECT_RESULT.SUCCESS)
                {
                    OpertionTabControl.Model.DispacherResultError(ret2, pdlg);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps the friction combo to a parameter string. A Mu driver gets 500, 1000 or 2000 for
        /// small, medium or large, and "0" if nothing matches. Other non-Axd drivers get sel*500:
        /// 500, 1000 or 1500. An Axd driver gets a value from AutoTurnDefinition keyed by parameter
        /// 1006 and the selection.
        /// </summary>
        private string GetThunTrqSettingValue()
        {
            int iRet = 0;
            if (OpertionTabModel.ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.MU_TYPE)
            {
                if (FrictionCmb.SelectedItem == FrictionSmall)
                {
                    iRet = 500;
                }
                if (FrictionCmb.SelectedItem == FrictionMedium)
                {
                    iRet = 1000;
                }
                if (FrictionCmb.SelectedItem == FrictionLarge)
                {
                    iRet = 2000;
                }
            }
            else
            {
                // Starts at 1, so an unmatched selection is treated as small.
                int sel = 1;
                if (FrictionCmb.SelectedItem == FrictionSmall)
                {
                    sel = 1;
                }
                if (FrictionCmb.SelectedItem == FrictionMedium)
                {
                    sel = 2;
                }
                if (FrictionCmb.SelectedItem == FrictionLarge)
                {
                    sel = 3;
                }

                if (OpertionTabModel.IsAxdDriver())
                {
                    string drvH = "";
                    // If this read fails, drvH stays an empty string and is passed to the table
                    // lookup as is.
                    var ret = OpertionTabModel.ValrivelComm.L9_ParamDataOut(1006, true);
                    if (ret.Result == CONNECT_RESULT.SUCCESS)
                    {
                        drvH = ret.Value;
                    }
                    return AutoTurnDefinition.GetAutoTurnFrictionData(drvH, sel);
                }
                iRet = sel * 500;
            }
            return iRet.ToString();
        }

        /// <summary>
        /// Maps the angle combo (small=1, medium=2, large=3, and 1 if nothing matches) to a
        /// parameter string. An Axd driver looks up AutoTurnDefinition using parameters 1014 and
        /// 1006. A Mu driver gets sel*500: 500, 1000 or 1500. An XS driver gets sel*1550+850: 2400,
        /// 3950 or 5500. Any other driver gets sel*200+100: 300, 500 or 700.
        /// </summary>
        private string GetThunSpdSettingValue()
        {
            int iRet;
            int sel = 1;
            if (OscillationAngCmb.SelectedItem == OscillationAngSmall)
            {
                sel = 1;
            }
            if (OscillationAngCmb.SelectedItem == OscillationAngMedium)
            {
                sel = 2;
            }
            if (OscillationAngCmb.SelectedItem == OscillationAngLarge)
            {
                sel = 3;
            }

            if (OpertionTabModel.IsAxdDriver())
            {
                string drvH = "";
                // Each failed read leaves its string empty, and the lookup still runs with it.
                var ret = OpertionTabModel.ValrivelComm.L9_ParamDataOut(1014, true);
                if (ret.Result == CONNECT_RESULT.SUCCESS)
                {
                    drvH = ret.Value;
                }
                string drvD = "";
                var retd = OpertionTabModel.ValrivelComm.L9_ParamDataOut(1006, true);
                if (retd.Result == CONNECT_RESULT.SUCCESS)
                {
                    drvD = retd.Value;
                }

                return AutoTurnDefinition.GetAutoTurnStopSpeedData(drvH, drvD, sel);
            }
            else
            {
                if (OpertionTabModel.ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.MU_TYPE)
                {
                    iRet = sel * 500;
                }
                else if (OpertionTabModel.ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.XS_TYPE)
                {
                    iRet = sel * 1550 + 850;
                }
                else
                {
                    iRet = sel * 200 + 100;
                }
            }

            return iRet.ToString();
        }

        /// <summary>
        /// Writes "0" to MU_G1_PARAM and then to MU_G2_PARAM. It stops at the first failed write,
        /// so G2 is not touched when the G1 write fails.
        /// </summary>
        private static bool SetMuG1G2()
        {
            var ret = OpertionTabModel.ValrivelComm.L7_ParamDataIn(OpertionTabModel.MU_G1_PARAM, "0", false);
            if (ret.Result != CONNECT_RESULT.SUCCESS)
            {
                return false;
            }

            var ret2 = OpertionTabModel.ValrivelComm.L7_ParamDataIn(OpertionTabModel.MU_G2_PARAM, "0", false);
            if (ret2.Result != CONNECT_RESULT.SUCCESS)
            {
                return false;
            }

            return true;
        }

        private static bool SetAxdG2()
        {
            // The value -1 for AXD_G2_PARAM matches the RES_ID_G2-1_ERR_MESSAGE warning that the
            // caller shows when this returns false.
            var ret = OpertionTabModel.ValrivelComm.L7_ParamDataIn(OpertionTabModel.AXD_G2_PARAM, "-1", false);
            if (ret.Result != CONNECT_RESULT.SUCCESS)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// An Axd driver skips this check because its gain control is hidden and the estimation
        /// always writes "1". For every other driver, a gain of 0 is rejected with a warning.
        /// </summary>
        private bool CheckServoGain()
        {
            if (OpertionTabModel.IsAxdDriver())
            {
                return true;
            }

            if (0 == ServoGainVal.Value)
            {
                MessageBox.Show(Application.Current.MainWindow, OpertionTabModel.ResourceMng.getLanguage("RES_ID_TUNING_SERVO_GAIN_VAL_ERR"), OpertionTabModel.APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }
    }
}
