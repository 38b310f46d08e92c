using System;

namespace Wdkdi
{
	/// <summary>
	/// Settings shared by the command line, the setup window and the driver steps.
	/// </summary>
	internal static class Options
	{
		[Flags]
		internal enum OrderEnum
		{
			None = 0,
			DIFxInst = 1,
			DeviceRemove = 2,
			PnPScan = 4
		}

		[Flags]
		internal enum RemoveEnum
		{
			None = 0,
			Huawei = 1,
			ZTE = 2,
			Option = 4,
			Novatel = 8,
			Rndis = 16,
			RndisHuawei = 32,
			RndisZte = 64,
			UseVid = 128,
			All = Huawei | ZTE | Option | Novatel | Rndis
		}

		internal static string DriverPath;

		internal static string LogPath;

		internal static bool LogAppend;

		/// <summary>
		/// "VID_" and four hex digits; null until -v sets it.
		/// </summary>
		internal static string Vid;

		/// <summary>
		/// i = install, p = preinstall, d or u = uninstall; the window opens on this action.
		/// </summary>
		internal static char DifxFunction = 'p';

		internal static uint DifxFlags;

		internal static OrderEnum Order;

		internal static RemoveEnum RemoveVendor;
	}
}
