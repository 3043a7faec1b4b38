/*
 * Dialog that changes the SIM PIN on the 4G module. It reads the current and new PIN, runs the
 * change off the UI thread, and saves the new PIN in shared status on success. It then waits and
 * refreshes the shared SIM PIN state before closing.
 */
using _4gCellularControl.CellularCtrl;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace _4gCellularControl.Views
{
    /// <summary>
    /// ChangePIN.xaml の相互作用ロジック
    /// </summary>
    public partial class ChangePIN : Window
    {
        public ChangePIN()
        {
            InitializeComponent();
        }

        private async void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            int iRet = 0;
            int pinRemainingTimes = 0;
            int pukRemainingTimes = 0;
            // The passwords are read here on the UI thread, because the background task cannot
            // touch these controls.
            string oldPinCode = CurrentPIN.Password;
            string newPinCode = NewPIN.Password;
            await Task.Run(() => iRet = NativeMethods.ChangePIN(Common.CommonStatus.H4gModuleHandle, oldPinCode, newPinCode));
            if (iRet == Constants.SeriErrorOk)
            {
                Common.CommonStatus.PinCode = newPinCode;
            }
            else
            {
                // Shown modally, so the refresh below waits until the message is dismissed.
                new TipPage("PINの変更に失敗しました。") { Owner = this }.ShowDialog();
            }
            await Task.Run(() => Thread.Sleep(500));
            // The remaining PIN and PUK counts are written to locals that are then discarded; only
            // SimPinStatus is kept.
            await Task.Run(() => Common.CommonStatus.SimPinStatus = NativeMethods.GetSimPinState(Common.CommonStatus.H4gModuleHandle, ref pinRemainingTimes, ref pukRemainingTimes));
            Close();
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Shows the remaining-tries count held in shared status when the dialog opens; it is
            // not refreshed afterwards.
            PinRemain.Text=Common.CommonStatus.PinRemainingTimes.ToString();
        }
    }
}
