using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;

namespace _4gCellularControl.CellularCtrl
{
    /// <summary>
    /// Provides access to native exported functions implemented
    /// in self written CellularCtrl.dll.
    /// </summary>
    public class NativeMethods
    {
        /// <summary>
        /// Retrieves the name of the COM port, effectively checking if the module is connected.
        /// </summary>
        /// <param name="hardwareId">The hardware need to be checked.</param>
        /// <param name="portName">The string in which the port is retrieved.</param>
        /// <returns>true if the port is found.</returns>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool Find4gPort(string hardwareId, StringBuilder portName);

        /// <summary>
        /// Sets the name of the log file.
        /// </summary>
        /// <param name="baseName">The file path to use for logging. This must not be null.</param>
        /// <returns>true if the file name is set successfully. False if the log is set to none (empty string).</returns>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetLogFileName(string baseName);

        /// <summary>
        /// Closes the 4G serial communication.
        /// </summary>
        /// <param name="modemHandle">Handle to the modem.</param>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        [ResourceExposure(ResourceScope.Process)]
        internal static extern void Close4gSerial(SafeHandle modemHandle);

        /// <summary>
        /// Connects to the 4G module using the specified hardware ID.
        /// </summary>
        /// <param name="hardwareId">The hardware ID used to identify and connect to the module. This value cannot be null and must match the target
        /// module's identifier.</param>
        /// <returns>A safe handle to the connected 4G module. Returns an invalid handle if the connection fails.</returns>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        [ResourceExposure(ResourceScope.Process)]
        internal static extern SafeFileHandle ConnectTo4gModule(string hardwareId);

        /// <summary>
        /// Checks the signal quality, network name and APN settings.
        /// </summary>
        /// <param name="modemHandle">Handle to the modem.</param>
        /// <param name="quality">The signal quality.</param>
        /// <param name="oparatorName">The network name.</param>
        /// <param name="apnName">The client APN setting.</param>
        /// <returns>The system error code.</returns>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int CheckReady(SafeHandle modemHandle, ref int quality, StringBuilder oparatorName, StringBuilder apnName);

        /// <summary>
        /// Initializes the 4G module.
        /// </summary>
        /// <param name="modemHandle">Handle to the modem.</param>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern void Init4GModule(SafeHandle modemHandle);

        /// <summary>
        /// Sets the RAT type.
        /// </summary>
        /// <param name="modemHandle">Handle to the modem.</param>
        /// <param name="netType">Network type.</param>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern void SetRAT(SafeHandle modemHandle, int netType);

        /// <summary>
        /// Setting up 4G telegram operator.
        /// </summary>
        /// <param name="modemHandle">Handle to the modem.</param>
        /// <param name="apnName">APN setting.</param>
        /// <param name="userName">3G/4G username.</param>
        /// <param name="password">3G/4G password.</param>
        /// <param name="authType">Authentication type.</param>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern void Register4gAPN(SafeHandle modemHandle, string apnName, string userName, string password, int authType);

        /// <summary>
        /// Setting up 3G telegram operator.
        /// </summary>
        /// <param name="modemHandle">Handle to the modem.</param>
        /// <param name="apnName">APN setting.</param>
        /// <param name="userName">3G/4G username.</param>
        /// <param name="password">3G/4G password.</param>
        /// <param name="authType">Authentication type.</param>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern void Register3gAPN(SafeHandle modemHandle, string apnName, string userName, string password, int authType);

        /// <summary>
        /// Connect using 4G network.
        /// </summary>
        /// <param name="modemHandle">Handle to the modem.</param>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern void Connect4g(SafeHandle modemHandle);

        /// <summary>
        /// Connect using 3G network.
        /// </summary>
        /// <param name="modemHandle">Handle to the modem.</param>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern void Connect3g(SafeHandle modemHandle);

        /// <summary>
        /// Disconnect from the current network.
        /// </summary>
        /// <param name="modemHandle">Handle to the modem.</param>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern void Disconnect(SafeHandle modemHandle);

        /// <summary>
        /// Revert to the factory settings.
        /// </summary>
        /// <param name="modemHandle">Handle to the modem.</param>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern void FactoryReset(SafeHandle modemHandle);

        /// <summary>
        /// Save the config to the modem.
        /// </summary>
        /// <param name="modemHandle">Handle to the modem.</param>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern void SaveConfig(SafeHandle modemHandle);
        #region SimSecurity
        /// <summary>
        /// Set the enable or disable status of the PIN.
        /// </summary>
        /// <param name="modemHandle">The handle of the connected 4G/5G module.</param>
        /// <param name="enable">
        /// A boolean value indicating whether to enable or disable the PIN.
        /// true to enable, false to disable.
        /// </param>
        /// <param name="pin">A string containing the SIM card PIN.</param>
        /// <returns>The system error code.</returns>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int EnablePIN(SafeHandle modemHandle, bool enable, string pin);

        /// <summary>
        /// Input SIM PIN.
        /// </summary>
        /// <param name="modemHandle">The handle of the connected 4G/5G module.</param>
        /// <param name="pin">A string containing the SIM card PIN.</param>
        /// <returns>The system error code.</returns>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int EnterPIN(SafeHandle modemHandle, string pin);

        /// <summary>
        /// Change the SIM PIN.
        /// </summary>
        /// <param name="modemHandle">The handle of the connected 4G/5G module.</param>
        /// <param name="oldPin">A string containing the current SIM card PIN.</param>
        /// <param name="newPin">A string containing the new SIM card PIN.</param>
        /// <returns>The system error code.</returns>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int ChangePIN(SafeHandle modemHandle, string oldPin, string newPin);

        /// <summary>
        /// Enter PUK.
        /// </summary>
        /// <param name="modemHandle">The handle of the connected 4G/5G module.</param>
        /// <param name="puk">A string containing the SIM card PUK.</param>
        /// <param name="newPin">A string containing the new PIN.</param>
        /// <returns>The system error code.</returns>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int EnterPUK(SafeHandle modemHandle, string puk, string newPin);

        /// <summary>
        /// Gets the SIM PIN state.
        /// </summary>
        /// <param name="modemHandle">The handle of the connected 4G/5G module.</param>
        /// <param name="pinRemain">The remaining count of trying to enter PIN.</param>
        /// <param name="pukRemain">The remaining count of trying to enter PUK.</param>
        /// <returns>The SIM PIN state.</returns>
        [DllImport("CellularCtrl.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int GetSimPinState(SafeHandle modemHandle, ref int pinRemain, ref int pukRemain);
        #endregion //SimSecurity
    }
}
