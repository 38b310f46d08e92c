namespace Wdkdi
{
  /// <summary>
  /// Device Manager's "Scan for hardware changes".
  /// </summary>
  class DeviceReenumerate
  {
    private DeviceReenumerate() { }  //no class instances allowed

    /// <summary>
    /// Re-enumerates the root device node; returns 0 on success, else the CfgMgr code.
    /// </summary>
    internal static int ScanForHardwareChanges()
    {
      uint devInst;
      // The rescan follows an install or removal step and adds to its log.
      Options.LogAppend = true;
      Log.Open(WdkdiMain.cmdLine);
      int cr = SetupApi.CM_Locate_DevNode(out devInst, null, SetupApi.CM_LOCATE_DEVNODE_NORMAL);
      if (cr == SetupApi.CR_SUCCESS)
        cr = SetupApi.CM_Reenumerate_DevNode(devInst, 0);
      Log.Write("Scan for hardware changes returns {0}", cr);
      Log.Close();
      return cr;
    }
  }
}
