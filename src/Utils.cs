/*
 * Reports the running executable's name, path and product version, sorts the Windows version into
 * a coarse Os value, and deletes HKLM registry subkeys by name prefix. RegDelSubKey adds to the
 * caller's ref counters instead of resetting them, so one pair of counters can total several
 * calls.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;

namespace Wdkdi
{
  class Utils
  {
    private Utils() { }  //no class instances allowed

    internal static string GetWdkdiVersion()
    {
      string wdkdiVersion = String.Empty;
      try
      {
        Process currentProcess = Process.GetCurrentProcess();
        wdkdiVersion = currentProcess.ProcessName + " " + currentProcess.MainModule.FileName +
          ", " + currentProcess.MainModule.FileVersionInfo.ProductVersion;
      }
      catch (Exception ex)
      {
        // On any failure the exception text takes the place of the version string, so callers
        // always get a string back.
        wdkdiVersion = ex.ToString();
      }
      return wdkdiVersion;
    }

    internal enum Os
    {
      Unknown, W2k, XP, Vista, Win7, Win8, aboveWin8
    }

    /// <summary>
    /// Only the NT platform is classified. For example, 5.0 gives W2k, any other 5.x gives XP, 6.1
    /// gives Win7, and 6.3 matches no branch and stays Unknown.
    /// </summary>
    internal static Os GetOs()
    {
      OperatingSystem osVersion = Environment.OSVersion;
      Os os = Os.Unknown;
      // Determine operating system according to
      // http://msdn.microsoft.com/en-us/library/system.environment.osversion.aspx
      if (osVersion.Platform == PlatformID.Win32NT)
      { // Win NT
        if (osVersion.Version.Major == 5)
        {  // Win 5
          if (osVersion.Version.Minor == 0) os = Os.W2k;
          else os = Os.XP;
        }
        else if (osVersion.Version.Major == 6)
        {  // Win 6
          if (osVersion.Version.Minor == 0)
          {  // Win 6.0
            os = Os.Vista;
          }
          else if (osVersion.Version.Minor == 1)
          {  // Win 6.1
            os = Os.Win7;
          }
          else if (osVersion.Version.Minor == 2)
          {  // Win 6.2
            os = Os.Win8;
          }
        }
        else if (osVersion.Version.Major > 6)
        {  // above Win 6
          os = Os.aboveWin8;
        }
      }
      return os;
    }  //GetOs

    //-------------------------------------------------
    // RegDelSubKey
    //-------------------------------------------------
    internal static void RegDelSubKey(string regKeyName,
      string vid, ref int entries, ref int errors)
    {
      RegistryKey k;
      try
      {
        // The key is opened writable so subkeys can be deleted. If the key is missing, k is null
        // and GetSubKeyNames throws, which the outer catch counts as one error.
        k = Registry.LocalMachine.OpenSubKey(regKeyName, true);
      }
      catch (Exception ex)
      {
        errors++;
        Log.Write(">>> RegDelSubKey.OpenSubKey ({0}) -> {1}", regKeyName, ex.Message);
        return;
      }
      try
      {
        foreach (string vidpid in k.GetSubKeyNames())
        {

          // The prefix match ignores case, so "VID_1234" matches "vid_1234&pid_5678".
          if (vidpid.StartsWith(vid, true, CultureInfo.InvariantCulture) == true)
          {
            try
            {
              // DeleteSubKey throws if the subkey has children; that counts one error and the loop
              // goes on to the next name.
              k.DeleteSubKey(vidpid);  //driver service entry
              entries++;
              Log.Write("    Remove {0}", vidpid);
            }
            catch (Exception exc)
            {
              errors++;
              Log.Write(">>> RegDelSubKey.DeleteSubKey ({0}, {1}) -> {2}", regKeyName,
                vidpid, exc.Message);
            }

          } //VID string found
        } //for enum vid
        k.Close();
      }
      catch (Exception exc)
      {
        errors++;
        Log.Write(">>> RegDelSubKey.GetSubKeyNames ({0}, {1}) -> {2}", regKeyName,
          vid, exc.Message);
        if (k != null)
          k.Close();
      }
    } //RegDelSubKey
  }  //class Utils
}  //namespace Wdkdi
