/*
 * Runs WdkdiConsole.exe through a Host, as a user would, and checks the exit code, the log or
 * console output and the store. Each test holds its Host in a using block, so it is disposed even
 * when an assertion fails. The tests cover preinstall, uninstall written to the console, the
 * folder walk and bad arguments that print usage.
 */
using System.IO;
using Xunit;

namespace Wdkdi.Tests
{
	/// <summary>
	/// The console installer, run as a user runs it.
	/// </summary>
	public class WdkdiConsoleTests
	{
		[Fact]
		public void Preinstall_ExitCodeCountsSuccesses()
		{
			using (Host host = new Host())
			{
				host.Inf("drv/a.inf", "USB\\VID_12D1&PID_1001");
				host.Inf("drv/b.inf", "USB\\VID_BBBB&PID_0001");
				// The exit code equals the number of packages installed successfully, here both
				// INF files under drv.
				Assert.Equal(2, host.Run("WdkdiConsole.exe", "-m", "p", "-r", "-d", host.Path("drv"), "-o", host.Path("log.txt")));
				Assert.Contains("DriverPackagePreinstall (" + host.Path("drv/a.inf") + ", 1)", host.Log);
				Assert.Contains("Sucessful installed:  2", host.Log);
				Assert.Equal(2, host.Store.Length);
			}
		}

		[Fact]
		public void Uninstall_WithoutLogFile_WritesToConsole()
		{
			using (Host host = new Host(WdkdiMainTests.Huawei))
			{
				string a = host.Inf("a.inf", "USB\\VID_12D1&PID_1001");
				string output;
				// Without -o the report goes to the console; a package missing from the store
				// counts as one error, and with no successes the exit code is 0.
				Assert.Equal(0, host.Run("WdkdiConsole.exe", out output, "-m", "u", "-e", "-D", "-d", a));
				Assert.Contains("DriverPackageUninstall (" + a + ", 20)", output);
				Assert.Contains("ERROR_DRIVER_PACKAGE_NOT_IN_STORE", output);
				Assert.Contains("Error:                1", output);

				// An INF file named in capitals is taken as the file it is.
				string b = host.Inf("B.INF", "USB\\VID_12D1&PID_1001");
				host.Run("WdkdiConsole.exe", out output, "-m", "u", "-D", "-d", b);
				Assert.Contains("DriverPackageUninstall (" + b + ", 0)", output);
			}
		}

		[Fact]
		public void TreeWalk_TakesPccardInfraredAndUsbOnly()
		{
			using (Host host = new Host(WdkdiMainTests.Huawei))
			{
				host.Inf("drv/pccard/p.inf", "PCMCIA\\X");
				host.Inf("drv/infrared/i.inf", "IR\\X");
				host.Inf("drv/usb/u.inf", "USB\\VID_12D1&PID_1001");
				host.Inf("drv/other/o.inf", "USB\\VID_12D1&PID_1001");
				// Log path then directory as positional arguments; only the pccard, infrared and
				// usb subfolders are searched, so three INF files are found and o.inf is never
				// named.
				Assert.Equal(1, host.Run("WdkdiConsole.exe", host.Path("log.txt"), host.Path("drv")));
				Assert.Contains("INF files found:      3", host.Log);
				Assert.DoesNotContain("o.inf", host.Log);
			}
		}

		[Theory]
		[InlineData("-m x -d /tmp", ">>> mode xinvalid.")]
		[InlineData("-m p", ">>> -d driver-directory missing")]
		[InlineData("-d /tmp extra", ">>> non-option arg 'extra'")]
		public void BadArguments_PrintUsage(string args, string message)
		{
			using (Host host = new Host())
			{
				string output;
				// Every malformed command line still exits with 0 after printing the reason and
				// the usage line.
				Assert.Equal(0, host.Run("WdkdiConsole.exe", out output, args.Split(' ')));
				Assert.Contains(message, output);
				Assert.Contains("wdkdi [options] -d driver-directory [-o logfile-path]", output);
			}
		}
	}
}
