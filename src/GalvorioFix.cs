using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Wdkdi
{
  /// <summary>
  /// Replaces the root-enumerated bus parent that ew_jubusenum.inf needs, as devcon remove and
  /// devcon install would.
  /// </summary>
  class GalvorioFix
  {
    private GalvorioFix() { }  //no class instances allowed

    /// <summary>
    /// Removes every device entry, present or not, one of whose hardware IDs is hwid.
    /// </summary>
    internal static void RemoveParent(string hwid, ref int ret, ref int removeentries, ref int rebootCount)
    {
      RemoveDevices((hw, compat) => Array.Exists(hw,
        id => String.Equals(id, hwid, StringComparison.OrdinalIgnoreCase)),
        ref ret, ref removeentries, ref rebootCount);
    }

    /// <summary>
    /// Removes every device entry, present or not, for which match(hardware IDs, compatible IDs)
    /// holds. Failures count in ret, removed entries in removeentries, reboots asked for in
    /// rebootCount.
    /// </summary>
    internal static void RemoveDevices(Func<string[], string[], bool> match, ref int ret,
      ref int removeentries, ref int rebootCount)
    {
      IntPtr devs = SetupApi.SetupDiGetClassDevs(IntPtr.Zero, null, IntPtr.Zero, SetupApi.DIGCF_ALLCLASSES);
      if (devs == SetupApi.INVALID_HANDLE_VALUE)
      {
        ret++;
        Log.Write(">>> SetupDiGetClassDevs -> 0x{0}", Marshal.GetLastWin32Error().ToString("X"));
        return;
      }
      SetupApi.SP_DEVINFO_DATA dev = new SetupApi.SP_DEVINFO_DATA();
      dev.cbSize = (uint)Marshal.SizeOf(dev);
      for (uint i = 0; SetupApi.SetupDiEnumDeviceInfo(devs, i, ref dev); i++)
      {
        string[] hw = GetIds(devs, ref dev, SetupApi.SPDRP_HARDWAREID);
        if (!match(hw, GetIds(devs, ref dev, SetupApi.SPDRP_COMPATIBLEIDS)))
          continue;
        if (!SetupApi.SetupDiRemoveDevice(devs, ref dev))
        {
          ret++;
          Log.Write(">>> SetupDiRemoveDevice ({0}) -> 0x{1}", String.Join(";", hw),
            Marshal.GetLastWin32Error().ToString("X"));
          continue;
        }
        removeentries++;
        Log.Write("    Removed {0}", String.Join(";", hw));
        SetupApi.SP_DEVINSTALL_PARAMS param = new SetupApi.SP_DEVINSTALL_PARAMS();
        param.cbSize = (uint)Marshal.SizeOf(param);
        if (SetupApi.SetupDiGetDeviceInstallParams(devs, ref dev, ref param)
          && (param.Flags & (SetupApi.DI_NEEDREBOOT | SetupApi.DI_NEEDRESTART)) != 0)
          rebootCount++;
      }
      SetupApi.SetupDiDestroyDeviceInfoList(devs);
    }

    private static string[] GetIds(IntPtr devs, ref SetupApi.SP_DEVINFO_DATA dev, uint property)
    {
      byte[] buffer = new byte[4096];
      uint type, size;
      if (!SetupApi.SetupDiGetDeviceRegistryProperty(devs, ref dev, property, out type, buffer,
        (uint)buffer.Length, out size))
        return new string[0];
      return Encoding.Unicode.GetString(buffer, 0, (int)size).Split(new char[] { '\0' },
        StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Creates a root-enumerated device with hardware ID hwid and installs the driver of infPath
    /// on it. Returns true when the driver was installed.
    /// </summary>
    internal static bool CreateParent(string infPath, string hwid, out bool needReboot)
    {
      needReboot = false;
      Guid classGuid;
      StringBuilder className = new StringBuilder(64);
      uint size;
      if (!Step(SetupApi.SetupDiGetINFClass(infPath, out classGuid, className, (uint)className.Capacity, out size),
        "SetupDiGetINFClass " + infPath))
        return false;
      IntPtr devs = SetupApi.SetupDiCreateDeviceInfoList(ref classGuid, IntPtr.Zero);
      if (!Step(devs != SetupApi.INVALID_HANDLE_VALUE, "SetupDiCreateDeviceInfoList " + className))
        return false;
      SetupApi.SP_DEVINFO_DATA dev = new SetupApi.SP_DEVINFO_DATA();
      dev.cbSize = (uint)Marshal.SizeOf(dev);
      byte[] ids = Encoding.Unicode.GetBytes(hwid + "\0\0");
      bool registered = Step(SetupApi.SetupDiCreateDeviceInfo(devs, className.ToString(), ref classGuid,
          null, IntPtr.Zero, SetupApi.DICD_GENERATE_ID, ref dev), "SetupDiCreateDeviceInfo")
        && Step(SetupApi.SetupDiSetDeviceRegistryProperty(devs, ref dev, SetupApi.SPDRP_HARDWAREID,
          ids, (uint)ids.Length), "SetupDiSetDeviceRegistryProperty " + hwid)
        && Step(SetupApi.SetupDiCallClassInstaller(SetupApi.DIF_REGISTERDEVICE, devs, ref dev),
          "SetupDiCallClassInstaller DIF_REGISTERDEVICE");
      SetupApi.SetupDiDestroyDeviceInfoList(devs);
      return registered && Step(SetupApi.UpdateDriverForPlugAndPlayDevices(IntPtr.Zero, hwid, infPath,
        SetupApi.INSTALLFLAG_FORCE, out needReboot), "UpdateDriverForPlugAndPlayDevices");
    }

    /// <summary>
    /// Logs one step of CreateParent with the Win32 error on failure; returns ok.
    /// </summary>
    private static bool Step(bool ok, string step)
    {
      if (ok)
        Log.Write("    {0}", step);
      else
        Log.Write(">>> {0} -> 0x{1}", step, Marshal.GetLastWin32Error().ToString("X"));
      return ok;
    }
  }
}
