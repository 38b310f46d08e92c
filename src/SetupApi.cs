/*
 * Holds the Win32 constants, structures and P/Invoke signatures that the device code calls
 * directly. Every setupapi and newdev import sets SetLastError, so callers can read
 * Marshal.GetLastWin32Error after a false or INVALID_HANDLE_VALUE result. The cfgmgr32 imports
 * return their CONFIGRET code instead, and CR_SUCCESS (0) is the only value treated as success.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Wdkdi
{
	/// <summary>
	/// Declarations for the device-installation calls of setupapi.dll, newdev.dll and
	/// cfgmgr32.dll, used by GalvorioFix, DeviceRemove and DeviceReenumerate.
	/// </summary>
	internal static class SetupApi
	{
		/* Constants */
		internal const UInt32 DIGCF_ALLCLASSES = 0x00000004;
		/// <summary>
		/// Makes SetupDiCreateDeviceInfo take its DeviceName argument as a class name and generate
		/// a unique ROOT instance ID from it, which is how CreateParent gets a new root-enumerated
		/// device.
		/// </summary>
		internal const UInt32 DICD_GENERATE_ID = 0x00000001;
		/// <summary>
		/// Registers a device element that exists only in memory, so it persists as a phantom
		/// device that a driver can then be installed on.
		/// </summary>
		internal const UInt32 DIF_REGISTERDEVICE = 0x00000019;
		internal const UInt32 SPDRP_HARDWAREID = 0x00000001;
		internal const UInt32 SPDRP_COMPATIBLEIDS = 0x00000002;
		/// <summary>
		/// Either flag in SP_DEVINSTALL_PARAMS.Flags after a removal means the change needs a
		/// restart; RemoveDevices counts either one as a single reboot.
		/// </summary>
		internal const UInt32 DI_NEEDRESTART = 0x00000080;
		internal const UInt32 DI_NEEDREBOOT = 0x00000100;
		internal const UInt32 INSTALLFLAG_FORCE = 0x00000001;
		/// <summary>
		/// With a null device ID, this flag locates the root of the device tree, which
		/// DeviceReenumerate then rescans.
		/// </summary>
		internal const UInt32 CM_LOCATE_DEVNODE_NORMAL = 0x00000000;
		internal const int CR_SUCCESS = 0;
		internal static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		/// <summary>
		/// cbSize must hold Marshal.SizeOf of this struct before any call. Because of the trailing
		/// IntPtr, that is 28 bytes in a 32-bit process and 32 bytes in a 64-bit one.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct SP_DEVINFO_DATA
		{
			internal UInt32 cbSize;
			internal Guid ClassGuid;
			internal UInt32 DevInst;
			internal IntPtr Reserved;
		}

		/// <summary>
		/// Unicode layout of the wide structure with a 260-character path. Its size, 556 bytes in a
		/// 32-bit process and 584 in a 64-bit one, must go in cbSize or the call fails.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct SP_DEVINSTALL_PARAMS
		{
			internal UInt32 cbSize;
			internal UInt32 Flags;
			internal UInt32 FlagsEx;
			internal IntPtr hwndParent;
			internal IntPtr InstallMsgHandler;
			internal IntPtr InstallMsgHandlerContext;
			internal IntPtr FileQueue;
			internal UIntPtr ClassInstallReserved;
			internal UInt32 Reserved;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			internal string DriverPath;
		}

		#region SetupAPI Functions

		[DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern IntPtr SetupDiGetClassDevs(IntPtr ClassGuid, string Enumerator,
			IntPtr hwndParent, UInt32 Flags);

		[DllImport("setupapi.dll", SetLastError = true)]
		internal static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, UInt32 MemberIndex,
			ref SP_DEVINFO_DATA DeviceInfoData);

		/// <summary>
		/// RequiredSize comes back as a byte count, which GetIds passes straight to
		/// Encoding.Unicode.GetString.
		/// </summary>
		[DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern bool SetupDiGetDeviceRegistryProperty(IntPtr DeviceInfoSet,
			ref SP_DEVINFO_DATA DeviceInfoData, UInt32 Property, out UInt32 PropertyRegDataType,
			byte[] PropertyBuffer, UInt32 PropertyBufferSize, out UInt32 RequiredSize);

		[DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern bool SetupDiSetDeviceRegistryProperty(IntPtr DeviceInfoSet,
			ref SP_DEVINFO_DATA DeviceInfoData, UInt32 Property, byte[] PropertyBuffer,
			UInt32 PropertyBufferSize);

		[DllImport("setupapi.dll", SetLastError = true)]
		internal static extern bool SetupDiRemoveDevice(IntPtr DeviceInfoSet,
			ref SP_DEVINFO_DATA DeviceInfoData);

		[DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern bool SetupDiGetDeviceInstallParams(IntPtr DeviceInfoSet,
			ref SP_DEVINFO_DATA DeviceInfoData, ref SP_DEVINSTALL_PARAMS DeviceInstallParams);

		[DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern bool SetupDiGetINFClass(string InfName, out Guid ClassGuid,
			StringBuilder ClassName, UInt32 ClassNameSize, out UInt32 RequiredSize);

		[DllImport("setupapi.dll", SetLastError = true)]
		internal static extern IntPtr SetupDiCreateDeviceInfoList(ref Guid ClassGuid, IntPtr hwndParent);

		[DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern bool SetupDiCreateDeviceInfo(IntPtr DeviceInfoSet, string DeviceName,
			ref Guid ClassGuid, string DeviceDescription, IntPtr hwndParent, UInt32 CreationFlags,
			ref SP_DEVINFO_DATA DeviceInfoData);

		[DllImport("setupapi.dll", SetLastError = true)]
		internal static extern bool SetupDiCallClassInstaller(UInt32 InstallFunction,
			IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData);

		[DllImport("setupapi.dll", SetLastError = true)]
		internal static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

		/// <summary>
		/// bRebootRequired marshals as a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport("newdev.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern bool UpdateDriverForPlugAndPlayDevices(IntPtr hwndParent,
			string HardwareId, string FullInfPath, UInt32 InstallFlags, out bool bRebootRequired);

		#endregion
		#region CfgMgr Functions

		[DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
		internal static extern int CM_Locate_DevNode(out UInt32 pdnDevInst, string pDeviceID, UInt32 ulFlags);

		[DllImport("cfgmgr32.dll")]
		internal static extern int CM_Reenumerate_DevNode(UInt32 dnDevInst, UInt32 ulFlags);

		#endregion
	}
}
