namespace _4gCellularControl.CellularCtrl
{
    /// <summary>
    /// Provides a set of constant values used to identify and interact with the 4G/5G cellular module.
    /// </summary>
    /// <remarks>This class defines hardware identifiers, network type codes, resource paths, error codes, and
    /// other configuration values specific to the target 4G/5G module. All members are constant and intended for use
    /// in module detection, configuration, and resource retrieval scenarios.</remarks>
    public class Constants
    {
        /// <summary>
        /// Defines a constant representing the CHAP (Challenge Handshake Authentication Protocol) authentication type.
        /// </summary>
        public const int AuthTypeChap = 0x02;

        /// <summary>
        /// Defines a constant representing no authentication type. Used to indicate that no authentication is required or applied.
        /// </summary>
        public const int AuthTypeNone = 0x00;

        /// <summary>
        /// Defines a constant representing the PAP authentication type. Used to specify Password Authentication Protocol in authentication operations.
        /// </summary>
        public const int AuthTypePap = 0x01;

        /// <summary>
        /// Specifies the hardware identifier for the cellular module:
        /// VID and PID of the USB device (4G/5G cellular module).
        /// </summary>
        public const string HardwareId = "USB\\VID_1546&PID_1146";

        /// <summary>
        /// Defines the maximum length, in characters, for a Windows file system path. The value is defined as 260, matching Windows API maximum path lengths.
        /// </summary>
        public const int Max_Path = 260;

        /// <summary>
        /// Defines the 3G network type identifier. This constant is used to specify the 3G network type when configuring cellular network settings.
        /// </summary>
        public const int NetworkType3g = 0x01;

        /// <summary>
        /// Defines the constant value representing the combined 3G/4G network type.
        /// </summary>
        public const int NetworkType3g4g = 0x02;

        /// <summary>
        /// Defines a constant value representing the 4G network type. Used to specify 4G connectivity in cellular network configurations.
        /// </summary>
        public const int NetworkType4g = 0x00;

        /// <summary>
        /// Defines the SeriErrorApnNotreg constant.
        /// Represents an error code indicating that the specified APN is not registered.
        /// </summary>
        public const int SeriErrorApnNotreg = 0x1000;

        /// <summary>
        /// Represents the serial error code indicating a communication handle error.
        /// </summary>
        public const int SeriErrorCommHandle = 0x10;

        /// <summary>
        /// Represents the error code indicating a mask operation on a communication port.
        /// </summary>
        public const int SeriErrorCommMask = 0x02;

        /// <summary>
        /// Defines the error code indicating that the communication interface is not ready. Used for handling serial communication errors in related operations.
        /// </summary>
        public const int SeriErrorCommNotReady = 0x40;

        /// <summary>
        /// Defines the error code used when a communication parameter is invalid or missing.
        /// </summary>
        public const int SeriErrorCommParam = 0x20;

        /// <summary>
        /// Defines a constant value representing a serial communication state error.
        /// </summary>
        public const int SeriErrorCommState = 0x08;

        /// <summary>
        /// Represents the error code indicating a communication timeout in a serial communication context.
        /// </summary>
        public const int SeriErrorCommTimeout = 0x04;

        /// <summary>
        /// Defines the error code indicating that the device is already connected. Used for serial communication error handling.
        /// </summary>
        public const int SeriErrorConnected = 0x4000;

        /// <summary>
        /// Defines the error code representing a SERI_ERROR_DEREGISTERED scenario in serial communication operations.
        /// </summary>
        public const int SeriErrorDeregistered = 0x8000;

        /// <summary>
        /// Defines the error code indicating that the device is not connected in a serial communication context.
        /// Used for error handling in related serial operations.
        /// </summary>
        public const int SeriErrorNotConnected = 0x2000;

        /// <summary>
        /// Defines the constant value representing a successful operation status (SERI_OK).
        /// </summary>
        public const int SeriErrorOk = 0x0000;

        /// <summary>
        /// Represents the error code indicating a serial communication response error.
        /// </summary>
        public const int SeriErrorResponse = 0x01;

        /// <summary>
        /// Defines the error code that indicates the SIM card cannot be used.
        /// </summary>
        public const int SeriErrorSimCanNotUse = 0x0800;

        /// <summary>
        /// Represents the error code returned when no SIM card is inserted in the serial interface.
        /// Used internally to indicate the absence of a valid SIM card during serial operations.
        /// </summary>
        public const int SeriErrorSimNotInserted = 0x0400;

        /// <summary>
        /// Defines the SIM PIN locked error code for serial error responses.
        /// Used to indicate that the SIM card is locked by PIN.
        /// </summary>
        public const int SeriErrorSimPinLocked = 0x0100;

        /// <summary>
        /// Defines the error code indicating that the SIM card is locked by PUK. Used for error handling when the SIM is locked and a PUK is required to unlock it.
        /// </summary>
        public const int SeriErrorSimPukLocked = 0x0200;

        /// <summary>
        /// Defines the SIM error code for an unlocked SIM card (0x0080).
        /// </summary>
        public const int SeriErrorSimUnlocked = 0x0080;

        /// <summary>
        /// Specifies the relative path to the signal level image representing level 0 in the application resources.
        /// </summary>
        public const string SignalLevel_0 = "../Resources/Images/Level0.png";

        /// <summary>
        /// Specifies the relative path to the signal level image indicating level 1 in the application resources.
        /// </summary>
        public const string SignalLevel_1 = "../Resources/Images/Level1.png";

        /// <summary>
        /// Represents the relative file path to the signal level 2 image asset.
        /// </summary>
        public const string SignalLevel_2 = "../Resources/Images/Level2.png";

        /// <summary>
        /// Specifies the relative path to the signal level 3 image resource used in the user interface.
        /// </summary>
        public const string SignalLevel_3 = "../Resources/Images/Level3.png";

        /// <summary>
        /// Specifies the relative path to the image resource representing signal strength level 4.
        /// </summary>
        public const string SignalLevel_4 = "../Resources/Images/Level4.png";

        /// <summary>
        /// Specifies the relative file path to the image resource that represents a 4G signal level indicating "No Connect".
        /// </summary>
        public const string SignalLevel_NotConnect = "../Resources/Images/Levelx.png";

        /// <summary>
        /// Specifies the relative path to the image resource representing a waiting signal level in the user interface.
        /// </summary>
        public const string SignalLevel_Wait = "../Resources/Images/Levelw.png";

        /// <summary>
        /// Represents the signal level value indicating that no cellular connection is available.
        /// </summary>
        /// <remarks>This constant is typically used to denote the absence of a cellular network signal, such as when the device is not connected or out of range.</remarks>
        public const int SignalNotConnected = 99;

        /// <summary>
        /// Defines a constant representing the wait signal value. Used to indicate a waiting state in signal-processing or communication logic where a signal should be considered as "wait".
        /// </summary>
        public const int SignalWait = -1;
    }
}
