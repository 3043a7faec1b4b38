namespace _4gCellularControl.Views
{
    using Common;
    using Microsoft.Win32.SafeHandles;
    using System;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using _4gCellularControl.CellularCtrl;

    public partial class MainView_reduce : Window
    {
        Window MainViewExpand;
        DispatcherTimer timerReduce;
        public MainView_reduce()
        {
            InitializeComponent();

            timerReduce = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher)
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            timerReduce.Tick += TimerReduce_Tick;

            MainViewExpand = new MainView_expand();
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }        
        /// <summary>
        /// Writes a line to the trace log.
        /// </summary>
        internal static void Log(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }
        /// <summary>
        /// On the first showing, or back from the expanded view, opens the module if it is not open
        /// yet and starts the poll.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (CommonStatus.WindowChanged)
            {
                CommonStatus.WindowChanged = false;
                if (CommonStatus.H4gModuleHandle == null)
                {
                    CommonStatus.H4gModuleHandle = NativeMethods.ConnectTo4gModule(Constants.HardwareId);
                }
                timerReduce.Start();
            }
        }
        private void Expand_Button_Click(object sender, RoutedEventArgs e)
        {
            timerReduce.Stop();
            CommonStatus.WindowChanged = true;
            Hide();
            MainViewExpand.Show();
        }
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Shuts the application down, so the hidden other view does not keep the process and its
        /// single-instance mutex alive.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            timerReduce.Stop();
            Application.Current.Shutdown();
        }
        private async void Window_ContentRendered(object sender, EventArgs e)
        {
            // CommonStatus initialization
            CommonStatus.OperationTriggered = false;
            CommonStatus.SignalQuality = Constants.SignalNotConnected;
            UpdateSignalLevel(CommonStatus.SignalQuality);
            SetConnectSwitch(false);
            ConnectCheckBox.IsEnabled = true;
            CommonStatus.OperationTriggered = true;
            
            // Start update connection status timer
            timerReduce.Start();
        }
        private async void ConnectCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // OperationTriggered is the re-entrancy guard: it is false while code sets IsChecked
            // itself, so programmatic changes to the box do not start a connect or disconnect.
            if (CommonStatus.OperationTriggered == true)
            {
                CommonStatus.ConnectSwitchStatus = true;
                // Cleared before the background work and set again only after it finishes, so
                // further clicks during the reconnect are ignored.
                CommonStatus.OperationTriggered = false;

                UnlockSim(this);

                await System.Threading.Tasks.Task.Run(ConnectModule);

                CommonStatus.OperationTriggered = true;
            }
        }
        /// <summary>
        /// Asks for the PIN, or for the PUK, when the SIM is locked, so that the connect can go on.
        /// </summary>
        internal static void UnlockSim(Window owner)
        {
            if (CommonStatus.SimPinStatus == Constants.SeriErrorSimPinLocked)
            {
                new ConnectPIN { Owner = owner }.ShowDialog();
            }
            else if (CommonStatus.SimPinStatus == Constants.SeriErrorSimPukLocked)
            {
                new UnlockPUK { Owner = owner }.ShowDialog();
            }
        }
        /// <summary>
        /// The connect sequence that both views run on a worker thread.
        /// </summary>
        internal static void ConnectModule()
        {
            // Read before the port closes: the poll overwrites SimPinStatus while the module is
            // reopened.
            bool pinAccepted = CommonStatus.SimPinStatus == Constants.SeriErrorSimUnlocked;
            if (CommonStatus.NetworkType != Constants.NetworkType3g)
            {
                // The serial port is closed and reopened after a 4G connect, and the PIN
                // is entered again on the new handle when it was accepted before.
                NativeMethods.Connect4g(CommonStatus.H4gModuleHandle);
                ReopenModule();
                if (pinAccepted)
                {
                    NativeMethods.EnterPIN(CommonStatus.H4gModuleHandle, CommonStatus.PinCode);
                }
            }
            // A network type other than 3G-only or 4G-only runs both branches: the 4G
            // connect first, then the 3G connect on the reopened handle.
            if (CommonStatus.NetworkType != Constants.NetworkType4g)
            {
                NativeMethods.Connect3g(CommonStatus.H4gModuleHandle);
            }
        }
        private async void ConnectCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CommonStatus.OperationTriggered == true)
            {
                CommonStatus.ConnectSwitchStatus = false;
                CommonStatus.OperationTriggered = false;

                await System.Threading.Tasks.Task.Run(DisconnectModule);

                CommonStatus.OperationTriggered = true;
            }
        }
        /// <summary>
        /// Disconnect reopens the module the same way as connect, but it does not enter the PIN
        /// again. Both views run it on a worker thread.
        /// </summary>
        internal static void DisconnectModule()
        {
            NativeMethods.Disconnect(CommonStatus.H4gModuleHandle);
            ReopenModule();
        }
        /// <summary>
        /// Saves the settings, closes the serial port and opens the module again, after connect
        /// and after disconnect.
        /// </summary>
        private static void ReopenModule()
        {
            NativeMethods.SaveConfig(CommonStatus.H4gModuleHandle);
            NativeMethods.Close4gSerial(CommonStatus.H4gModuleHandle);

            // An invalid handle takes the old one's place before it is closed, so the timer
            // tick sees IsInvalid and shows the waiting state instead of querying a dead port.
            // SetHandleAsInvalid keeps Close from freeing the port that Close4gSerial closed.
            System.Runtime.InteropServices.SafeHandle closedHandle = CommonStatus.H4gModuleHandle;
            CommonStatus.H4gModuleHandle = new SafeFileHandle(new IntPtr(-1), false);
            closedHandle.SetHandleAsInvalid();
            closedHandle.Close();

            // The 5 second wait gives the module time to enumerate again on USB before
            // it is reopened by device ID.
            Thread.Sleep(5000);
            CommonStatus.H4gModuleHandle = NativeMethods.ConnectTo4gModule(Constants.HardwareId);
        }

        // Manage Unexpected USB Disconnection
        private async void DispDisconnect()
        {
            // Guard is lowered before reinitialising, so the status reset below cannot trigger a
            // connect.
            CommonStatus.OperationTriggered = false;

            await System.Threading.Tasks.Task.Run(() =>
            {
                // SemaphoreSerial serialises all serial traffic with the module. Every Wait here
                // has a matching Release.
                CommonStatus.SemaphoreSerial.Wait();
                NativeMethods.Init4GModule(CommonStatus.H4gModuleHandle);
                CommonStatus.SemaphoreSerial.Release();
            });


            // CommonStatus reset
            await System.Threading.Tasks.Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    CommonStatus.OperationTriggered = false;
                    CommonStatus.SignalQuality = Constants.SignalNotConnected;
                    UpdateSignalLevel(CommonStatus.SignalQuality);
                    SetConnectSwitch(false);
                    ConnectCheckBox.IsEnabled = true;
                    CommonStatus.OperationTriggered = true;
                });
            });
        }

        // Manage waiting for Moduel UP
        private async void DispWaiting()
        {
            // Update UI
            await System.Threading.Tasks.Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    ConnectCheckBox.IsEnabled = false;
                    SetConnectSwitch(null);
                    UpdateSignalLevel(Constants.SignalWait);
                }
                );
            });

            await System.Threading.Tasks.Task.Run(() =>
            {
                CommonStatus.SemaphoreSerial.Wait();

                CommonStatus.H4gModuleHandle = NativeMethods.ConnectTo4gModule(Constants.HardwareId);
                CommonStatus.SemaphoreSerial.Release();
            });

            /* When the setting changes from 3G only module to 4G only module,
               when it is opened with WiatOpen(), the module enumerate does not complete.
               Add time to cope with it. The wait runs off the UI thread, so the window stays
               responsive.
            */
            await System.Threading.Tasks.Task.Run(() => Thread.Sleep(3000));
        }

        // Manage Connection switch status
        private async void SetConnectSwitch(bool? status)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    // Nothing is written when the box already shows the requested state, so the
                    // guard is not toggled and Checked/Unchecked do not fire for no reason.
                    if (ConnectCheckBox.IsChecked != status)
                    {
                        CommonStatus.ConnectSwitchStatus = status;
                        // Setting IsChecked raises Checked/Unchecked synchronously. With the guard
                        // false, those handlers return at once. The guard is then put back as it
                        // was, so a connect or disconnect still running keeps it lowered.
                        bool operationTriggered = CommonStatus.OperationTriggered;
                        CommonStatus.OperationTriggered = false;

                        if (status == true)
                        {
                            ConnectCheckBox.IsChecked = true;
                            ConnectStatus.Text = "On";
                            ConnectCheckBox.IsEnabled = true;
                        }
                        else if (status == false)
                        {
                            ConnectStatus.Text = "Off";
                            ConnectCheckBox.IsChecked = false;
                            ConnectCheckBox.IsEnabled = true;
                        }
                        else
                        {
                            ConnectCheckBox.IsChecked = null;
                            ConnectStatus.Text = "";
                            ConnectCheckBox.IsEnabled = false;
                        }

                        CommonStatus.OperationTriggered = operationTriggered;
                    }
                });
            });
        }

        /// <summary>
        /// Runs once a second on the UI thread. An invalid handle means the module is dropped or
        /// still starting, so the waiting state is shown instead of the switch.
        /// </summary>
        private async void TimerReduce_Tick(object sender, EventArgs e)
        {
            if (CommonStatus.H4gModuleHandle.IsInvalid)
            {
                DispWaiting();
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    ConnectCheckBox.IsEnabled = true;
                });

                this.UpdateConnectionSwitchStatus();
            }

            // The no-signal value stands if CheckReady leaves Quality unchanged.
            int Quality = Constants.SignalNotConnected;
            StringBuilder operatorName = new StringBuilder(64);
            StringBuilder apnName = new StringBuilder(64);
            await System.Threading.Tasks.Task.Run(() =>
            {
                CommonStatus.SemaphoreSerial.Wait();
                CommonStatus.ConnectStatus = NativeMethods.CheckReady(CommonStatus.H4gModuleHandle, ref Quality, operatorName, apnName);
                CommonStatus.SemaphoreSerial.Release();
            });
            CommonStatus.SignalQuality = Quality;

            // Update UI
            this.UpdateConnectStatus(false);
            this.UpdateSignalLevel(CommonStatus.SignalQuality);

            return;
        }
        private async void UpdateConnectionSwitchStatus()
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    // The connect switch only reflects the link when the SIM is ready or the PIN
                    // was accepted. A PIN/PUK request forces Off, and any other SIM state gives
                    // the indeterminate state.
                    if (CommonStatus.SimPinStatus == Constants.SeriErrorOk || CommonStatus.SimPinStatus == Constants.SeriErrorSimUnlocked)
                    {
                        // SeriErrorConnected from CheckReady maps to connected. SeriErrorNotConnected
                        // is handled as an unexpected USB disconnection, and any other value clears
                        // the signal and the switch.
                        if (CommonStatus.ConnectStatus == Constants.SeriErrorConnected)
                        {
                            SetConnectSwitch(true);
                        }
                        else if (CommonStatus.ConnectStatus == Constants.SeriErrorNotConnected)
                        {
                            DispDisconnect();
                        }
                        else
                        {
                            CommonStatus.SignalQuality = Constants.SignalNotConnected;
                            UpdateSignalLevel(CommonStatus.SignalQuality);
                            SetConnectSwitch(null);
                        }
                    }
                    else if (CommonStatus.SimPinStatus == Constants.SeriErrorSimPinLocked || CommonStatus.SimPinStatus == Constants.SeriErrorSimPukLocked)
                    {
                        SetConnectSwitch(false);
                    }
                    else
                    {
                        SetConnectSwitch(null);
                    }
                });
            });

            return;
        }
        /// <summary>
        /// Rescan is not read here.
        /// </summary>
        private async void UpdateConnectStatus(bool Rescan)
        {
            await ReadModuleStatus(new StringBuilder(64), new StringBuilder(64));

            // Update UI
            this.UpdateConnectionSwitchStatus();
        }
        /// <summary>
        /// Reads the link and SIM state into CommonStatus, and the operator and APN into the two
        /// builders. Both views poll with it.
        /// </summary>
        internal static async System.Threading.Tasks.Task ReadModuleStatus(StringBuilder operatorName, StringBuilder apnName)
        {
            int Quality = Constants.SignalNotConnected;
            int pinRemainingTimes = 0, pukRemainingTimes = 0;
            // The two queries take the semaphore separately, so other serial users can run between
            // the link check and the SIM check.
            await System.Threading.Tasks.Task.Run(() =>
            {
                CommonStatus.SemaphoreSerial.Wait();
                CommonStatus.ConnectStatus = NativeMethods.CheckReady(CommonStatus.H4gModuleHandle, ref Quality, operatorName, apnName);
                CommonStatus.SignalQuality = Quality;
                CommonStatus.SemaphoreSerial.Release();
            });

            await System.Threading.Tasks.Task.Run(() =>
            {
                CommonStatus.SemaphoreSerial.Wait();
                CommonStatus.SimPinStatus = NativeMethods.GetSimPinState(CommonStatus.H4gModuleHandle, ref pinRemainingTimes, ref pukRemainingTimes);
                CommonStatus.PinRemainingTimes = pinRemainingTimes;
                CommonStatus.PukRemainingTimes = pukRemainingTimes;
                CommonStatus.SemaphoreSerial.Release();
            });
        }

        /// <summary>
        /// Levels 0 to 7 map to bars two per step, and 1 is the only single-bar value. For example
        /// 5 shows Level3 and 7 shows Level4. 99 means no signal, -1 means waiting for the module,
        /// and anything else out of range shows zero bars.
        /// </summary>
        private async void UpdateSignalLevel(int Level)
        {
            // Update UI
            await System.Threading.Tasks.Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    switch (Level)
                    {
                        case Constants.SignalNotConnected:
                            // The relative URIs are resolved against the application base, one
                            // folder above Views.
                            SignalLevel.Source = new BitmapImage(new Uri(Constants.SignalLevel_NotConnect, UriKind.Relative));
                            break;
                        case Constants.SignalWait:
                            SignalLevel.Source = new BitmapImage(new Uri(Constants.SignalLevel_Wait, UriKind.Relative));
                            break;

                        case 6:
                        case 7:
                            SignalLevel.Source = new BitmapImage(new Uri(Constants.SignalLevel_4, UriKind.Relative));
                            break;

                        case 4:
                        case 5:
                            SignalLevel.Source = new BitmapImage(new Uri(Constants.SignalLevel_3, UriKind.Relative));
                            break;

                        case 2:
                        case 3:
                            SignalLevel.Source = new BitmapImage(new Uri(Constants.SignalLevel_2, UriKind.Relative));
                            break;

                        case 1:
                            SignalLevel.Source = new BitmapImage(new Uri(Constants.SignalLevel_1, UriKind.Relative));
                            break;


                        case 0:
                        default:
                            SignalLevel.Source = new BitmapImage(new Uri(Constants.SignalLevel_0, UriKind.Relative));
                            break;
                    }
                });
            });
        }
    }
}
