namespace Wdkdi
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The driver functions are declared as delegates rather than DllImport so the library can be
    /// loaded at runtime and each export bound through GetProcAddress and
    /// Marshal.GetDelegateForFunctionPointer.
    /// </summary>
    internal static class UnsafeNativeMethods
    {
        /// <summary>
        /// These are bit flags meant to be OR-ed together into the Flags argument, so each must
        /// stay a distinct power of two.
        /// </summary>
        internal const UInt32 DRIVER_PACKAGE_REPAIR = 0x1;
        internal const UInt32 DRIVER_PACKAGE_SILENT = 0x2;
        internal const UInt32 DRIVER_PACKAGE_FORCE = 0x00000004;
        internal const UInt32 DRIVER_PACKAGE_ONLY_IF_DEVICE_PRESENT = 0x00000008;
        internal const UInt32 DRIVER_PACKAGE_LEGACY_MODE = 0x00000010;
        internal const UInt32 DRIVER_PACKAGE_DELETE_FILES = 0x00000020;

        /// <summary>
        /// Zero is the one success value shared by every returned code, so any nonzero result is an
        /// error.
        /// </summary>
        internal const UInt32 ERROR_SUCCESS = 0x000;
        /// <summary>
        /// The CERT_, CRYPT_ and TRUST_ values have the high bit set, so they only fit because
        /// these constants are UInt32; comparing them against a signed Int32 result would never
        /// match.
        /// </summary>
        internal const UInt32 CERT_E_EXPIRED = 0x800B0101;
        internal const UInt32 CERT_E_UNTRUSTEDROOT = 0x800B0109;
        internal const UInt32 CERT_E_WRONG_USAGE = 0x800B0110;
        internal const UInt32 CRYPT_E_FILE_ERROR = 0x80092003;
        internal const UInt32 ERROR_ACCESS_DENIED = 0x00000005;
        internal const UInt32 ERROR_ALREADY_EXISTS = 0x000000B7;
        internal const UInt32 ERROR_BAD_ENVIRONMENT = 0xA;
        internal const UInt32 ERROR_CANNOT_MAKE = 0x00000052;
        internal const UInt32 ERROR_CANT_ACCESS_FILE = 0x780;
        /// <summary>
        /// Codes in the 0xE0000000 range are SetupAPI-style errors, kept beside plain Win32 codes
        /// because the driver functions return either kind through the same UInt32 result.
        /// </summary>
        internal const UInt32 ERROR_DEPENDENT_APPLICATIONS_EXIST = 0xE0000300;
        internal const UInt32 ERROR_DRIVER_NONNATIVE = 0xE0000234;
        internal const UInt32 ERROR_DRIVER_PACKAGE_NOT_IN_STORE = 0xE0000302;
        internal const UInt32 ERROR_DRIVER_STORE_ADD_FAILED = 0xE0000247;
        internal const UInt32 ERROR_FILE_NOT_FOUND = 0x00000002;
        internal const UInt32 ERROR_FILENAME_EXCED_RANGE = 0x000000CE;
        internal const UInt32 ERROR_IN_WOW64 = 0xE0000235;
        internal const UInt32 ERROR_INSTALL_FAILURE = 0x643;
        internal const UInt32 ERROR_INVALID_CATALOG_DATA = 0xE0000304;
        internal const UInt32 ERROR_INVALID_FUNCTION = 0x00000001;
        internal const UInt32 ERROR_INVALID_NAME = 0x7B;
        internal const UInt32 ERROR_INVALID_PARAMETER = 0x57;
        internal const UInt32 ERROR_MISSING_FILE = 0xE0000303;
        internal const UInt32 ERROR_NO_AUTHENTICODE_CATALOG = 0xE000023F;
        internal const UInt32 ERROR_NO_DEVICE_ID = 0xE0000301;
        internal const UInt32 ERROR_NO_MORE_ITEMS = 0x00000103;
        internal const UInt32 ERROR_NO_SUCH_DEVINST = 0xE000020B;
        internal const UInt32 ERROR_OUTOFMEMORY = 0x0000000E;
        internal const UInt32 ERROR_SHARING_VIOLATION = 0x00000020;
        internal const UInt32 ERROR_SIGNATURE_OSATTRIBUTE_MISMATCH = 0xE0000244;
        internal const UInt32 ERROR_UNSUPPORTED_TYPE = 0x0000065E;
        internal const UInt32 TRUST_E_NOSIGNATURE = 0x800B0100;

        /// <summary>
        /// The numeric order must match the native enumeration, because the callback receives the
        /// value as a plain integer.
        /// </summary>
        public enum DIFXAPI_LOG
        {
            DIFXAPI_SUCCESS = 0,    //    This API has succeeded.
            DIFXAPI_INFO,           //    This is informational.
            DIFXAPI_WARNING,        //    Operation succeeded with warning(s).
            /// <summary>
            /// Only DIFXAPI_ERROR marks a failed operation; a warning still means the operation
            /// succeeded.
            /// </summary>
            DIFXAPI_ERROR,          //    Operation failed with error(s).
        }

        // function delegate for logging
        internal delegate void DIFLOGCALLBACK(DIFXAPI_LOG EventType,
                                              UInt32 ErrorCode,
                                              [MarshalAs(UnmanagedType.LPWStr)]string EventDescription,
                                              IntPtr CallbackContext);

        // delegate to preinstall a driver package to the driver store
        internal delegate UInt32 DriverPackagePreinstall([In, MarshalAs(UnmanagedType.LPWStr)]string DriverPackageInfPath,
                                                         [In] UInt32 Flags);

        // delegate to install a driver package on the system
        internal delegate UInt32 DriverPackageInstall([In, MarshalAs(UnmanagedType.LPWStr)]string DriverPackageInfPath,
                                                      [In] UInt32 Flags,
                                                      [In] IntPtr pInstallerInfo,
                                                      out bool pNeedReboot);

        // delegate to uninstall a driver package from the system
        internal delegate UInt32 DriverPackageUninstall([In, MarshalAs(UnmanagedType.LPWStr)]string DriverPackageInfPath,
                                                         [In] UInt32 Flags,
                                                         [In] IntPtr pInstallerInfo,
                                                         out bool pNeedReboot);

        // def to set log callback for wdkdi
        internal delegate void SetDifxLogCallback([In] DIFLOGCALLBACK LogCallback,
                                                  [In] IntPtr CallbackContext);

        /// <summary>
        /// Returns zero when the process has no console, so ShowWindow callers should check for a
        /// zero handle before using it.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// The return value reports whether the window was visible before the call, not whether the
        /// call succeeded.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        internal const int SW_HIDE = 0;

        /// <summary>
        ///     Loads the specified module into the address space of the calling process. 
        ///     The specified module may cause other modules to be loaded.
        /// </summary>
        /// <param name="dllname">A string that specifies the file name of the module to load.</param>
        /// <returns>The function returns the handle of the loaded module</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError=true)]
        internal static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPWStr)]string dllname);

        /// <summary>
        ///     Retrieves the address of an exported function or variable from the specified dynamic-link library (DLL).
        /// </summary>
        /// <param name="hModule">A handle to the DLL module that contains the function or variable.</param>
        /// <param name="procName">The function to load</param>
        /// <returns>Returns the address of the exported function or variable</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]

        public static extern System.IntPtr GetProcAddress(System.IntPtr hModule, string procName);
    }
}
