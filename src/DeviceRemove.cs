using System;
using System.Windows.Forms;  //MessageBox

namespace Wdkdi
{
  /// <summary>
  /// Removes the device entries of a vendor, present or not, and its leftover usbflags keys.
  /// </summary>
  class DeviceRemove
  {
    private DeviceRemove() { }  //no class instances allowed

    private const string RNDIS = "Class_E0&SubClass_01&Prot_03";

    /// <summary>
    /// Returns a negative value when a removal or a key failed, otherwise 0. With gui set, the
    /// count removed is shown in a message box.
    /// </summary>
    internal static int DoRemove(bool gui, Options.RemoveEnum vendor, string vid)
    {
      int ret = 0, entries = 0, keys = 0, rebootCount = 0;

      //--------------------------------------
      // A removal after the install step adds to the same log.
      if ((Options.Order & Options.OrderEnum.DIFxInst) != 0) Options.LogAppend = true;
      Log.Open(WdkdiMain.cmdLine);
      //--------------------------------------

      // The vendors in the order they are removed; the last three are RNDIS devices only.
      Options.RemoveEnum[] flags = { Options.RemoveEnum.Huawei, Options.RemoveEnum.ZTE,
        Options.RemoveEnum.Option, Options.RemoveEnum.Novatel, Options.RemoveEnum.UseVid,
        Options.RemoveEnum.Rndis, Options.RemoveEnum.RndisHuawei, Options.RemoveEnum.RndisZte };
      string[] ids = { "VID_12D1", "VID_19D2", "VID_0AF0", "VID_1410", vid, String.Empty, "VID_12D1", "VID_19D2" };

      for (int v = 0; v < flags.Length; v++)
      {
        if ((vendor & flags[v]) == 0)
          continue;
        string id = ids[v];
        bool rndis = v >= 5;
        Log.Write("Remove {0} device entries {1}", flags[v], id);
        GalvorioFix.RemoveDevices((hw, compat) =>
          {
            string all = String.Join(";", hw) + ";" + String.Join(";", compat);
            return all.IndexOf(id, StringComparison.OrdinalIgnoreCase) >= 0 && (!rndis
              || all.IndexOf("RNDIS", StringComparison.OrdinalIgnoreCase) >= 0
              || all.IndexOf(RNDIS, StringComparison.OrdinalIgnoreCase) >= 0);
          }, ref ret, ref entries, ref rebootCount);
        if (!rndis)
          Utils.RegDelSubKey("SYSTEM\\CurrentControlSet\\Control\\usbflags", id.Substring(4),
            ref keys, ref ret);
      }

      Log.Write(String.Empty);
      Log.Write("Device entries removed: {0}, usbflags keys removed: {1}, errors: {2}, reboot needed: {3}",
        entries, keys, ret, rebootCount);
      Log.Close();

      if (gui)
        MessageBox.Show(entries + " device entries removed.", "Wdkdi - Device Remove",
          MessageBoxButtons.OK, MessageBoxIcon.Information);
      return ret == 0 ? 0 : -ret;
    }
  }
}
