/*
 * Joins the arguments into a logging string, validates them into Options through CheckArgs, and
 * then either shows MainForm or runs the selected steps without a window. With no arguments or
 * invalid ones, the form is shown. The exception is a failed parse that had already chosen mode u,
 * which only writes a log entry and exits with 0. Headless runs do install, device removal and
 * hardware rescan in that order.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Wdkdi
{
	internal static class WdkdiMain
	{
		internal static string cmdLine = string.Empty;



		[STAThread]
		public static int Main(string[] args)
		{
			int result = 0;
			// The string is three leading spaces, then each argument after one space, so args -m i
			// give four spaces followed by -m i.
			StringBuilder stringBuilder = new StringBuilder(64);
			stringBuilder.Append("   ");
			foreach (string value in args)
			{
				stringBuilder.Append(" " + value);
			}
			cmdLine = stringBuilder.ToString();
			bool showWindow = true;
			if (args.Length != 0)
			{
				showWindow = !CheckArgs(args);
				if (showWindow && (Options.DifxFunction == 'u'))
				{
					Log.Open(cmdLine);
					Log.Write(">>> -m u and missing arguments");
					Log.Close();
					Environment.Exit(0);
				}
			}
			if (showWindow)
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new MainForm());
				return result;
			}
			// Install assigns result and the later steps OR into it, so the exit code is nonzero
			// if any step returned nonzero.
			if (((Options.OrderEnum.DIFxInst) & Options.Order) != 0)
			{
				result = DIFxInst.DoInstall(false);
			}
			if (((Options.OrderEnum.DeviceRemove) & Options.Order) != 0)
			{
				result |= DeviceRemove.DoRemove(false, Options.RemoveVendor, Options.Vid);
			}
			if ((Options.Order & Options.OrderEnum.PnPScan) != 0)
			{
				result |= DeviceReenumerate.ScanForHardwareChanges();
			}

			return result;
		}



		/// <summary>
		/// Counts problems instead of stopping at the first one, so every switch is still applied
		/// to Options before the final verdict.
		/// </summary>
		private static bool CheckArgs(string[] args)
		{
			int errorCount = 0;
			XGetoptCS.XGetopt xGetopt = new XGetoptCS.XGetopt();
			char c;
			while ((c = xGetopt.Getopt(args.Length, args, "Dad:efm:o:prsuV:v:")) != 0)
			{
				if (c == 'a')
				{
					Options.LogAppend = true;
					continue;
				}
				if (c == 'd')
				{
					Options.DriverPath = xGetopt.Optarg;
					continue;
				}
				switch (c)
				{
				case 'e':
					Options.DifxFlags |= DIFxApi.DRIVER_PACKAGE_DELETE_FILES;
					continue;
				case 'f':
					Options.DifxFlags |= DIFxApi.DRIVER_PACKAGE_FORCE;
					continue;
				case 'm':
				{
					Options.Order |= Options.OrderEnum.DIFxInst;
					if (string.Compare(xGetopt.Optarg, "i", StringComparison.OrdinalIgnoreCase) == 0)
					{
						Options.DifxFunction = 'i';
						continue;
					}
					if (string.Compare(xGetopt.Optarg, "p", StringComparison.OrdinalIgnoreCase) == 0)
					{
						Options.DifxFunction = 'p';
						continue;
					}
					if (string.Compare(xGetopt.Optarg, "d", StringComparison.OrdinalIgnoreCase) == 0)
					{
						Options.DifxFunction = 'd';
						continue;
					}
					if (string.Compare(xGetopt.Optarg, "u", StringComparison.OrdinalIgnoreCase) == 0)
					{
						// Because switches are read in order, the registry lookup happens only
						// when -d did not come earlier, and a later -d overwrites the looked-up
						// path.
						if (string.IsNullOrEmpty(Options.DriverPath))
						{
							Options.DriverPath = GetOldDriverDirectory();
						}
						Options.DifxFunction = 'u';
						continue;
					}
					errorCount++;
					continue;
				}
				case 'o':
					Options.LogPath = xGetopt.Optarg;
					continue;
				case 'p':
					Options.DifxFlags |= DIFxApi.DRIVER_PACKAGE_ONLY_IF_DEVICE_PRESENT;
					continue;
				case 'r':
					Options.DifxFlags |= DIFxApi.DRIVER_PACKAGE_REPAIR;
					continue;
				case 's':
					Options.DifxFlags |= DIFxApi.DRIVER_PACKAGE_SILENT;
					continue;
				case 'u':
					Options.DifxFlags |= DIFxApi.DRIVER_PACKAGE_LEGACY_MODE;
					continue;
				// Vendor letters accumulate by OR, while A replaces them; an unknown letter counts
				// as an error, but removal is still requested.
				case 'V':
					switch (xGetopt.Optarg.ToUpper())
					{
					case "H":
						Options.RemoveVendor |= Options.RemoveEnum.Huawei;
						break;
					case "Z":
						Options.RemoveVendor |= Options.RemoveEnum.ZTE;
						break;
					case "O":
						Options.RemoveVendor |= Options.RemoveEnum.Option;
						break;
					case "N":
						Options.RemoveVendor |= Options.RemoveEnum.Novatel;
						break;
					case "R":
						Options.RemoveVendor|=Options.RemoveEnum.Rndis;
						break;
					case "RH":
						Options.RemoveVendor|=Options.RemoveEnum.RndisHuawei;
						break;
					case "RZ":
						Options.RemoveVendor|=Options.RemoveEnum.RndisZte;
						break;
					case "A":
						Options.RemoveVendor = Options.RemoveEnum.All;
						break;
					default:
						errorCount++;
						break;
					}
					Options.Order |= Options.OrderEnum.DeviceRemove;
					continue;
				case 'v':
					// Assignment discards any vendors chosen by an earlier -V.
					Options.RemoveVendor = Options.RemoveEnum.UseVid;
					Options.Vid = xGetopt.Optarg;
					Options.Order |= Options.OrderEnum.DeviceRemove;
					continue;
				case 'D':
					continue;
				}
				// Any other character returned by Getopt counts as one error.
				errorCount++;
			}
			if (!string.IsNullOrEmpty(xGetopt.Optarg))
			{
				errorCount++;
			}
			if ((Options.Order & Options.OrderEnum.DIFxInst) != 0)
			{
				if (Options.DifxFunction == 'u')
				{
					// Without a driver path, uninstall drops its step instead of failing; if
					// nothing else was chosen, Order becomes None below and validation fails.
					if (string.IsNullOrEmpty(Options.DriverPath))
					{
						Options.Order &= ~Options.OrderEnum.DIFxInst;
					}
				}
				else if (string.IsNullOrEmpty(Options.DriverPath))
				{
					errorCount++;
				}
			}
			if ((Options.Order & Options.OrderEnum.DeviceRemove) != 0)
			{
				if (string.IsNullOrEmpty(Options.Vid) && Options.RemoveVendor == Options.RemoveEnum.None)
				{
					errorCount++;
				}
				// A null Vid skips this check, while a given Vid under eight characters is
				// rejected.
				if (Options.Vid != null && Options.Vid.Length < 8)
				{
					errorCount++;
				}
			}
			// Fails when no step was selected or any error was counted, e.g. -m x alone gives
			// errorCount 1.
			if (Options.Order == Options.OrderEnum.None || errorCount != 0)
			{
				return false;
			}
			// PnPScan is added only after validation, so it never counts as a selected step by
			// itself.
			if (Options.DifxFunction != 'u')
			{
				Options.Order |= Options.OrderEnum.PnPScan;
			}
			return true;
		}

		/// <summary>
		/// Returns the first non-empty DriverDirectory value across the keys in order, or an empty
		/// string if none has one. A key that throws is logged and skipped. A missing key yields
		/// null from Registry.GetValue, which IsNullOrEmpty also rejects. The finally block closes
		/// the log even on the early return.
		/// </summary>
		private static string GetOldDriverDirectory()
		{
			string[] keyNames = new string[4] { "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Galrotro\\VMB", "HKEY_LOCAL_MACHINE\\SOFTWARE\\Galrotro\\VMB", "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Galrotro\\VMC", "HKEY_LOCAL_MACHINE\\SOFTWARE\\Galrotro\\VMC" };
			Log.Open(cmdLine);
			try
			{
				foreach (string keyName in keyNames)
				{
					try
					{
						Log.Write("- " + keyName + ", DriverDirectory");
						string driverDirectory = (string)Registry.GetValue(keyName, "DriverDirectory", string.Empty);
						if (!string.IsNullOrEmpty(driverDirectory))
						{
							Log.Write("  = " + driverDirectory);
							return driverDirectory;
						}
					}
					catch (Exception ex)
					{
						Log.Write(ex.ToString());
					}
				}
			}
			finally
			{
				Log.Close();
			}
			return string.Empty;
		}

	}
}
