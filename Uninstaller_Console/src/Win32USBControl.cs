using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Uninstaller_Console
{
    /// <summary>
    /// P/Invoke declarations and constants for the SetupAPI device enable/disable sequence.
    /// </summary>
    class Win32USBControl
    {
        #region Windows device management function constants
        // constants
        public const int INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// Install function used both in SP_CLASSINSTALL_HEADER and in SetupDiCallClassInstaller
        /// when a device's state is changed.
        /// </summary>
        public const int DIF_PROPERTYCHANGE = 18;
        /// <summary>
        /// Scope value for SP_PROPCHANGE_PARAMS. With global scope the change applies to all
        /// hardware profiles, and HwProfile is not used.
        /// </summary>
        public const int DICS_FLAG_GLOBAL = 1;
        /// <summary>
        /// StateChange values for SP_PROPCHANGE_PARAMS.
        /// </summary>
        public const int DICS_ENABLE = 1;
        public const int DICS_DISABLE = 2;
        public const int DICS_PROPCHANGE = 3;
        public const int DICS_START = 4;
        public const int DICS_STOP = 5;
        #endregion
        #region Windows device management function
        // DiGetClassDevs Flags
        [Flags]
        public enum DiGetClassFlags : uint
        {
            DIGCF_DEFAULT = 0x00000001,
            DIGCF_PRESENT = 0x00000002,
            /// <summary>
            /// With this flag set, the class GUID argument of SetupDiGetClassDevs may be
            /// IntPtr.Zero.
            /// </summary>
            DIGCF_ALLCLASSES = 0x00000004,
            DIGCF_PROFILE = 0x00000008,
            DIGCF_DEVICEINTERFACE = 0x00000010,
        }
        // Device information structure (references SP_DEVINFO_DATA)
        public struct SP_DEVINFO_DATA
        {
            /// <summary>
            /// Set this to Marshal.SizeOf(SP_DEVINFO_DATA) before enumerating. That is 28 bytes in
            /// a 32-bit process and 32 in a 64-bit one, because Reserved is pointer-sized.
            /// </summary>
            public int cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        };
        // Device installation parameters (references SP_DEVINFO_DATA, SP_CLASSINSTALL_HEADER)
        public struct SP_PROPCHANGE_PARAMS
        {
            /// <summary>
            /// The header comes first, so the class installer finds it at offset zero of the
            /// parameter block.
            /// </summary>
            public SP_CLASSINSTALL_HEADER ClassInstallHeader;
            public uint StateChange;
            public uint Scope;
            public uint HwProfile;
        };
        public struct SP_CLASSINSTALL_HEADER
        {
            /// <summary>
            /// Size of this header alone, not of the enclosing SP_PROPCHANGE_PARAMS.
            /// </summary>
            public int cbSize;
            public uint InstallFunction;
        }
        // Obtain a list of devices
        [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SetupDiGetClassDevs(
        IntPtr classGUID,
        IntPtr enumerator,
        IntPtr hwndParent,
        DiGetClassFlags flags
        );
        // Enumerate devices in the list
        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInfo(
        IntPtr DeviceInfoSet,
        int MemberIndex,
        ref SP_DEVINFO_DATA DeviceInfoData
        );
        // Obtain the ID of the enumerated device
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool SetupDiGetDeviceInstanceId(
        IntPtr DeviceInfoSet,
        ref SP_DEVINFO_DATA DeviceInfoData,
        StringBuilder DeviceInstanceId,
        int DeviceInstanceIdSize,
        out int RequiredSize
        );
        // Call device management functions
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiSetClassInstallParams(
        IntPtr DeviceInfoSet,
        ref SP_DEVINFO_DATA DeviceInfoData,
        ref SP_PROPCHANGE_PARAMS ClassInstallParams,
        int ClassInstallParamsSize
        );
        /// <summary>
        /// Declared without SetLastError, so Marshal.GetLastWin32Error after a failed call does not
        /// describe this call.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
        public static extern bool SetupDiCallClassInstaller(
        uint InstallFunction,
        IntPtr DeviceInfoSet,
        ref SP_DEVINFO_DATA DeviceInfoData
        );
        // delete
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiDestroyDeviceInfoList(
        IntPtr hDevInfo
        );
        #endregion
    }
}
