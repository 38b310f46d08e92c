using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;  //MessageBox 

namespace Wdkdi
{
  /// <summary>
  /// Static-only front end over the driver-install library: collects INF files, applies the vbus
  /// parent workaround once, then runs one install, preinstall or uninstall per INF and tallies the
  /// results in an InfStat.
  /// </summary>
  class DIFxInst
  {
    //--------------------------------------------------------------------
    // DoInstall
    //--------------------------------------------------------------------

    private static DIFxApi.DIFLOGCALLBACK cb; // declared here to avoid garbage collection

    /// <summary>
    /// The private constructor keeps callers on the static members.
    /// </summary>
    private DIFxInst() { }  //no class instances allowed

    /// <summary>
    /// Evaluated once when the type initializes; InstallInfArray uses it to decide whether to try
    /// the system copy of DIFxAPI.dll first.
    /// </summary>
    private static Utils.Os os = Utils.GetOs();

    /// <summary>
    /// Returns 1 when at least one operation reported a reboot is needed, otherwise 0, including
    /// when no INF is found. With gui set, a message box is shown before returning.
    /// </summary>
    internal static int DoInstall(bool gui)
    {
      List<string> infList = new List<string>();
      InfStat infStat = new InfStat();

      //--------------------------------------
      Log.Open(WdkdiMain.cmdLine);
      //--------------------------------------

      Log.Write("Collect drivers in {0}", Options.DriverPath);
      // Errors while collecting are only logged, so a bad path ends up in the empty-list branch
      // below.
      DIFxInst.GetInfFileList(infList, Options.DriverPath);

      // The log must be closed on this early return too, because the normal close comes after the
      // stats.
      if (infList.Count == 0)
      {  // No driver found
        Log.Write(String.Empty);
        Log.Write(">>> No INF file found in {0}", Options.DriverPath);
        if (gui) MessageBox.Show("No INF file found in " + Options.DriverPath,
            "Wdkdi - DIFxAPI Installer", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        // Zero here means nothing was done, the same code as a run with no reboot.
        Log.Close(); return 0;
      }

      //--------------------------------------
      // INSTALL all INF files in infList...
      //--------------------------------------

      DIFxInst.InstallInfArray(infList, ref infStat);

      //--------------------------------------
      // Print Stats
      //--------------------------------------
      Log.Write("-------- {0}", DateTime.Now.ToString("HH:mm:ss.fff"));

      // The counters are filled in by InstallInfArray and PrintResult. infCount also counts empty
      // files and files whose size could not be read, so the other lines do not have to add up to
      // it.
      Log.Write(String.Empty);
      Log.Write("Stats");
      Log.Write("    INF files found:      {0}", infStat.infCount);
      Log.Write("    Sucessful installed:  {0}", infStat.successCount);
      Log.Write("    No matching device:   {0}", infStat.noInstCount);
      Log.Write("    Empty INF files:      {0}", infStat.emptyCount);
      Log.Write("    Exceptions:           {0}", infStat.exceptionCount);
      Log.Write("    Error:                {0}", infStat.errorCount);
      Log.Write("    Nr. of reboot needed: {0}", infStat.rebootCount);

      Log.Close();

      // InstallInfArray removes each INF from infList once it is handled, so a non-empty list here
      // means processing stopped early. That happens on an exception or when the library could not
      // be loaded.
      if (gui)
      {
        if (infList.Count != 0)
        {
          MessageBox.Show("Fatal errors in processing INF files.", "Wdkdi - DIFxAPI Installer",
            MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        else
        {
          // With a reboot count of 0 this reads "no reboot needed"; otherwise the text starts with
          // a space, as in " reboot needed".
          MessageBox.Show(infStat.infCount + " INF file(s) processed.\r\n" +
            (infStat.rebootCount == 0 ? "no" : String.Empty) + " reboot needed.",
            "Wdkdi - DIFxAPI Installer", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
      }

      // The exit value shows only whether a reboot is needed, not whether errors occurred.
      if (infStat.rebootCount > 0)
        return 1;
      else
        return 0;

    }  //DoInstall

    /// <summary>
    /// Fills infList and never clears it. If driverPath is an existing .inf file (any case), only
    /// that file is added; otherwise the path is searched as a directory tree for *.inf. Any
    /// exception caught below leaves the list as it was.
    /// </summary>
    private static void GetInfFileList(List<string> infList, string driverPath)
    {
      //Search all infs,  *.inf in driverPath .SubDir

      try
      {
        // FileInfo does not check that the path exists, so a directory path falls through to the
        // else branch.
        FileInfo fi = new FileInfo(driverPath);
        if (fi.Exists && String.Equals(fi.Extension, ".inf", StringComparison.OrdinalIgnoreCase))
        {  //  driverPath is single INF-file
          infList.Add(driverPath);
        }
        else
        {  // search for .inf files in Directory or SubDir
          // The search is recursive, so INF files in subfolders are processed as well.
          infList.AddRange(Directory.GetFiles(driverPath, "*.inf", SearchOption.AllDirectories));
        }
      }
      catch (UnauthorizedAccessException a) // The caller does not have the required permission.
      {
        Log.Write("The caller does not have the required permission.\n{0}", a.ToString());
      }
      catch (ArgumentNullException a) //path or searchpattern is null.
      {
        Log.Write("path or searchpattern is null.\n{0}", a.ToString());
      }
      catch (ArgumentException a) //path is a zero-length string, contains only white space, 
      //or contains one or more invalid characters as defined by
      //InvalidPathChars. -or- searchPattern does not contain a valid pattern.
      {
        Log.Write("path is a zero-length string, contains only white space, or contains one "
          + "or more invalid characters as defined by InvalidPathChars. -or- searchPattern "
          + "does not contain a valid pattern.\n{0}", a.ToString());
      }
      catch (PathTooLongException a) // The specified path, file name, or both exceed the 
      // system-defined maximum length. For example, on Windows-based platforms, paths must be
      //less than 248 characters and file names must be less than 260 characters.
      {
        Log.Write("The specified path, file name, or both exceed the system-defined "
          +"maximum length. For example, on Windows-based platforms, paths must be less "
          +"than 248 characters and file names must be less than 260 characters.\n{0}", a.ToString());
      }
      catch (DirectoryNotFoundException) // The specified path is invalid, 
      // for example, it is on an unmapped drive.
      {
        // Only the path is logged here, not the exception text.
        Log.Write("    Directory \"{0}\" not found.", driverPath);
      }
      catch (IOException a) // path is a file name.
      {
        // IOException is caught after its subclasses PathTooLong and DirectoryNotFound. C#
        // requires that order, or those two catches could never be reached.
        Log.Write("path is a file name.\n{0}", a.ToString());
      }

    }  //GetInfFileList

    //--------------------------------------------------------------------
    // InstallInfArray
    //--------------------------------------------------------------------
    private static bool InstallInfArray(List<string> infList, ref InfStat infStat)
    {
      // Returns false if the library or one of its four entry points cannot be resolved, or if a
      // call throws. Either way, the entries still in infList were not processed.
      IntPtr hModule = IntPtr.Zero;
      string dllPath = String.Empty;

      // On Win7 and later the DLL from the system directory is tried first. On earlier systems, or
      // if that load fails, the copy beside the executable is used.
      if (os == Utils.Os.Win7 || os == Utils.Os.Win8 || os == Utils.Os.aboveWin8)
      {  // win7-32Bit:      DIFxAPI.dll	6.1.7600.16385 z       in c:\Windows\SysWOW64\DIxAPI.dll 
        // win7-64Bit:      DIFxAPI.dll	6.1.7601.17514 z       in c:\Windows\system32\DIxAPI.dll 
        // win7-64Bit/x86:  DIFxAPI.dll	6.1.7600.16385 z       in c:\Windows\SysWOW64\DIxAPI.dll 
        // win8-64Bit:      DIFxAPI.dll	6.2.9200.16384         in c:\Windows\system32\DIFxAPI.dll
        // win8-64Bit/x86:  DIFxAPI.dll	6.2.9200.16384 y       in c:\Windows\SysWOW64\DIFxAPI.dll   
        dllPath = Environment.SystemDirectory + @"\DIFxAPI.dll";
        hModule = DIFxApi.LoadLibrary(dllPath);
      }

      // dllPath is overwritten here, so the failure log below names only the last path tried.
      if (hModule == IntPtr.Zero)
      {  // DIFxAPI.dll not load -> in srcDir
        string srcDir = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
        dllPath = srcDir + @"\DIFxAPI.dll";
        hModule = DIFxApi.LoadLibrary(dllPath);   // DIFxAPI.dll  in wdki development folder
      }

      if (hModule == IntPtr.Zero)
      {
        // GetLastWin32Error reflects LoadLibrary only if the DIFxApi import sets SetLastError.
        Log.Write(">>> Failed to load {0}, error 0x{1}",
          dllPath, Marshal.GetLastWin32Error().ToString("X"));
        return false;
      }

      Log.Write("DIFxAPI.dll: {0}", dllPath);

      // The wide-character entry points are bound by name through GetProcAddress. Nothing is
      // imported statically, so the DLL location can be chosen at run time.
      IntPtr ptrDriverPackageInstall =
        DIFxApi.GetProcAddress(hModule, "DriverPackageInstallW");
      IntPtr ptrDriverPackagePreinstall =
        DIFxApi.GetProcAddress(hModule, "DriverPackagePreinstallW");
      IntPtr ptrDriverPackageUninstall =
        DIFxApi.GetProcAddress(hModule, "DriverPackageUninstallW");
      IntPtr ptrSetDifxLogCallback =
        DIFxApi.GetProcAddress(hModule, "SetDifxLogCallbackW");

      // All four functions are required; a missing one stops the run before any INF is touched.
      if ((ptrDriverPackageInstall == IntPtr.Zero)
        || (ptrDriverPackagePreinstall == IntPtr.Zero)
        || (ptrDriverPackageUninstall == IntPtr.Zero)
        || (ptrSetDifxLogCallback == IntPtr.Zero))
      {
        Log.Write(">>> failed to get proc address {0}/{1}/{2}/{3}",
          ptrDriverPackageInstall, ptrDriverPackagePreinstall,
          ptrDriverPackageUninstall, ptrSetDifxLogCallback);
        return false;
      }

      // DIFxAPI function delegates
      DIFxApi.DriverPackageInstall difxDpInstall =
        (DIFxApi.DriverPackageInstall)Marshal.GetDelegateForFunctionPointer(
        ptrDriverPackageInstall, typeof(DIFxApi.DriverPackageInstall));

      DIFxApi.DriverPackagePreinstall difxDpPreinstall =
        (DIFxApi.DriverPackagePreinstall)Marshal.GetDelegateForFunctionPointer(
        ptrDriverPackagePreinstall, typeof(DIFxApi.DriverPackagePreinstall));

      DIFxApi.DriverPackageUninstall difxDpUninstall =
        (DIFxApi.DriverPackageUninstall)Marshal.GetDelegateForFunctionPointer(
        ptrDriverPackageUninstall, typeof(DIFxApi.DriverPackageUninstall));

      DIFxApi.SetDifxLogCallback difxSetDifxLogCallback =
        (DIFxApi.SetDifxLogCallback)Marshal.GetDelegateForFunctionPointer(
        ptrSetDifxLogCallback, typeof(DIFxApi.SetDifxLogCallback));

      // Log Callback
      cb = new DIFxApi.DIFLOGCALLBACK(DIFLogCallbackFunc);
      // The callback must stay registered for every DIFxAPI call below. It is held in the static
      // field cb so the garbage collector cannot collect the delegate while native code still
      // calls it.
      difxSetDifxLogCallback(cb, IntPtr.Zero);

      //--------------------------------------
      // Galvorio end user special: create Parent 
      //--------------------------------------
      DateTime start;
      // Only the first INF whose path contains ew_jubusenum.inf (any case) is used, so the
      // workaround runs at most once per run, before any INF is processed.
      string busEnumInfPath = null;
      // we have to Fix once: possibly silent or non-silent mode
      foreach (string inf in infList)
      {
        if (inf.ToLower().Contains("ew_jubusenum.inf"))
        {
          busEnumInfPath = inf; break;
        }
      }

      if (busEnumInfPath != null)
      {
        // Install and preinstall both remove and then recreate the parent. Uninstall only removes
        // it, and only when DifxFlags holds DRIVER_PACKAGE_DELETE_FILES.
        if (Options.DifxFunction == 'i' || Options.DifxFunction == 'p')
        {
          start = DateTime.Now;
          Log.Write("");
          Log.Write("Fix for {0}, {1}", busEnumInfPath, "vdf_enum_vbus");

          //remove Parent of USB-Driver in Install mode
          int ret = 0;
          int removeentries = 0;
          // RemoveParent increases the reboot count directly through the ref parameter.
          GalvorioFix.RemoveParent("vdf_enum_vbus", ref ret, ref removeentries, ref infStat.rebootCount);

          //create Parent of USB-Driver in Install mode
          bool created = false; bool boolneedReboot = false;
          int attempts = 0;
          // Up to 5 attempts with a 2 s pause after each failure, so a run that keeps failing adds
          // about 10 s. The loop ends on the first success.
          while (!created && (attempts++ < 5))
          {
            created = GalvorioFix.CreateParent(busEnumInfPath,
              "vdf_enum_vbus",
              out boolneedReboot);
            if (!created)
              System.Threading.Thread.Sleep(2000);
          }
          TimeSpan duration = DateTime.Now.Subtract(start);
          Log.Write("    Fix (CreateParent) returns {0}, NeedReboot={1}, Duration={2}",
            created, boolneedReboot, duration);
          // Whether CreateParent succeeds or not is only logged; the install continues anyway.
          if (boolneedReboot)
            infStat.rebootCount++;
        }
        else if ((Options.DifxFunction == 'u' || Options.DifxFunction == 'd')
          && (Options.DifxFlags & DIFxApi.DRIVER_PACKAGE_DELETE_FILES) != 0)
        {
          start = DateTime.Now;
          Log.Write("");
          Log.Write("Fix for {0}, {1}", busEnumInfPath, "vdf_enum_vbus");

          //remove Parent of USB-Driver in Uninstall mode
          int ret = 0;
          int removeentries = 0;
          GalvorioFix.RemoveParent("vdf_enum_vbus", ref ret, ref removeentries, ref infStat.rebootCount);
          TimeSpan duration = DateTime.Now.Subtract(start);
          Log.Write("    Fix (RemoveParent) Duration={0}", duration);
        } //end
      } //busEnumInfPath
      //--------------------------------------
      //end Galvorio fix
      //--------------------------------------

      do
      {
        // This loop always takes the head of the list and removes it once handled, so the list
        // shrinks to empty. Because the do-while tests afterward, the list must not be empty on
        // entry, which DoInstall ensures.
        string inf = infList[0];
        infStat.infCount++;
        bool needReboot = false;

        start = DateTime.Now;

        Log.Write(String.Empty);
        Log.Write("------- {0}", start.ToString("HH:mm:ss.fff"));

        try
        {
          FileInfo fi = new FileInfo(inf);
          // A zero-length INF is counted as empty and skipped without calling DIFxAPI.
          if (fi.Length == 0)
          {  // INF file zero length
            Log.Write("File is empty, ignored: {0}", inf);
            infStat.emptyCount++;
            infList.RemoveAt(0);   // processed: remove
            continue;
          }
        }
        catch (Exception a)
        {
          // A file whose size cannot be read is logged and skipped without being counted as an
          // error or an exception.
          Log.Write(a.ToString());
          infList.RemoveAt(0);   // processed: remove
          continue;
        }

        //=================================
        // call DIFxAPI function
        //=================================
        try
        {
          UInt32 installResult = 0;

          // An unknown DifxFunction letter calls nothing and does not change the stats, but the
          // INF is still removed and counted in infCount.
          if (Options.DifxFunction == 'i')
          {  // install INF
            Log.Write("DriverPackageInstall ({0}, 0x{1})", inf, Options.DifxFlags.ToString("X"));
            installResult = difxDpInstall(inf, Options.DifxFlags, IntPtr.Zero, out needReboot);
            TimeSpan duration = DateTime.Now.Subtract(start);
            Log.Write("    DriverPackageInstall returns 0x{0}, NeedReboot={1}, Duration={2}",
              installResult.ToString("X"), needReboot, duration);
            if (needReboot)
              infStat.rebootCount += 1;
            PrintResult(installResult, infStat);
          }
          else if (Options.DifxFunction == 'p')
          { // preinstall INF only
            Log.Write("DriverPackagePreinstall ({0}, 0x{1})", inf, Options.DifxFlags.ToString("X"));
            // Preinstall has no reboot output, so it never adds to rebootCount.
            installResult = difxDpPreinstall(inf, Options.DifxFlags);
            TimeSpan duration = DateTime.Now.Subtract(start);
            Log.Write("    DriverPackagePreinstall returns 0x{0}, Duration={1}",
              installResult.ToString("X"), duration);
            PrintResult(installResult, infStat);
          }
          else if (Options.DifxFunction == 'd' || Options.DifxFunction == 'u')
          { // remove (uninstall) INF
            Log.Write("DriverPackageUninstall ({0}, 0x{1})", inf, Options.DifxFlags.ToString("X"));
            installResult = difxDpUninstall(inf, Options.DifxFlags, IntPtr.Zero, out needReboot);
            TimeSpan duration = DateTime.Now.Subtract(start);
            Log.Write("    DriverPackageUninstall returns 0x{0}, NeedReboot={1}, Duration={2}",
              installResult.ToString("X"), needReboot, duration);
            if (needReboot)
              infStat.rebootCount += 1;
            PrintResult(installResult, infStat);
          }
          // The entry is removed only after a call returns without throwing. If a call throws, the
          // INF stays at the head of the list, which DoInstall then reports as a fatal error.
          infList.RemoveAt(0);   // processed: remove
        }

        catch (Exception a)  // for debug
        {
          // The whole InnerException chain is logged, and processing stops at the first exception.
          Log.Write(a.ToString());
          a = a.InnerException;
          while (a != null)
          {
            Log.Write(a.ToString());
            a = a.InnerException;
          }
          infStat.exceptionCount++;
          return false;
        }
      } while (infList.Count != 0);  //outer loop

      return true;

    }  //InstallInfArray

    //---------------------------------------
    // PrintResult
    //---------------------------------------
    private static void PrintResult(UInt32 installResult, InfStat infStat)
    {
      // Counts each result in exactly one bucket: 0 counts as a success, ERROR_NO_SUCH_DEVINST as
      // no matching device, and every other code, known or not, as an error.
      switch (installResult)
      {
        case DIFxApi.ERROR_SUCCESS:
          Log.Write("    SUCCESS(0)");
          infStat.successCount++;
          return;

        case DIFxApi.ERROR_INVALID_FUNCTION:  // The driver package is not for a PnP function driver.
          Log.Write(">>> ERROR_INVALID_FUNCTION(0x{0}): The driver package is not for a " +
            "PnP function driver.", installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_FILE_NOT_FOUND: // The INF file that was specified by DriverPackageInfPath was not found.
          Log.Write(">>> ERROR_FILE_NOT_FOUND(0x{0}): The INF file that was specified by " +
            "DriverPackageInfPath was not found.", installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_MISSING_FILE: // DriverPackagePreinstall did not preinstall the driver package because files that are referenced by the INF file could not be found.
          Log.Write(">>> ERROR_MISSING_FILE(0x{0}): DriverPackagePreinstall did not " +
            "preinstall the driver package because files that are referenced by " +
            "the INF file could not be found.", installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_INVALID_CATALOG_DATA: // The catalog file for the specified driver package is not valid or was not found.
          Log.Write(">>> ERROR_INVALID_CATALOG_DATA(0x{0}): The catalog file for the " +
            "specified driver package is not valid or was not found.",
            installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_ACCESS_DENIED:  // A caller of DriverPackageInstall must be a member of the Administrators group to install a driver package.
          Log.Write(">>> ERROR_ACCESS_DENIED(0x{0}): A caller of DriverPackageInstall must be " +
            "a member of the Administrators group to install a driver package.",
            installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_BAD_ENVIRONMENT:  // The current Microsoft Windows version does not support this operation.
          Log.Write(">>> ERROR_BAD_ENVIRONMENT(0x{0}): The current Microsoft Windows version " +
            "does not support this operation.", installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_OUTOFMEMORY:  // Available system memory was insufficient to perform the operation.  
          Log.Write(">>> ERROR_OUTOFMEMORY(0x{0}): Available system memory was insufficient to " +
            "perform the operation.", installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_SHARING_VIOLATION: // A component of the driver package in the driver store is locked by a thread or process.
          Log.Write(">>> ERROR_SHARING_VIOLATION(0x{0}): A component of the driver package in the driver " +
            "store is locked by a thread or process. This error can occur if " +
            "a process or thread, other than the thread or process of the caller, " +
            "is currently accessing the same driver package as the caller.", installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_CANNOT_MAKE:  // DriverPackagePreinstall did not preinstall the driver package.
          Log.Write(">>> ERROR_CANNOT_MAKE(0x{0}): DriverPackagePreinstall did not preinstall " +
            "the driver package.", installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_INVALID_NAME:  // The specified INF file path is not valid. 
          Log.Write(">>> ERROR_INVALID_NAME(0x{0}): The specified INF file path is not " +
            "valid. ", installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_DRIVER_STORE_ADD_FAILED:  // A problem was encountered while attempting to add the driver to the store.
          Log.Write(">>> ERROR_DRIVER_STORE_ADD_FAILED(0x{0}): A problem was encountered while " +
            "attempting to add the driver to the store.", installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_INVALID_PARAMETER:  // A supplied parameter is not valid. 
          Log.Write(">>> ERROR_INVALID_PARAMETER(0x{0}): A supplied parameter is not valid.",
            installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_INSTALL_FAILURE:  // The installation failed.
          Log.Write(">>> ERROR_INSTALL_FAILURE(0x{0}): The installation failed.",
            installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_UNSUPPORTED_TYPE:  // The driver package type is not supported.
          Log.Write(">>> ERROR_UNSUPPORTED_TYPE(0x{0}): The driver package type is not supported.",
            installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_CANT_ACCESS_FILE:  // The specified INF file is in the system INF file directory.
          Log.Write(">>> ERROR_CANT_ACCESS_FILE(0x{0}): DriverPackageInstall could not preinstall the " +
            "driver package because the specified INF file is in the system INF file directory. ",
            installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_ALREADY_EXISTS:  // The driver package is already preinstalled and was not preinstalled again.
          Log.Write(">>> ERROR_ALREADY_EXISTS(0x{0}): The driver package is already preinstalled " +
            "and was not preinstalled again.", installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_DEPENDENT_APPLICATIONS_EXIST:  // DriverPackageUninstall removed an association between the driver package and the specified application but the function did not uninstall the driver package because other applications are associated with the driver package.
          Log.Write(">>> ERROR_DEPENDENT_APPLICATIONS_EXIST(0x{0}): DriverPackageUninstall removed " +
            "an association between the driver package and the specified application but " +
            "the function did not uninstall the driver package because other applications are " +
            "associated with the driver package.", installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_NO_DEVICE_ID:  // The driver package specifies no supported hardware or compatible identifier.
          Log.Write(">>> ERROR_NO_DEVICE_ID(0x{0}): The driver package does not specify a hardware " +
            "identifier or compatible identifier that is supported by the current platform.",
            installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_DRIVER_PACKAGE_NOT_IN_STORE:  // No corresponding INF file in the driver store.
          Log.Write(">>> ERROR_DRIVER_PACKAGE_NOT_IN_STORE(0x{0}): There is no INF file in the driver " +
            "store that corresponds to the INF file that was specified by DriverPackageInfPath.",
            installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_NO_MORE_ITEMS:
          //The specified driver package was not installed for matching devices because the driver packages already installed for the matching devices are a better match for the devices than the specified driver package.
          Log.Write(">>> ERROR_NO_MORE_ITEMS(0x{0}): The specified driver package was not installed for " +
            "matching devices because the driver packages already installed for the matching " +
            "devices are a better match for the devices than the specified driver package.",
            installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_FILENAME_EXCED_RANGE: // The INF file path, in characters, that was specified by DriverPackageInfPath is greater than the maximum supported path length. For more information about path length, see Specifying a Driver Package INF File Path.
          Log.Write(">>> ERROR_FILENAME_EXCED_RANGE(0x{0}): TThe INF file path, in characters, that was " +
            "specified by DriverPackageInfPath is greater than the maximum supported path length. " +
            "For more information about path length, see Specifying a Driver Package INF File " +
            "Path.", installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_DRIVER_NONNATIVE:  // The service binary is not compatible with the platform.
          Log.Write(">>> ERROR_DRIVER_NONNATIVE(0x{0}): Solution: Ensure that the service binary is " +
            "compatible with the platform (such as NTAMD64) on which your machine is running.",
            installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_IN_WOW64:
          // The 32-bit version DIFxAPI does not work on Win64 systems. A 64-bit version of DIFxAPI is required.
          Log.Write(">>> ERROR_IN_WOW64(0x{0}): The 32-bit version DIFxAPI does not work on Win64 " +
            "systems. A 64-bit version of DIFxAPI is required.", installResult.ToString("X"));
          break;

        case DIFxApi.TRUST_E_NOSIGNATURE:  // no driver package is signed
          Log.Write(">>> TRUST_E_NOSIGNATURE(0x{0}): The driver package is not signed.",
            installResult.ToString("X"));
          break;

        case DIFxApi.CERT_E_EXPIRED:  // The signing certificate is expired.
          Log.Write(">>> CERT_E_EXPIRED(0x{0}): The signing certificate is expired.",
            installResult.ToString("X"));
          break;

        case DIFxApi.CERT_E_UNTRUSTEDROOT:  // The catalog file has an Authenticode signature whose certificate chain terminates in a root certificate that is not trusted.
          Log.Write(">>> CERT_E_UNTRUSTEDROOT(0x{0}): The catalog file has an Authenticode " +
            "signature whose certificate chain terminates in a root certificate that is " +
            "not trusted.", installResult.ToString("X"));
          break;

        case DIFxApi.CERT_E_WRONG_USAGE:  // The certificate for the driver package is not valid for the requested usage. If the driver package does not have a valid WHQL signature, DriverPackageInstall returns this error if, in response to a driver signing dialog box, the user chose not to install a driver package, or if the caller specified the DRIVER_PACKAGE_SILENT flag.
          Log.Write(">>> CERT_E_WRONG_USAGE(0x{0}): The certificate for the driver package is not valid " +
            "for the requested usage. If the driver package does not have a valid WHQL signature, " +
            "DriverPackageInstall returns this error if, in response to a driver signing dialog box, " +
            "the user chose not to install a driver package, or if the caller specified the " +
            "DRIVER_PACKAGE_SILENT flag.", installResult.ToString("X"));
          break;

        case DIFxApi.CRYPT_E_FILE_ERROR:  // The catalog file for the specified driver package was not found; or possibly, some other error occurred when DriverPackageInstall attempted to verify the driver package signature.
          Log.Write(">>> CRYPT_E_FILE_ERROR(0x{0}): The catalog file for the specified driver package was " +
            "not found; or possibly, some other error occurred when DriverPackageInstall attempted to verify " +
            "the driver package signature.", installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_NO_AUTHENTICODE_CATALOG:  // A file could not be verified because it does not have an associated catalog signed via Authenticode(tm).
          Log.Write(">>> ERROR_NO_AUTHENTICODE_CATALOG(0x{0}): A file could not be verified because " +
            "it does not have an associated catalog signed via Authenticode(tm).", installResult.ToString("X"));
          break;

        case DIFxApi.ERROR_SIGNATURE_OSATTRIBUTE_MISMATCH:  // The signing certificate is not valid for the current Windows version or it is expired.
          Log.Write(">>> ERROR_SIGNATURE_OSATTRIBUTE_MISMATCH(0x{0}): The signing certificate is not " +
            "valid for the current Windows version or it is expired.", installResult.ToString("X"));
          break;

        // No matching device is logged with "---" instead of ">>>" and is not counted as an error.
        case DIFxApi.ERROR_NO_SUCH_DEVINST: // no matching device
          Log.Write("--- ERROR_NO_SUCH_DEVINST(0x{0}): The driver package was not installed on any " +
            "device because there are no matching devices in the device tree.", installResult.ToString("X"));
          infStat.noInstCount++;
          return;

        default:
          Log.Write(">>> default case(0x{0}): undefined return code.", installResult.ToString("X"));
          break;
      }
      // Reached by every case that breaks, including the default case.
      infStat.errorCount++;
    }  //PrintResult

    //---------------------------------------
    // Callback function
    //---------------------------------------
    private static void DIFLogCallbackFunc(DIFxApi.DIFXAPI_LOG EventType, UInt32 ErrorCode,
    String EventDescription, IntPtr CallbackContext)
    {
      // Called by DIFxAPI during the install calls, so it only writes to the log and does not
      // touch the stats.
      switch (EventType)
      {
        case DIFxApi.DIFXAPI_LOG.DIFXAPI_SUCCESS:
          Log.Write("    --- SUCCESS: {0}, ErrorCode=0x{1}", EventDescription, ErrorCode.ToString("X"));
          break;

        case DIFxApi.DIFXAPI_LOG.DIFXAPI_INFO:
          Log.Write("    --- INFO:    {0}, ErrorCode=0x{1}", EventDescription, ErrorCode.ToString("X"));
          break;

        case DIFxApi.DIFXAPI_LOG.DIFXAPI_WARNING:
          Log.Write("    --- WARNING: {0}, ErrorCode=0x{1}", EventDescription, ErrorCode.ToString("X"));
          break;

        case DIFxApi.DIFXAPI_LOG.DIFXAPI_ERROR:
          // No matching device is logged with "---" here, the same mild marker PrintResult uses.
          if (ErrorCode == DIFxApi.ERROR_NO_SUCH_DEVINST)
            Log.Write("    --- ERROR:   {0}, ErrorCode=0x{1}", EventDescription, ErrorCode.ToString("X"));
          else
            Log.Write("    >>> ERROR:   {0}, ErrorCode=0x{1}", EventDescription, ErrorCode.ToString("X"));
          break;

        default:
          Log.Write("    >>> DIFLogCallbackFunc default, EventType={0}, {1}, ErrorCode=0x{2}",
            EventType, EventDescription, ErrorCode.ToString("X"));
          break;
      }
    }  //DIFLogCallbackFunc

  }  //class  DIFxInst
}  //namespace
