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

      object[,] vendors = {
        { Options.RemoveEnum.Huawei, "VID_12D1", false }, { Options.RemoveEnum.ZTE, "VID_19D2", false },
        { Options.RemoveEnum.Option, "VID_0AF0", false }, { Options.RemoveEnum.Novatel, "VID_1410", false },
        { Options.RemoveEnum.UseVid, vid, false }, { Options.RemoveEnum.Rndis, String.Empty, true },
        { Options.RemoveEnum.RndisHuawei, "VID_12D1", true }, { Options.RemoveEnum.RndisZte, "VID_19D2", true } };

      for (int v = 0; v < vendors.GetLength(0); v++)
      {
        if ((vendor & (Options.RemoveEnum)vendors[v, 0]) == 0)
          continue;
        string id = (string)vendors[v, 1];
        bool rndis = (bool)vendors[v, 2];
        Log.Write("Remove {0} device entries {1}", vendors[v, 0], id);
        GalvorioFix.RemoveDevices((hw, compat) =>
          {
            string ids = String.Join(";", hw) + ";" + String.Join(";", compat);
            return ids.IndexOf(id, StringComparison.OrdinalIgnoreCase) >= 0 && (!rndis
              || ids.IndexOf("RNDIS", StringComparison.OrdinalIgnoreCase) >= 0
              || ids.IndexOf(RNDIS, StringComparison.OrdinalIgnoreCase) >= 0);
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
