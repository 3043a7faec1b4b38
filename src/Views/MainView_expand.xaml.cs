/*
 * Shows the cellular module's state in an expanded window and lets the user edit APN settings,
 * connect, disconnect, lock the SIM and change its PIN. A DispatcherTimer polls once a second
 * after the window is activated following a view switch; each tick reads the module through
 * MainView_reduce and turns the values in CommonStatus into switch states, signal image and SIM
 * text. CommonStatus is the state shared with the rest of the program. Its OperationTriggered flag
 * tells user edits apart from changes made from code: code clears it before setting a control, and
 * handlers act or count an edit only while it is true. Connecting copies the fields into
 * CommonStatus and registers them with the module through NativeMethods, on a worker thread.
 */
using _4gCellularControl.CellularCtrl;
using _4gCellularControl.Common;
using _4gCellularControl.Properties;
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shell;
using System.Windows.Threading;

namespace _4gCellularControl.Views
{
    /// <summary>
    /// MainView_expand.xaml の相互作用ロジック
    /// </summary>
    public partial class MainView_expand : Window
    {
        /// <summary>
        /// Polling timer. The constructor creates it, Window_Activated starts it, and
        /// Reduce_Button_Click and Window_Closing stop it.
        /// </summary>
        DispatcherTimer timerExpand;

        public MainView_expand()
        {
            InitializeComponent();
            // Binding the timer to this window's Dispatcher makes Tick run on the UI thread, so
            // the handler sets controls without marshalling.
            timerExpand = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
            timerExpand.Interval = TimeSpan.FromSeconds(1);
            timerExpand.Tick += TimerExpand_Tick;
        }

        // APNSettingViewにConnectSwitchの状態を反映する
        private async void SetConnectSwitch(bool? status)
        {
            // The work is queued through Task.Run and then invoked back on the UI thread. A caller
            // on the UI thread therefore carries on at this await, and the switch changes a little
            // later, after the caller's current step.
            await Task.Run(() => this.Dispatcher.Invoke(new Action(() =>
            {
                // Nothing is done when the box already shows the status, so repeated ticks with
                // the same value leave CommonStatus.ConnectSwitchStatus and the controls alone.
                if (ConnectCheckBox.IsChecked != status)
                {
                    CommonStatus.ConnectSwitchStatus = status;
                    // Cleared while the check box is set from code, so this change is not treated
                    // as a user operation, then restored as it was once the switch is updated.
                    bool operationTriggered = CommonStatus.OperationTriggered;
                    CommonStatus.OperationTriggered = false;
                    // A null status falls to default. The box is then shown with no text and
                    // cannot be clicked until a later call passes true or false.
                    switch (status)
                    {
                        case false:
                            ConnectStatus.Text = "Off";
                            ConnectCheckBox.IsChecked = false;
                            ConnectCheckBox.IsEnabled = true;
                            break;
                        case true:
                            ConnectCheckBox.IsChecked = true;
                            ConnectStatus.Text = "On";
                            ConnectCheckBox.IsEnabled = true;
                            break;
                        default:
                            ConnectCheckBox.IsChecked = null;
                            ConnectStatus.Text = "";
                            ConnectCheckBox.IsEnabled = false;
                            break;
                    }
                    CommonStatus.OperationTriggered = operationTriggered;
                }
            })));
        }

        // APNSettingViewにLockSwitchの状態を反映する
        private async void SetLockSwitch(bool? status)
        {
            // Same steps as SetConnectSwitch, applied to the lock box and
            // CommonStatus.LockSwitchStatus.
            await Task.Run(() => this.Dispatcher.Invoke(new Action(() =>
            {
                if (LockCheckBox.IsChecked != status)
                {
                    CommonStatus.LockSwitchStatus = status;
                    bool operationTriggered = CommonStatus.OperationTriggered;
                    CommonStatus.OperationTriggered = false;
                    switch (status)
                    {
                        case false:
                            LockStatus.Text = "Off";
                            LockCheckBox.IsChecked = false;
                            LockCheckBox.IsEnabled = true;
                            break;

                        case true:
                            LockCheckBox.IsChecked = true;
                            LockStatus.Text = "On";
                            LockCheckBox.IsEnabled = true;
                            break;

                        default:
                            LockCheckBox.IsChecked = null;
                            LockStatus.Text = "";
                            LockCheckBox.IsEnabled = false;
                            break;
                    }
                    CommonStatus.OperationTriggered = operationTriggered;
                }
            })));
        }

        /// <summary>
        /// Turns the SIM and connection codes in CommonStatus into the two switches and the
        /// ChangePin button. The nested Set calls queue their own UI work, so their effects land
        /// after this block has finished.
        /// </summary>
        private async void UpdateConnectionSwitchStatus()
        {
            await Task.Run(() => this.Dispatcher.Invoke(new Action(() =>
            {
                // A ready or unlocked SIM allows connecting. A PIN or PUK request forces connect off
                // with the lock on. Any other value leaves both switches unknown and disabled.
                if (CommonStatus.SimPinStatus == Constants.SeriErrorOk || CommonStatus.SimPinStatus == Constants.SeriErrorSimUnlocked)
                {
                    if (CommonStatus.ConnectStatus == Constants.SeriErrorConnected)
                    {
                        SetConnectSwitch(true);
                        ChangePin.IsEnabled = false;
                    }
                    else if (CommonStatus.ConnectStatus == Constants.SeriErrorNotConnected)
                    {
                        SetConnectSwitch(false);
                        ChangePin.IsEnabled = false;
                    }
                    else
                    {
                        // The connection code is neither connected nor not connected here. If the
                        // user has edited any APN field since the last connect attempt (for
                        // example ApnSettingChangeCount is 2), the switch is shown off and enabled
                        // so the new settings can be used; at 0 it stays unknown and disabled.
                        if (CommonStatus.ApnSettingChangeCount != 0)
                        {
                            SetConnectSwitch(false);
                        }
                        else
                        {
                            SetConnectSwitch(null);
                        }
                        ChangePin.IsEnabled = false;
                    }
                    // This runs after the connection branch, so for an unlocked SIM ChangePin
                    // ends up enabled whatever the connection state is. It is enabled only in that
                    // case.
                    if (CommonStatus.SimPinStatus == Constants.SeriErrorSimUnlocked)
                    {
                        SetLockSwitch(true);
                        ChangePin.IsEnabled = true;
                    }
                    else
                    {
                        SetLockSwitch(false);
                        ChangePin.IsEnabled = false;
                    }
                }
                else if(CommonStatus.SimPinStatus == Constants.SeriErrorSimPinLocked || CommonStatus.SimPinStatus == Constants.SeriErrorSimPukLocked)
                {
                    SetConnectSwitch(false);
                    SetLockSwitch(true);
                    ChangePin.IsEnabled = false;
                }
                else
                {
                    SetConnectSwitch(null);
                    SetLockSwitch(null);
                    ChangePin.IsEnabled = false;
                }
            })));
        }

        /// <summary>
        /// Shows the switch off and the no-signal image. The tick calls it when the connection code
        /// falls in the link error range.
        /// </summary>
        private async void DispDisconnect()
        {
            await Task.Run(() => this.Dispatcher.Invoke(new Action(() =>
            {
                bool operationTriggered = CommonStatus.OperationTriggered;
                CommonStatus.OperationTriggered = false;
                SetConnectSwitch(false);
                UpdateSignalLevel(Constants.SignalNotConnected);
                CommonStatus.OperationTriggered = operationTriggered;
            })));
        }

        /// <summary>
        /// Disables every input and shows the waiting image while the module handle is invalid. The
        /// next tick with a valid handle enables them again, except ChangePin, which
        /// UpdateConnectionSwitchStatus decides.
        /// </summary>
        private async void DispWaiting()
        {
            await Task.Run(() => this.Dispatcher.Invoke(new Action(() =>
            {
                ConnectCheckBox.IsEnabled = false;
                LockCheckBox.IsEnabled = false;
                ApnName.IsEnabled = false;
                Authtype.IsEnabled = false;
                UserName.IsEnabled = false;
                Password.IsEnabled = false;
                Networktype.IsEnabled = false;
                ChangePin.IsEnabled = false;
                SetConnectSwitch(null);
                SetLockSwitch(null);
                UpdateSignalLevel(Constants.SignalWait);
            })));
        }

        /// <summary>
        /// Called after a failed APN registration. OperationTriggered ends as true here whatever it
        /// was before, so later clicks count as user actions.
        /// </summary>
        private async void DispCannotConnect()
        {
            await Task.Run(() => this.Dispatcher.Invoke(new Action(() =>
            {
                CommonStatus.OperationTriggered = false;
                // The stored quality is reset as well, so later readers of SignalQuality also see
                // the no-signal value.
                CommonStatus.SignalQuality = Constants.SignalNotConnected;
                UpdateSignalLevel(CommonStatus.SignalQuality);
                SetConnectSwitch(false);
                CommonStatus.OperationTriggered = true;
            })));
        }

        /// <summary>
        /// Counts an edit only while OperationTriggered is true, then sets it true. A change from
        /// code, made with the flag cleared, is therefore skipped once, and later typing counts.
        /// The other field handlers below follow the same pattern.
        /// </summary>
        private void UserName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CommonStatus.OperationTriggered)
            {
                CommonStatus.ApnSettingChangeCount++;
            }
            CommonStatus.OperationTriggered = true;
        }

        private void ApnName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CommonStatus.OperationTriggered)
            {
                CommonStatus.ApnSettingChangeCount++;
            }
            CommonStatus.OperationTriggered = true;
        }

        /// <summary>
        /// Any choice other than no selection (-1) or the first entry (0) shows the ApnInfo3g
        /// notice. This check comes before the flag test, so it also fires when
        /// Window_ContentRendered restores a nonzero index that differs from the current one.
        /// </summary>
        private void Networktype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Networktype.SelectedIndex != -1 && Networktype.SelectedIndex != 0)
            {
                System.Windows.MessageBox.Show(_4gCellularControl.Properties.Resources.ApnInfo3g, _4gCellularControl.Properties.Resources.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }

            if (CommonStatus.OperationTriggered)
            {
                CommonStatus.ApnSettingChangeCount++;
            }
            CommonStatus.OperationTriggered = true;
        }

        /// <summary>
        /// Same counting as UserName_TextChanged, for the authentication type.
        /// </summary>
        private void Authtype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CommonStatus.OperationTriggered)
            {
                CommonStatus.ApnSettingChangeCount++;
            }
            CommonStatus.OperationTriggered = true;
        }

        /// <summary>
        /// Same counting, for the password box, which raises PasswordChanged rather than
        /// TextChanged.
        /// </summary>
        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (CommonStatus.OperationTriggered)
            {
                CommonStatus.ApnSettingChangeCount++;
            }
            CommonStatus.OperationTriggered = true;
        }

        /// <summary>
        /// Maps a quality value to an image. For example 5 or 4 gives SignalLevel_3 and 1 gives
        /// SignalLevel_1, while any unlisted value such as 9 falls to the level 0 image. C# rejects
        /// duplicate case labels, so SignalWait and SignalNotConnected must differ from 0 to 7 and
        /// from each other.
        /// </summary>
        private async void UpdateSignalLevel(int Level)
        {
            await Task.Run(() => this.Dispatcher.Invoke(new Action(() =>
            {
                switch (Level)
                {
                    case Constants.SignalWait:
                        // Relative URIs here resolve against the application, so the Constants
                        // paths are resource paths.
                        SignalLevel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.SignalLevel_Wait, UriKind.Relative));
                        break;
                    case 7:    // Signal Level 4
                    case 6:
                        SignalLevel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.SignalLevel_4, UriKind.Relative));
                        break;
                    case 5:    // Signal Level 3
                    case 4:
                        SignalLevel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.SignalLevel_3, UriKind.Relative));
                        break;
                    case 3:    // Signal Level 2
                    case 2:
                        SignalLevel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.SignalLevel_2, UriKind.Relative));
                        break;
                    case 1:    // Signal Level 1
                        SignalLevel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.SignalLevel_1, UriKind.Relative));
                        break;
                    case Constants.SignalNotConnected:    // No radio signal
                        SignalLevel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.SignalLevel_NotConnect, UriKind.Relative));
                        break;
                    case 0:     // Signal Level 0
                    default:
                        SignalLevel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.SignalLevel_0, UriKind.Relative));
                        break;
                }
            })));
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by pressing the left button on any part that raises
            // this event.
            this.DragMove();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The timer starts only on the first activation after WindowChanged was set. Clearing
            // the flag keeps later activations, such as returning from another application, from
            // touching the timer.
            if (CommonStatus.WindowChanged)
            {
                CommonStatus.WindowChanged = false;
                timerExpand.Start();
            }
        }

        /// <summary>
        /// Fills the APN fields from CommonStatus. OperationTriggered is cleared before each field
        /// is set, so that none of them is counted as an edit.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            CommonStatus.OperationTriggered = false;
            ApnName.Text = CommonStatus.ApnName;
            CommonStatus.OperationTriggered = false;
            UserName.Text = CommonStatus.UserName;
            CommonStatus.OperationTriggered = false;
            Password.Password = CommonStatus.Password;
            CommonStatus.OperationTriggered = false;
            Authtype.SelectedIndex = CommonStatus.AuthType;
            CommonStatus.OperationTriggered = false;
            Networktype.SelectedIndex = CommonStatus.NetworkType;
            // Set true once every field is filled, so that from here on user edits raise
            // ApnSettingChangeCount.
            CommonStatus.OperationTriggered = true;
        }

        private void Reduce_Button_Click(object sender, RoutedEventArgs e)
        {
            // Polling stops before the window hides. WindowChanged lets Window_Activated start it
            // again when this window is next activated.
            timerExpand.Stop();
            CommonStatus.WindowChanged = true;
            this.Hide();
            // The application's main window, not this one, is shown in place of this view.
            Application.Current.MainWindow.Show();
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing raises Window_Closing, which ends the application.
            this.Close();
        }

        /// <summary>
        /// Shuts the application down, so the hidden compact view does not keep the process and
        /// its single-instance mutex alive.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The timer is stopped first so no tick starts while the application shuts down.
            timerExpand.Stop();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Runs once a second on the UI thread while this view is shown. An invalid handle means
        /// the module is dropped or still starting, so the waiting state is shown instead of the
        /// switches. A link error from CheckReady is shown as a disconnection.
        /// </summary>
        private async void TimerExpand_Tick(object sender, EventArgs e)
        {
            // While a dialog of this view is open it talks to the module itself, and the lock
            // switch keeps the state that the user asked for.
            if (this.OwnedWindows.Count != 0)
            {
                return;
            }
            if (CommonStatus.H4gModuleHandle.IsInvalid)
            {
                DispWaiting();
            }
            else
            {
                // These inputs were disabled by DispWaiting while the handle was invalid.
                // ChangePin is left to UpdateConnectionSwitchStatus.
                ConnectCheckBox.IsEnabled = true;
                LockCheckBox.IsEnabled = true;
                ApnName.IsEnabled = true;
                Authtype.IsEnabled = true;
                UserName.IsEnabled = true;
                Password.IsEnabled = true;
                Networktype.IsEnabled = true;
                UpdateConnectionSwitchStatus();
            }

            // Buffers of capacity 64 for ReadModuleStatus to fill. The lines after the await use
            // whatever CommonStatus holds once the read returns.
            StringBuilder operatorName = new StringBuilder(64);
            StringBuilder apnName = new StringBuilder(64);
            await MainView_reduce.ReadModuleStatus(operatorName, apnName);
            CommonStatus.OperatorName = operatorName.ToString();
            CurrnetOperator.Text = CommonStatus.OperatorName;
            CurrentApn.Text = apnName.ToString();
            UpdateSignalLevel(CommonStatus.SignalQuality);
            // Only the PIN, PUK and unusable SIM codes have a message. Any other code clears the
            // text.
            switch (CommonStatus.SimPinStatus)
            {
                case Constants.SeriErrorSimPinLocked:
                    SimStatus.Text = _4gCellularControl.Properties.Resources.EnterPINtoConnect;
                    break;
                case Constants.SeriErrorSimPukLocked:
                    SimStatus.Text = _4gCellularControl.Properties.Resources.UnlockPUK;
                    break;
                case Constants.SeriErrorSimCanNotUse:
                    SimStatus.Text = _4gCellularControl.Properties.Resources.SimCanNotUse;
                    break;
                default:
                    SimStatus.Text = string.Empty;
                    break;
            }
            // Both ends are inclusive, so every code numbered from SeriErrorResponse through
            // SeriErrorCommNotReady is shown as a disconnection.
            if (CommonStatus.ConnectStatus >= Constants.SeriErrorResponse && CommonStatus.ConnectStatus <= Constants.SeriErrorCommNotReady)
            {
                DispDisconnect();
            }
        }

        /// <summary>
        /// Registers the APN settings from the fields, then connects with the compact view's
        /// sequence. An APN that the module still lacks shows ErrorAPNSetting.
        /// </summary>
        private async void ConnectCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Runs only for a user click. When SetConnectSwitch checks the box from code, the flag
            // is false and nothing happens.
            if (CommonStatus.OperationTriggered)
            {
                CommonStatus.ConnectSwitchStatus = true;
                // Kept false for the whole sequence, so field changes made while the worker runs
                // are not counted as edits.
                CommonStatus.OperationTriggered = false;
                MainView_reduce.UnlockSim(this);
                CommonStatus.ApnName = ApnName.Text;
                CommonStatus.UserName = UserName.Text;
                CommonStatus.Password = Password.Password;
                CommonStatus.AuthType = Authtype.SelectedIndex;
                CommonStatus.NetworkType = Networktype.SelectedIndex;
                int Quality = Constants.SignalNotConnected;
                int result = Constants.SeriErrorOk;
                await Task.Run(() =>
                {
                    // The module calls run on a worker thread, so the window keeps responding
                    // while the module is set up.
                    NativeMethods.SetRAT(CommonStatus.H4gModuleHandle, CommonStatus.NetworkType);
                    // The 4G APN is registered unless the type is 3G only, and the 3G APN unless
                    // it is 4G only. Any other type value registers both.
                    if (CommonStatus.NetworkType != Constants.NetworkType3g)
                    {
                        NativeMethods.Register4gAPN(CommonStatus.H4gModuleHandle, CommonStatus.ApnName, CommonStatus.UserName, CommonStatus.Password, CommonStatus.AuthType);
                    }
                    if (CommonStatus.NetworkType != Constants.NetworkType4g)
                    {
                        NativeMethods.Register3gAPN(CommonStatus.H4gModuleHandle, CommonStatus.ApnName, CommonStatus.UserName, CommonStatus.Password, CommonStatus.AuthType);
                    }
                    MainView_reduce.ConnectModule();
                    // Only the returned code is used. The quality and the two text buffers are
                    // discarded.
                    result = NativeMethods.CheckReady(CommonStatus.H4gModuleHandle, ref Quality, new StringBuilder(64), new StringBuilder(64));
                });
                // Reset after every attempt, so a later unknown connection state shows the switch
                // as unknown again until the user edits a field.
                CommonStatus.ApnSettingChangeCount = 0;
                if (result == Constants.SeriErrorApnNotreg)
                {
                    System.Windows.MessageBox.Show(_4gCellularControl.Properties.Resources.ErrorAPNSetting, _4gCellularControl.Properties.Resources.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    DispCannotConnect();
                }
                // User actions count again once the connect sequence and any error dialog are
                // done.
                CommonStatus.OperationTriggered = true;
            }
        }

        private async void ConnectCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Only a user click disconnects. Unchecking from code passes by.
            if (CommonStatus.OperationTriggered)
            {
                CommonStatus.ConnectSwitchStatus = false;
                CommonStatus.OperationTriggered = false;
                // The disconnect runs on a worker thread. The flag stays false until it returns.
                await Task.Run(MainView_reduce.DisconnectModule);
                CommonStatus.OperationTriggered = true;
            }
        }

        private void LockCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Both lock handlers go through ChangeLock, which ignores changes made from code.
            ChangeLock(true);
        }

        private void LockCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            ChangeLock(false);
        }

        /// <summary>
        /// Keeps the lock state that the user asked for, for SimLockPIN, and asks there for the PIN
        /// that sets it. Changes made from code pass by.
        /// </summary>
        private void ChangeLock(bool status)
        {
            if (CommonStatus.OperationTriggered)
            {
                CommonStatus.LockSwitchStatus = status;
                // Setting Owner adds the dialog to OwnedWindows, so ticks skip their work while it
                // is open. ShowDialog returns only when it closes.
                new SimLockPIN { Owner = this }.ShowDialog();
            }
        }

        private void ChangePin_Click(object sender, RoutedEventArgs e)
        {
            if (CommonStatus.OperationTriggered)
            {
                // Opened as an owned modal dialog, so polling pauses until it closes, as with
                // SimLockPIN.
                new ChangePIN { Owner = this }.ShowDialog();
            }
        }
    }
}
