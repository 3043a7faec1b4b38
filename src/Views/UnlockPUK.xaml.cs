/*
 * Takes a PUK and a new PIN from the window's password boxes and sends them to the 4G module
 * through native calls run off the UI thread. It then re-reads the SIM PIN state and closes.
 * CommonStatus supplies the module handle and receives the new PIN and state.
 */
using _4gCellularControl.CellularCtrl;
using _4gCellularControl.Common;

namespace _4gCellularControl.Views
{
    public partial class UnlockPUK : System.Windows.Window
    {
        public UnlockPUK()
        {
            InitializeComponent();
        }

        private async void Close_Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string pukCode = PUKCode.Password;
            string newPinCode = NewPIN.Password;

            int iRet = 0;
            int pinRemainingTimes = 0;
            int pukRemainingTimes = 0;

            await System.Threading.Tasks.Task.Run(() =>
            {
                iRet = NativeMethods.EnterPUK(CommonStatus.H4gModuleHandle, pukCode, newPinCode);
            });

            // The new PIN is stored only when the module reports success.
            if (iRet == Constants.SeriErrorOk)
            {
                CommonStatus.PinCode = newPinCode;
            }

            // The state is re-read even after a failed unlock, and the returned remaining counts
            // stay in these locals.
            await System.Threading.Tasks.Task.Run(() =>
            {
                CommonStatus.SimPinStatus = NativeMethods.GetSimPinState(CommonStatus.H4gModuleHandle, ref pinRemainingTimes, ref pukRemainingTimes);
            });

            await System.Threading.Tasks.Task.Run(() => System.Threading.Thread.Sleep(500));

            Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            // Shows the cached PUK count from CommonStatus without querying the module.
            PukRemain.Text = CommonStatus.PukRemainingTimes.ToString();
        }
    }
}
