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
            // Read on the UI thread, because the PasswordBox cannot be touched from the pool
            // threads below.
            string pukCode = PUKCode.Password;
            string newPinCode = NewPIN.Password;

            int iRet = 0;
            int pinRemainingTimes = 0;
            int pukRemainingTimes = 0;

            await System.Threading.Tasks.Task.Run(() =>
            {
                iRet = _4gCellularControl.CellularCtrl.NativeMethods.EnterPUK(_4gCellularControl.Common.CommonStatus.H4gModuleHandle, pukCode, newPinCode);
            });

            if (iRet == _4gCellularControl.CellularCtrl.Constants.SeriErrorOk)
            {
                _4gCellularControl.Common.CommonStatus.PinCode = newPinCode;
            }

            await System.Threading.Tasks.Task.Run(() =>
            {
                _4gCellularControl.Common.CommonStatus.SimPinStatus = _4gCellularControl.CellularCtrl.NativeMethods.GetSimPinState(_4gCellularControl.Common.CommonStatus.H4gModuleHandle, ref pinRemainingTimes, ref pukRemainingTimes);
            });

            await System.Threading.Tasks.Task.Run(() => System.Threading.Thread.Sleep(500));

            Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The window has no title bar, so dragging moves it from anywhere. DragMove needs the
            // left button down, which this event ensures.
            DragMove();
        }

        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            // Shows the cached count as of when the window rendered.
            PukRemain.Text = _4gCellularControl.Common.CommonStatus.PukRemainingTimes.ToString();
        }
    }
}
