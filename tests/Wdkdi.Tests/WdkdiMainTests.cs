/*
 * Runs Wdkdi.exe end to end through Host and checks three results. The device lines in
 * Host.Devices have a last tab field that holds the INF a device is bound to, empty when none.
 * Host.Store lists the driver store, and the log counters are matched with their exact spacing.
 * The device constants follow Host's line format, and their compatible IDs decide which vendor and
 * RNDIS removals match. The registry tests reset or delete the HKLM keys they rely on.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Wdkdi.Tests
{
	/// <summary>
	/// Wdkdi's command-line jobs, run as a user runs them.
	/// </summary>
	public class WdkdiMainTests
	{
		/// <summary>
		/// Class_FF holds neither RNDIS nor the RNDIS class triple, so -V H removes this entry but
		/// -V RH does not.
		/// </summary>
		internal const string Huawei = "USB\\VID_12D1&PID_1001\\1\tUSB\\VID_12D1&PID_1001&REV_0100;USB\\VID_12D1&PID_1001\tUSB\\Class_FF\t";
		const string HuaweiRndis = "USB\\VID_12D1&PID_1039\\2\tUSB\\VID_12D1&PID_1039\tUSB\\Class_E0&SubClass_01&Prot_03\t";
		const string Zte = "USB\\VID_19D2&PID_0001\\3\tUSB\\VID_19D2&PID_0001\t\t";
		const string ZteRndis = "USB\\VID_19D2&PID_1022\\4\tUSB\\VID_19D2&PID_1022\tUSB\\RNDIS\t";
		const string Option = "USB\\VID_0AF0&PID_6901\\5\tUSB\\VID_0AF0&PID_6901\t\t";
		const string Novatel = "USB\\VID_1410&PID_2110\\6\tUSB\\VID_1410&PID_2110\t\t";
		/// <summary>
		/// This entry matches no vendor ID, so only R, whose empty ID matches everything, removes
		/// it through its class triple.
		/// </summary>
		const string OtherRndis = "USB\\VID_AAAA&PID_0001\\7\tUSB\\VID_AAAA&PID_0001\tUSB\\Class_E0&SubClass_01&Prot_03\t";
		/// <summary>
		/// This entry carries no vendor ID, so no removal takes it; -V A leaves only this entry.
		/// </summary>
		const string Pci = "PCI\\VEN_8086&DEV_1234\\8\tPCI\\VEN_8086&DEV_1234\t\t";

		[Fact]
		public void Install_SetsDriversLogsStatsAndRescans()
		{
			using (Host host = new Host(Huawei, Pci))
			{
				string a = host.Inf("drv/a.inf", "USB\\VID_12D1&PID_1001");
				host.Inf("drv/b.inf", "USB\\VID_BBBB&PID_0001");
				Directory.CreateDirectory(host.Path("drv/sub"));
				File.WriteAllText(host.Path("drv/sub/empty.inf"), "");

				// drv holds a.inf, b.inf and sub/empty.inf, which gives the counts below: three
				// found (so subfolders are searched), one installed on the Huawei device, one with
				// no matching device and one empty.
				Assert.Equal(0, host.Run("Wdkdi.exe", "-m", "i", "-f", "-s", "-r", "-u", "-d", host.Path("drv"), "-o", host.Path("log.txt")));

				Assert.EndsWith("\t" + a, host.Devices[0]);
				Assert.EndsWith("\t", host.Devices[1]);
				string log = host.Log;
				Assert.Contains("DriverPackageInstall (" + a + ", 0x17)", log);
				Assert.Contains("INF files found:      3", log);
				Assert.Contains("Sucessful installed:  1", log);
				Assert.Contains("No matching device:   1", log);
				Assert.Contains("Empty INF files:      1", log);
				// The search starts at the Stats block, so the rescan must be logged after the
				// install statistics.
				Assert.Contains("Scan for hardware changes returns 0", log.Substring(log.IndexOf("Stats")));
			}
		}

		[Fact]
		public void Preinstall_OneInf_AgainIsAnErrorUnlessForced()
		{
			using (Host host = new Host(Huawei))
			{
				string a = host.Inf("a.inf", "USB\\VID_12D1&PID_1001");
				Assert.Equal(0, host.Run("Wdkdi.exe", "-m", "p", "-d", a, "-o", host.Path("log.txt")));
				Assert.Contains("Sucessful installed:  1", host.Log);

				host.Run("Wdkdi.exe", "-m", "p", "-d", a, "-o", host.Path("log.txt"));
				// A second preinstall of the same INF without -f fails with ERROR_ALREADY_EXISTS
				// and counts as one error.
				Assert.Contains("ERROR_ALREADY_EXISTS", host.Log);
				Assert.Contains("Error:                1", host.Log);

				host.Run("Wdkdi.exe", "-m", "p", "-f", "-d", a, "-o", host.Path("log.txt"));
				Assert.Contains("Sucessful installed:  1", host.Log);
				// Forcing leaves a single store entry, and preinstall binds no device, so the
				// Huawei INF field stays empty.
				Assert.Equal(new[] { a }, host.Store);
				Assert.EndsWith("\t", host.Devices[0]);
			}
		}

		[Fact]
		public void Uninstall_TakesThePackageOutOfStoreAndDevices()
		{
			using (Host host = new Host(Huawei))
			{
				string a = host.Inf("a.inf", "USB\\VID_12D1&PID_1001");
				host.Run("Wdkdi.exe", "-m", "d", "-d", a, "-o", host.Path("log.txt"));
				// Uninstalling a package that was never stored is logged as
				// ERROR_DRIVER_PACKAGE_NOT_IN_STORE.
				Assert.Contains("ERROR_DRIVER_PACKAGE_NOT_IN_STORE", host.Log);

				host.Run("Wdkdi.exe", "-m", "i", "-d", a, "-o", host.Path("log.txt"));
				Assert.EndsWith("\t" + a, host.Devices[0]);
				Assert.Equal(0, host.Run("Wdkdi.exe", "-m", "d", "-e", "-d", a, "-o", host.Path("log.txt")));
				Assert.Contains("DriverPackageUninstall (" + a + ", 0x20)", host.Log);
				Assert.Contains("Sucessful installed:  1", host.Log);
				// After the uninstall the store is empty and the Huawei line has lost its INF
				// path.
				Assert.Empty(host.Store);
				Assert.EndsWith("\t", host.Devices[0]);
			}
		}

		[Fact]
		public void Install_OnlyIfPresent_WithoutDeviceStoresNothing()
		{
			using (Host host = new Host(Pci))
			{
				host.Inf("drv/b.inf", "USB\\VID_BBBB&PID_0001");
				host.Run("Wdkdi.exe", "-m", "i", "-p", "-d", host.Path("drv"), "-o", host.Path("log.txt"));
				Assert.Contains("DriverPackageInstall (" + host.Path("drv/b.inf") + ", 0x8)", host.Log);
				Assert.Contains("No matching device:   1", host.Log);
				// With -p and no device that matches b.inf, nothing reaches the store.
				Assert.Empty(host.Store);
			}
		}

		[Fact]
		public void Rescan_WithoutDeviceTree_ExitsWithCfgMgrCode()
		{
			using (Host host = new Host())
			{
				string a = host.Inf("a.inf", "USB\\VID_12D1&PID_1001");
				File.Delete(host.Path("devices.txt"));
				// Without devices.txt the root cannot be located; the CfgMgr code 0x0D, logged as
				// 13, becomes the exit code.
				Assert.Equal(0x0D, host.Run("Wdkdi.exe", "-m", "p", "-d", a, "-o", host.Path("log.txt")));
				Assert.Contains("Scan for hardware changes returns 13", host.Log);
			}
		}

		[Fact]
		public void UninstallMode_ReadsDriverFolderFromRegistry()
		{
			using (Host host = new Host(Huawei))
			{
				string a = host.Inf("drv/a.inf", "USB\\VID_12D1&PID_1001");
				host.Run("Wdkdi.exe", "-m", "i", "-d", host.Path("drv"));
				// -m u with no -d takes the driver folder from DriverDirectory under this HKLM
				// key.
				using (RegistryKey vmb = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Galrotro\\VMB"))
				{
					vmb.SetValue("DriverDirectory", host.Path("drv"));
					vmb.Flush();
				}
				try
				{
					Assert.Equal(0, host.Run("Wdkdi.exe", "-m", "u", "-o", host.Path("log.txt")));
				}
				finally
				{
					// The key is deleted in finally so that a failed assertion does not leave it
					// behind for other tests.
					Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Galrotro", false);
				}
				Assert.Contains("DriverPackageUninstall (" + a + ", 0x0)", host.Log);
				Assert.DoesNotContain("Scan for hardware changes", host.Log);
				Assert.Empty(host.Store);
			}
		}

		[Fact]
		public void UninstallMode_BadArguments_OnlyLogs()
		{
			using (Host host = new Host(Huawei))
			{
				string a = host.Inf("a.inf", "USB\\VID_12D1&PID_1001");
				host.Run("Wdkdi.exe", "-m", "p", "-d", a);
				// The unknown -x makes the arguments invalid; the run still exits 0, logs the
				// error and leaves the package stored.
				Assert.Equal(0, host.Run("Wdkdi.exe", "-m", "u", "-d", a, "-x", "-o", host.Path("log.txt")));
				Assert.Contains(">>> -m u and missing arguments", host.Log);
				Assert.Equal(new[] { a }, host.Store);
			}
		}

		/// <summary>
		/// staying lists the 1-based indexes of the surviving devices, and keys lists the usbflags
		/// subkeys left, uppercased and sorted. For example, with -V R the empty vendor ID matches
		/// every entry, so the RNDIS check alone picks 2, 4 and 7, which leaves 13568, and RNDIS
		/// removals touch no keys.
		/// </summary>
		[Theory]
		[InlineData("-V H", "345678", "0AF00001 14100001 19D20001")]
		[InlineData("-V Z", "125678", "0AF00001 12D10001 14100001")]
		[InlineData("-V O", "1234678", "12D10001 14100001 19D20001")]
		[InlineData("-V N", "1234578", "0AF00001 12D10001 19D20001")]
		[InlineData("-V R", "13568", "0AF00001 12D10001 14100001 19D20001")]
		[InlineData("-V RH", "1345678", "0AF00001 12D10001 14100001 19D20001")]
		[InlineData("-V RZ", "1235678", "0AF00001 12D10001 14100001 19D20001")]
		[InlineData("-V A", "8", "")]
		[InlineData("-v VID_1410", "1234578", "0AF00001 12D10001 19D20001")]
		public void RemoveVendor_RemovesItsEntriesAndUsbflagsKeys(string args, string staying, string keys)
		{
			string[] devices = { Huawei, HuaweiRndis, Zte, ZteRndis, Option, Novatel, OtherRndis, Pci };
			using (Host host = new Host(devices))
			{
				// Each key starts with a vendor's four hex digits; a vendor removal deletes its
				// own, so -V H removes 12D10001.
				Host.SetUsbflags("12D10001", "19D20001", "0AF00001", "14100001");
				Assert.Equal(0, host.Run("Wdkdi.exe", (args + " -o " + host.Path("log.txt")).Split(' ')));
				Assert.Equal(staying.Select(n => devices[n - '1']), host.Devices);
				Assert.Equal(keys, string.Join(" ", Host.GetUsbflags().Select(k => k.ToUpper()).OrderBy(k => k)));
				Assert.Contains("Scan for hardware changes returns 0", host.Log);
			}
		}

		[Fact]
		public void RemoveVendor_MissingUsbflagsKey_IsAnError()
		{
			using (Host host = new Host(Zte))
			{
				Registry.LocalMachine.DeleteSubKeyTree(Host.Usbflags, false);
				// With the usbflags tree gone, the ZTE entry is still removed, but the failed key
				// deletion counts one error and the exit code is nonzero.
				Assert.NotEqual(0, host.Run("Wdkdi.exe", "-V", "Z", "-o", host.Path("log.txt")));
				Assert.Empty(host.Devices);
				Assert.Contains("errors: 1", host.Log);
			}
		}

		[Fact]
		public void VbusFix_InstallReplacesRootParent_UninstallEraseRemovesIt()
		{
			// A root-enumerated device whose only hardware ID is vdf_enum_vbus, bound to old.inf,
			// is the parent to be replaced.
			using (Host host = new Host("ROOT\\SYSTEM\\0000\tvdf_enum_vbus\t\told.inf", Huawei))
			{
				string inf = host.Inf("drv/ew_jubusenum.inf", "vdf_enum_vbus", "System");
				Assert.Equal(0, host.Run("Wdkdi.exe", "-m", "i", "-d", host.Path("drv"), "-o", host.Path("log.txt")));
				// The old root entry is removed and a new one, bound to ew_jubusenum.inf, is added
				// after Huawei.
				Assert.Equal(new[] { Huawei, "ROOT\\SYSTEM\\0000\tvdf_enum_vbus\t\t" + inf }, host.Devices);
				Assert.Contains("Fix (CreateParent) returns True", host.Log);

				// Uninstall without -e keeps both entries; with -e the root parent is removed as
				// well.
				host.Run("Wdkdi.exe", "-m", "d", "-d", host.Path("drv"));
				Assert.Equal(2, host.Devices.Length);
				host.Run("Wdkdi.exe", "-m", "d", "-e", "-d", host.Path("drv"));
				Assert.Equal(new[] { Huawei }, host.Devices);
			}
		}
	}
}
