/*
 * Runs the application as a single instance and handles its command line before the main window
 * appears. A named mutex that is not already held lets the first instance run; any later instance
 * shuts down at once. Startup_Event looks for the 4G module's port, then reads at most two
 * arguments: /LOG with an optional log file name, or /FACTORYRESET. Any result other than
 * ExitNormal ends the process with that code. Application_Exit releases the mutex, and Dispose
 * frees it.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows;

namespace _4gCellularControl
{
    public partial class App : IDisposable
    {
        /// <summary>
        /// Exit codes passed to Environment.Exit; ExitNormal means start the UI.
        /// </summary>
        private const int ExitNormal=0;
        private const int ExitFactoryResetDone=1;
        private const int ExitModuleNotFound=-1;
        private const int ExitInvalidParam=-2;
        private const string DefaultLogName="4gCellularControl_";
        private const string FactoryResetLogName="4gCellularFactoryReset_";
        private const string DebugLogName="DBG";
        private const string EnableLogParam="/LOG";
        private const string FactoryResetParam="/FACTORYRESET";
        bool disposedValue;
        /// <summary>
        /// Created but not yet owned. Startup_Event tries to take ownership, and holding it marks
        /// this process as the running instance.
        /// </summary>
        Mutex mutex= new Mutex(false, "4gCellularControlMutex");
        public App() {
            // The instance is not stored, so only what the constructor does takes effect.
            new Common.CommonStatus();
        }
        private void Startup_Event(object sender, StartupEventArgs e){
            int argumentCount = e.Args.Length;
            int parseResult = ExitNormal;
            // A zero timeout makes this test return at once. If another process holds the mutex,
            // this instance clears its reference so that Application_Exit will not release a mutex
            // it never owned.
            if(!mutex.WaitOne(0,false))
            {
                mutex.Close();
                mutex=null;
                Shutdown();
                return; 
            }
            // Arguments are checked only after the module port is found, so a missing module takes
            // precedence over a bad flag.
            if(argumentCount>2)
            {
                System.Windows.MessageBox.Show(_4gCellularControl.Properties.Resources.ErrorCommandLine,_4gCellularControl.Properties.Resources.Title,System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Error);
                parseResult=ExitInvalidParam;
            }else{
                StringBuilder sb=new StringBuilder(CellularCtrl.Constants.Max_Path);
                if(!CellularCtrl.NativeMethods.Find4gPort(CellularCtrl.Constants.HardwareId,sb)){
                    MessageBox.Show(_4gCellularControl.Properties.Resources.ModuleNotFound,_4gCellularControl.Properties.Resources.Title,System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Error);
                    parseResult=ExitModuleNotFound;
                }else {
                    if(argumentCount==1){
                        // Flags are compared after upper-casing, so "/log" and "/Log" both match.
                        if(e.Args[0].ToUpper().Equals(EnableLogParam))
                        {
                            CellularCtrl.NativeMethods.SetLogFileName(DefaultLogName);
                        }else if(e.Args[0].ToUpper().Equals(FactoryResetParam))
                        {
                            // ExitFactoryResetDone is set even if the user cancels or the
                            // connection fails, so this flag never starts the UI.
                            if(System.Windows.MessageBoxResult.OK==System.Windows.MessageBox.Show(_4gCellularControl.Properties.Resources.FactoryResetExecute,_4gCellularControl.Properties.Resources.Title,System.Windows.MessageBoxButton.OKCancel,System.Windows.MessageBoxImage.Exclamation)){
                                CellularCtrl.NativeMethods.SetLogFileName(FactoryResetLogName);
                                // The handle is kept in shared status for other code to use.
                                Common.CommonStatus.H4gModuleHandle=CellularCtrl.NativeMethods.ConnectTo4gModule(CellularCtrl.Constants.HardwareId);
                                if(Common.CommonStatus.H4gModuleHandle.IsInvalid){
                                    MessageBox.Show(_4gCellularControl.Properties.Resources.ModuleInitFailed,_4gCellularControl.Properties.Resources.Title,System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Error);
                                }else{
                                    CellularCtrl.NativeMethods.FactoryReset(Common.CommonStatus.H4gModuleHandle);
                                    System.Windows.MessageBox.Show(_4gCellularControl.Properties.Resources.FactoryResetDone,_4gCellularControl.Properties.Resources.Title,System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Information);
                                }
                            }
                            parseResult=ExitFactoryResetDone;
                        }else{
                            MessageBox.Show(_4gCellularControl.Properties.Resources.ErrorCommandLine,_4gCellularControl.Properties.Resources.Title,System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Error);
                            parseResult=ExitInvalidParam;
                        }
                    }else if(argumentCount==2){
                        if(e.Args[0].ToUpper().Equals(EnableLogParam))
                        {
                            // For example, "/LOG mylog" sets the log name to "mylog" and leaves
                            // parseResult at 0, so the UI starts.
                            CellularCtrl.NativeMethods.SetLogFileName(e.Args[1]);
                        }else{
                            MessageBox.Show(_4gCellularControl.Properties.Resources.ErrorCommandLine,_4gCellularControl.Properties.Resources.Title,System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Error);
                            parseResult=ExitInvalidParam;
                        }
                    }
                }
            }
            // Ends the process right away with the chosen code instead of going through a normal
            // Shutdown.
            if(parseResult != ExitNormal)
            {
                System.Environment.Exit(parseResult);
            }
        }
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // The reference is null in an instance that failed to take the mutex, and only the
            // owner may release it.
            if(mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }
        protected virtual void Dispose(bool disposing)
        {
            // The disposedValue guard makes repeated calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    mutex.Dispose();
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
