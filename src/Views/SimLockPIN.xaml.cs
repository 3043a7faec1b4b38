/*
 * Takes a SIM PIN, sends it to the cellular module on a background thread, then reads back the
 * lock state and branches. On unlock it can switch the PIN lock off again, stores the PIN in
 * shared status and closes. On PUK lock it opens the PUK window; otherwise it reopens itself for
 * another try.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using _4gCellularControl.CellularCtrl;
using _4gCellularControl.Common;

namespace _4gCellularControl.Views
{
    /// <summary>
    /// SimLockPIN.xaml 的交互逻辑
    /// </summary>
    public partial class SimLockPIN : Window
    {
        public SimLockPIN()
        {
            InitializeComponent();
        }
        private async void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            // Surrounding spaces are trimmed, and this same string is used to disable the lock and
            // is stored on success.
            string pinCode = UnlockPinCode.Password.Trim();
            int pinRemainingTimes = 0, pukRemainingTimes = 0;
            await Task.Run(() =>
            {
                NativeMethods.EnablePIN(CommonStatus.H4gModuleHandle, true, pinCode);
                CommonStatus.SimPinStatus = NativeMethods.GetSimPinState(CommonStatus.H4gModuleHandle, ref pinRemainingTimes, ref pukRemainingTimes);
            });
            // The half-second wait runs on a pool thread, so the window stays responsive before
            // the state is checked.
            await Task.Run(() => System.Threading.Thread.Sleep(500));
            if (CommonStatus.SimPinStatus == Constants.SeriErrorSimUnlocked)
            {
                if (CommonStatus.LockSwitchStatus == false)
                {
                    await Task.Run(() =>
                    {
                        // When the lock is wanted off, the same PIN turns it off so later starts
                        // need no PIN.
                        NativeMethods.EnablePIN(CommonStatus.H4gModuleHandle, false, pinCode);
                        CommonStatus.SimPinStatus = NativeMethods.GetSimPinState(CommonStatus.H4gModuleHandle, ref pinRemainingTimes, ref pukRemainingTimes);
                    });
                }
                // PinFlag and PinCode are set only on this unlocked path.
                CommonStatus.PinFlag = true;
                CommonStatus.PinCode = pinCode;
                new TipPage("解锁成功 !") { Owner = this }.ShowDialog();
                this.Close();
            }
            else if (CommonStatus.SimPinStatus == Constants.SeriErrorSimPukLocked)
            {
                // The last try is used up, so the PUK is asked for instead of the PIN.
                MainView_reduce.Log("Simlock解锁失败");
                UnlockPUK unlockPukPage = new UnlockPUK
                {
                    Owner = this.Owner
                };
                this.Close();
                unlockPukPage.Show();
            }
            else
            {
                MainView_reduce.Log("Simlock解锁失败");
                // The new window takes this window's owner before this one closes, so it keeps the
                // same parent.
                SimLockPIN lockPinPage = new SimLockPIN
                {
                    Owner = this.Owner
                };
                this.Close();
                lockPinPage.Show();
            }
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // This shows the count held in CommonStatus; the counts read in the click handler stay
            // in locals and are not written there.
            PinRemain.Text = CommonStatus.PinRemainingTimes.ToString();
        }
    }
}
