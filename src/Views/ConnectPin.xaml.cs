/*
 * Dialog that unlocks the SIM by entering its PIN on the 4G module. It saves the PIN in shared
 * status and sends it off the UI thread. After a short wait it refreshes the shared SIM PIN state,
 * then closes.
 */
using _4gCellularControl.CellularCtrl;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace _4gCellularControl.Views
{
    /// <summary>
    /// ConnectPIN.xaml の相互作用ロジック
    /// </summary>
    public partial class ConnectPIN : Window
    {
        public ConnectPIN()
        {
            InitializeComponent();
        }

        private async void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            int pinRemainingTimes = 0;
            int pukRemainingTimes = 0;
            string pinCode = UnlockPinCode.Password;

            // The PIN is saved before the module is asked to unlock.
            Common.CommonStatus.PinCode = pinCode;
            // The value returned by EnterPIN is not used here.
            await Task.Run(() => NativeMethods.EnterPIN(Common.CommonStatus.H4gModuleHandle, pinCode));
            // A 500 ms pause before the state is read back, matching ChangePIN.
            await Task.Run(() => System.Threading.Thread.Sleep(500));
            await Task.Run(() => Common.CommonStatus.SimPinStatus = NativeMethods.GetSimPinState(Common.CommonStatus.H4gModuleHandle, ref pinRemainingTimes, ref pukRemainingTimes));
            Close();
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the window by dragging the grid.
            DragMove();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            PinRemain.Text=Common.CommonStatus.PinRemainingTimes.ToString();
        }
    }
}
