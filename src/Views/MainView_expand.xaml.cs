using _4gCellularControl.CellularCtrl;
using _4gCellularControl.Common;
using _4gCellularControl.Properties;
using System;
using System.Runtime.CompilerServices;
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
        DispatcherTimer timerExpand;
        private int timerCounter = 0;

        public MainView_expand()
        {
            InitializeComponent();
            timerExpand = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
            timerExpand.Interval = TimeSpan.FromSeconds(1);
            timerExpand.Tick += TimerExpand_Tick;
        }

        // APNSettingViewにConnectSwitchの状態を反映する
        private async void SetConnectSwitch(bool? status)
        {
            await Task.Run(() => this.Dispatcher.Invoke(new Action(() =>
            {
                if (ConnectCheckBox.IsChecked != status)
                {
                    CommonStatus.ConnectSwitchStatus = status;
                    // Cleared while the check box is set from code, so this change is not treated
                    // as a user operation, then restored to true once the switch is updated.
                    CommonStatus.OperationTriggered = false;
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
                        // A null status means the state is unknown: the check box shows neither
                        // state and cannot be clicked.
                        default:
                            ConnectCheckBox.IsChecked = null;
                            ConnectStatus.Text = "";
                            ConnectCheckBox.IsEnabled = false;
                            break;
                    }
                    CommonStatus.OperationTriggered = true;
                }
            })));
        }

        // APNSettingViewにLockSwitchの状態を反映する
        private async void SetLockSwitch(bool? status)
        {
            await Task.Run(() => this.Dispatcher.Invoke(new Action(() =>
            {
                if (LockCheckBox.IsChecked != status)
                {
                    CommonStatus.LockSwitchStatus = status;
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
                    CommonStatus.OperationTriggered = true;
                }
            })));
        }

        private async void UpdateConnectionSwitchStatus()
        {
            await Task.Run(() => this.Dispatcher.Invoke(new Action(() =>
            {
                // SimPinStatus 0 or 128 allows connecting. 256 or 512 forces connect off with the
                // lock on. Any other value leaves both switches unknown and disabled.
                if (CommonStatus.SimPinStatus == 0 || CommonStatus.SimPinStatus == 128)
                {
                    if (CommonStatus.ConnectStatus == 16384)
                    {
                        SetConnectSwitch(true);
                        ChangePin.IsEnabled = false;
                    }
                    else if (CommonStatus.ConnectStatus == 8192)
                    {
                        SetConnectSwitch(false);
                        ChangePin.IsEnabled = false;
                    }
                    else
                    {
                        // With an unknown connection state, any counted APN edit shows the switch
                        // as Off so the user can connect with the new settings. With no edits it
                        // stays unknown and disabled.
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
                    // This runs after the connection branch, so for SimPinStatus 128 ChangePin
                    // ends up enabled whatever the connection state is. It is enabled only in that
                    // case.
                    if (CommonStatus.SimPinStatus == 128)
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
                else if(CommonStatus.SimPinStatus == 256 || CommonStatus.SimPinStatus == 512)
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

        private async void DispDisconnect()
        {
            await Task.Run(() => this.Dispatcher.Invoke(new Action(() =>
            {
                CommonStatus.OperationTriggered = false;
                SetConnectSwitch(false);
                // 99 selects the no-signal image.
                UpdateSignalLevel(99);
                SetConnectSwitch(null);
                CommonStatus.OperationTriggered = true;
            })));
        }

        /// <summary>
        /// Locks every input while waiting. Setting both switches to null also disables them, and
        /// -1 selects the waiting image.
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
                UpdateSignalLevel(-1);
            })));
        }

        private async void DispCannotConnect()
        {
            await Task.Run(() => this.Dispatcher.Invoke(new Action(() =>
            {
                CommonStatus.OperationTriggered = false;
                // The stored quality is reset as well, so later readers of SignalQuality also see
                // the no-signal value 99.
                CommonStatus.SignalQuality = 99;
                UpdateSignalLevel(CommonStatus.SignalQuality);
                SetConnectSwitch(false);
                CommonStatus.OperationTriggered = true;
            })));
        }

        /// <summary>
        /// Each APN field handler counts one edit only while OperationTriggered is true. It then
        /// sets the flag back to true, so clearing the flag skips exactly one change event.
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

        private void Networktype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 (no selection) and 0 show no message. Any other choice shows the ApnInfo3g
            // notice before the change is counted.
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

        private void Authtype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CommonStatus.OperationTriggered)
            {
                CommonStatus.ApnSettingChangeCount++;
            }
            CommonStatus.OperationTriggered = true;
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (CommonStatus.OperationTriggered)
            {
                CommonStatus.ApnSettingChangeCount++;
            }
            CommonStatus.OperationTriggered = true;
        }

        /// <summary>
        /// Level -1 is waiting and 99 is no signal. Values 1 to 7 map to bars in pairs, for example
        /// 6 or 7 gives Level4 and 2 or 3 gives Level2. 0 and any unlisted value, such as 8 or -5,
        /// show Level0.
        /// </summary>
        private async void UpdateSignalLevel(int Level)
        {
            await Task.Run(() => this.Dispatcher.Invoke(new Action(() =>
            {
                switch (Level)
                {
                    case -1:
                        SignalLevel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"../Resources/Images/Levelw.png", UriKind.Relative));
                        break;
                    case 7:    // Signal Level 4
                    case 6:
                        SignalLevel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"../Resources/Images/Level4.png", UriKind.Relative));
                        break;
                    case 5:    // Signal Level 3
                    case 4:
                        SignalLevel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"../Resources/Images/Level3.png", UriKind.Relative));
                        break;
                    case 3:    // Signal Level 2
                    case 2:
                        SignalLevel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"../Resources/Images/Level2.png", UriKind.Relative));
                        break;
                    case 1:    // Signal Level 1
                        SignalLevel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"../Resources/Images/Level1.png", UriKind.Relative));
                        break;
                    case 99:    // No radio signal
                        SignalLevel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"../Resources/Images/Levelx.png", UriKind.Relative));
                        break;
                    case 0:     // Signal Level 0
                    default:
                        SignalLevel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"../Resources/Images/Level0.png", UriKind.Relative));
                        break;
                }
            })));
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the window be moved by dragging anywhere on it. WPF only allows it
            // while the left mouse button is down, which this handler guarantees.
            this.DragMove();
        }
    }
}
