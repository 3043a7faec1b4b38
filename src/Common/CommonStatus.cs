using System.Runtime.InteropServices;
using System.Threading;
using _4gCellularControl.CellularCtrl;
using Microsoft.Win32.SafeHandles;

namespace _4gCellularControl.Common
{
    /// <summary>
    /// Encapsulates shared status information for the 4G-5G cellular module.
    /// </summary>
    public class CommonStatus
    {
        /// <summary>
        /// Default constructor intialising all status values.
        /// </summary>
        public CommonStatus()
        {
            // All of these properties are static, so this constructor resets the shared state for
            // the whole program rather than filling in a separate instance.
            Is4gModuleConnected = false;
            H4gModuleHandle = null;
            // Starting with no SIM inserted and deregistered means nothing counts as usable until
            // the module reports otherwise.
            SimPinStatus = Constants.SeriErrorSimNotInserted;
            // 99 is the not-connected signal value, distinct from the -1 wait value.
            SignalQuality = Constants.SignalNotConnected;
            OperatorName = string.Empty;
            ApnName = string.Empty;
            ConnectStatus = Constants.SeriErrorDeregistered;
            UserName = string.Empty;
            Password = string.Empty;
            PinCode = string.Empty;
            PinFlag = false;
            AuthType = Constants.AuthTypeChap;
            NetworkType = Constants.NetworkType4g;
            WindowChanged = true;
            ApnSettingChangeCount = 0;
            // Null means the switch state is not known yet, as opposed to a definite on or off.
            ConnectSwitchStatus = null;
            ConnectSwitchLastStatus = null;
            OperationTriggered = true;
            LockSwitchStatus = null;
            // Zero retries is only a starting value, not a reading from the SIM.
            PinRemainingTimes = 0;
            PukRemainingTimes = 0;
            // Count 1 with maximum 1 lets one caller at a time hold the serial link. Every
            // property here is static, so each new CommonStatus replaces this semaphore; a holder
            // that releases the old one never frees a waiter on the new one.
            SemaphoreSerial = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// Gets or sets the APN name.
        /// </summary>
        public static string ApnName { get; set; }

        /// <summary>
        /// Gets or sets the count of APN setting changes.
        /// </summary>
        public static int ApnSettingChangeCount { get; set; }

        /// <summary>
        /// Gets or sets the authentication type.
        /// </summary>
        public static int AuthType { get; set; }

        /// <summary>
        /// Gets or sets the connection status.
        /// </summary>
        public static int ConnectStatus { get; set; }

        /// <summary>
        /// Gets or sets the last status of the 4G connection switch.
        /// </summary>
        public static bool? ConnectSwitchLastStatus { get; set; }

        /// <summary>
        /// Gets or sets the status of the 4G connection switch.
        /// </summary>
        public static bool? ConnectSwitchStatus { get; set; }

        /// <summary>
        /// Gets or sets the handle to the 4G module.
        /// </summary>
        public static SafeHandle H4gModuleHandle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the 4G module is connected.
        /// </summary>
        public static bool Is4gModuleConnected { get; set; }

        /// <summary>
        /// Gets or sets the status of the SIM PIN lock switch.
        /// </summary>
        public static bool? LockSwitchStatus { get; set; }

        /// <summary>
        /// Gets or sets the network type.
        /// </summary>
        public static int NetworkType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an operation has been triggered.
        /// </summary>
        public static bool OperationTriggered { get; set; }

        /// <summary>
        /// Gets or sets the operator name.
        /// </summary>
        public static string OperatorName { get; set; }

        /// <summary>
        /// Gets or sets the password for APN setting.
        /// </summary>
        public static string Password { get; set; }

        /// <summary>
        /// Gets or sets the SIM PIN code.
        /// </summary>
        public static string PinCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the SIM PIN was accepted by the lock dialog.
        /// </summary>
        public static bool PinFlag { get; set; }

        /// <summary>
        /// Gets or sets the remaining times for the PIN.
        /// </summary>
        public static int PinRemainingTimes { get; set; }

        /// <summary>
        /// Gets or sets the remaining times for the PUK.
        /// </summary>
        public static int PukRemainingTimes { get; set; }

        /// <summary>
        /// Gets or sets a semaphore used to synchronize access to the serial connection.
        /// </summary>
        public static SemaphoreSlim SemaphoreSerial { get; set; }

        /// <summary>
        /// Gets or sets the signal quality.
        /// </summary>
        public static int SignalQuality { get; set; }

        /// <summary>
        /// Gets or sets the SIM PIN status.
        /// </summary>
        public static int SimPinStatus { get; set; }

        /// <summary>
        /// Gets or sets the username for APN setting.
        /// </summary>
        public static string UserName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the window has changed.
        /// </summary>
        public static bool WindowChanged { get; set; }
    }
}
