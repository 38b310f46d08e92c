/*
 * Writes a text log through one static StreamWriter shared by every caller. Open closes any
 * earlier writer, opens the file at Options.LogPath (appending when Options.LogAppend is set) and
 * writes a prologue with the time, the command line and OS details. Write and Close do nothing
 * while no writer is open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Wdkdi
{
	class Log
	{
		static StreamWriter sw;

		private Log() { }

		/* Open / Close */
		internal static void Open(string cmdLine)
		{
			// Log to predefined path if not specified in command line.
			if (String.IsNullOrEmpty(Options.LogPath))
			{
				// With no path given, the temp file is appended to, so successive runs add up in
				// the same file.
				Options.LogPath = Path.GetTempPath() + "preinstlog.txt";
				Options.LogAppend = true;
			}
			try
			{
				// Close Log if already open
				Log.Close();

				// Open Log
				sw = new StreamWriter(Options.LogPath, Options.LogAppend);
				sw.AutoFlush = true;

				// Write Prologue
				Write(string.Empty);
				Write(string.Empty);

				DateTime now = System.DateTime.Now;
				Write(now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
				Write(cmdLine);
				Write(string.Empty);
				Write("    {0}", Utils.GetWdkdiVersion());
				Write("    Platform:    {0}", System.Environment.OSVersion.Platform.ToString());
				Write("    ServicePack: {0}", System.Environment.OSVersion.ServicePack);
				Write("    Version:     {0}", System.Environment.OSVersion.VersionString);
				Write("    Type:        {0} {1}", IntPtr.Size == 4 ? "32 Bit" : "64 Bit", Utils.GetOs().ToString());
				Write(string.Empty);
			}
			catch (Exception)
			{
				// A failed open leaves sw null, so later Write calls are dropped rather than
				// throwing.
				sw = null;
			}
		}

		internal static void Write(string text)
		{
			if (sw != null) sw.WriteLine(text);
		}

		internal static void Write(string text, params object[] args)
		{
			try
			{
				Write(String.Format(text, args));
			}
			catch
			{
				Write("* invalid format *");
			}
		}

		internal static void Close()
		{
			if (sw != null)
			{
				sw.Flush();
				sw.Close();
				sw = null;
			}
		}
	}
} // end of namespace
