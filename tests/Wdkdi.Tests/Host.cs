using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Wdkdi.Tests
{
	/// <summary>
	/// A device tree and driver folder for the stand-ins of the Windows host, in a new temp folder
	/// named to them by WINSTUB_DIR; runs the built programs on it under Mono.
	/// </summary>
	public class Host : IDisposable
	{
		public const string Usbflags = "SYSTEM\\CurrentControlSet\\Control\\usbflags";
		public readonly string Dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "wdkdi-" + Guid.NewGuid().ToString("N"));

		public Host(params string[] devices)
		{
			Directory.CreateDirectory(Dir);
			// Instance ID, hardware IDs, compatible IDs, driver INF: one device a line.
			File.WriteAllLines(Path("devices.txt"), devices);
			Environment.SetEnvironmentVariable("WINSTUB_DIR", Dir);
		}

		public string Path(string name)
		{
			return System.IO.Path.Combine(Dir, name);
		}

		/// <summary>Writes an INF file that names the given hardware ID; returns its path.</summary>
		public string Inf(string name, string hwid, string cls = "Net")
		{
			string path = Path(name);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			File.WriteAllText(path, "[Version]\r\nClass=" + cls + "\r\nClassGUID={4D36E972-E325-11CE-BFC1-08002BE10318}\r\n"
				+ "[Models]\r\n%Dev%=Install, " + hwid + "\r\n");
			return path;
		}

		public string[] Devices { get { return File.ReadAllLines(Path("devices.txt")); } }

		public string[] Store
		{
			get { return File.Exists(Path("driverstore.txt")) ? File.ReadAllLines(Path("driverstore.txt")) : new string[0]; }
		}

		public string Log { get { return File.ReadAllText(Path("log.txt")); } }

		/// <summary>Runs Wdkdi.exe or WdkdiConsole.exe; returns the exit code and standard output.</summary>
		public int Run(string exe, out string output, params string[] args)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe)
				+ "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")));
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.EnvironmentVariables["WINSTUB_DIR"] = Dir;
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process p = Process.Start(psi))
			{
				output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		public int Run(string exe, params string[] args)
		{
			string output;
			return Run(exe, out output, args);
		}

		public static void SetUsbflags(params string[] keys)
		{
			Registry.LocalMachine.DeleteSubKeyTree(Usbflags, false);
			foreach (string key in keys)
				Registry.LocalMachine.CreateSubKey(Usbflags + "\\" + key).Close();
		}

		public static string[] GetUsbflags()
		{
			using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Usbflags))
				return k == null ? new string[0] : k.GetSubKeyNames();
		}

		public void Dispose()
		{
			Directory.Delete(Dir, true);
		}
	}
}
