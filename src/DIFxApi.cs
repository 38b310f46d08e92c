/*
 * Declares the DIFxAPI driver-package flags and result codes, the kernel32 calls to load a library
 * and find an export, and delegate types that match the DIFxAPI functions. The delegates carry no
 * DllImport, so calling one needs a native function pointer, such as one from GetProcAddress,
 * turned into a delegate. With no UnmanagedFunctionPointer attribute they use the platform's
 * default Winapi calling convention.
 */
using System;
using System.Runtime.InteropServices;

namespace Wdkdi
{
	internal static class DIFxApi
	{
		/* Constants */
		internal const UInt32 DRIVER_PACKAGE_REPAIR = 0x00000001;
		/// <summary>
		/// Each flag is a separate bit, so several can be combined with OR into one Flags argument,
		/// for example SILENT | FORCE gives 0x6.
		/// </summary>
		internal const UInt32 DRIVER_PACKAGE_SILENT = 0x00000002;
		internal const UInt32 DRIVER_PACKAGE_FORCE = 0x00000004;
		internal const UInt32 DRIVER_PACKAGE_ONLY_IF_DEVICE_PRESENT = 0x00000008;
		internal const UInt32 DRIVER_PACKAGE_LEGACY_MODE = 0x00000010;
		internal const UInt32 DRIVER_PACKAGE_DELETE_FILES = 0x00000020;

		/* return codes */
		internal const UInt32 ERROR_SUCCESS = 0x00000000;
		/// <summary>
		/// The functions return either Win32 error numbers or 32-bit HRESULT-style values, so a
		/// result is compared as a whole UInt32 against these names.
		/// </summary>
		internal const UInt32 CERT_E_EXPIRED = 0x800B0101;
		internal const UInt32 CERT_E_UNTRUSTEDROOT = 0x800B0109;
		internal const UInt32 CERT_E_WRONG_USAGE = 0x800B0110;
		internal const UInt32 CRYPT_E_FILE_ERROR = 0x80092003;
		internal const UInt32 ERROR_ACCESS_DENIED = 0x00000005;
		internal const UInt32 ERROR_ALREADY_EXISTS = 0x000000B7;
		internal const UInt32 ERROR_BAD_ENVIRONMENT = 0x0000000A;
		internal const UInt32 ERROR_CANNOT_MAKE = 0x00000052;
		internal const UInt32 ERROR_CANT_ACCESS_FILE = 0x00000780;
		/// <summary>
		/// Codes with the 0xE0000000 prefix are SetupAPI-defined errors rather than plain Win32
		/// ones.
		/// </summary>
		internal const UInt32 ERROR_DEPENDENT_APPLICATIONS_EXIST = 0xE0000300;
		internal const UInt32 ERROR_DRIVER_NONNATIVE = 0xE0000234;
		internal const UInt32 ERROR_DRIVER_PACKAGE_NOT_IN_STORE = 0xE0000302;
		internal const UInt32 ERROR_DRIVER_STORE_ADD_FAILED = 0xE0000247;
		internal const UInt32 ERROR_FILE_NOT_FOUND = 0x00000002;
		internal const UInt32 ERROR_FILENAME_EXCED_RANGE = 0x000000CE;
		internal const UInt32 ERROR_IN_WOW64 = 0xE0000235;
		internal const UInt32 ERROR_INSTALL_FAILURE = 0x00000643;
		internal const UInt32 ERROR_INVALID_CATALOG_DATA = 0xE0000304;
		internal const UInt32 ERROR_INVALID_FUNCTION = 0x00000001;
		internal const UInt32 ERROR_INVALID_NAME = 0x0000007B;
		internal const UInt32 ERROR_INVALID_PARAMETER = 0x00000057;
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

		#region Win32 Functions

		/// <summary>
		/// Returns IntPtr.Zero on failure. SetLastError lets Marshal.GetLastWin32Error report the
		/// cause.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPWStr)]string dllname);

		/// <summary>
		/// Export names are single-byte strings and GetProcAddress has no wide form, hence Ansi
		/// marshaling here unlike LoadLibrary.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		internal static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)]string procName);

		#endregion
		#region DIFxAPI Functions

		/// <summary>
		/// Implicit numbering gives values 0 to 3, which must stay in this order to match what the
		/// native logger passes.
		/// </summary>
		internal enum DIFXAPI_LOG
		{
			DIFXAPI_SUCCESS,
			DIFXAPI_INFO,
			DIFXAPI_WARNING,
			DIFXAPI_ERROR
		}

		/// <summary>
		/// A delegate handed to native code must be kept referenced by the caller while registered,
		/// or the garbage collector may free it.
		/// </summary>
		internal delegate void DIFLOGCALLBACK(
						   DIFXAPI_LOG EventType,
						   UInt32 ErrorCode,
						   [MarshalAs(UnmanagedType.LPWStr)] string EventDescription,
						   IntPtr CallbackContext);

		internal delegate void SetDifxLogCallback(
				[In]DIFLOGCALLBACK LogCallback,
				[In]IntPtr CallbackContext);

		/*
		 * Run native INFs or driver packages manually
		 */
		internal delegate UInt32 DriverPackageInstall(
				[In] [MarshalAs(UnmanagedType.LPWStr)] string DriverPackageInfPath,
				[In] UInt32 Flags,
				[In] IntPtr pInstallerInfo,
				out bool pNeedReboot);

		internal delegate UInt32 DriverPackagePreinstall(
				[In] [MarshalAs(UnmanagedType.LPWStr)]string DriverPackageInfPath,
				[In] UInt32 Flags);

		/// <summary>
		/// The out bool marshals as a four-byte Win32 BOOL by default.
		/// </summary>
		internal delegate UInt32 DriverPackageUninstall(
				[In] [MarshalAs(UnmanagedType.LPWStr)]string DriverPackageInfPath,
				[In] UInt32 Flags,
				[In] IntPtr pInstallerInfo,
				out bool pNeedReboot);
		#endregion
	}
} // end of namespace
