/*
 * Installs, preinstalls or uninstalls every driver package INF found under a path by loading
 * DIFxAPI at run time and calling its DriverPackage functions through delegates, writing a log to
 * a file or to the console. Main parses the switches, detects the OS family, collects INF paths
 * into one list and passes that list to InstallInfArray, which works through it from the head and
 * tallies each outcome through PrintResult. If a native call throws, the failing entry stays at
 * the head of the list, a minidump is attempted, and InstallViaChildProcess relaunches this
 * executable once per remaining INF with -C, collecting each child's console output and exit code.
 * The static writer sw is shared by every logging call and falls back to the console while it is
 * null, so anything logged before it is opened or after LogClose goes to stdout.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Wdkdi
{   
    /// <summary>
    /// Everything is static because Main, the install loop and the native logging callback share
    /// one log writer, one OS value and one callback delegate.
    /// </summary>
    class wdkdi
    {
        /// <summary>
        /// Coarse OS families that choose where DIFxAPI is loaded from and which SMSI subdirectory
        /// is searched; Unknown remains for non-NT platforms and NT versions below 5.
        /// </summary>
        enum Os
        {
            Unknown = 0,
            W2k,
            XP,
            Vista,
            Win7,
            aboveWin7
        };

        /// <summary>
        /// Log destination; while null, LogWrite and LogWriteLine print to the console, which is
        /// how a child process passes its log to the parent through redirected stdout.
        /// </summary>
        static StreamWriter sw          = null;
        /// <summary>
        /// Based on the pointer size of the running process, so a 32-bit process on 64-bit Windows
        /// counts as 32-bit; it selects DIFxAPI.dll versus DIFxAPI64.dll and the 32Bit or 64Bit
        /// SMSI folder.
        /// </summary>
        static bool         is32Bit     = System.IntPtr.Size == 4;
        /// <summary>
        /// Set once by GetOs in Main before any INF collection or DIFxAPI loading, both of which
        /// branch on it.
        /// </summary>
        static Os           os          = Os.Unknown;
        /// <summary>
        /// Keeps the delegate handed to SetDifxLogCallbackW referenced for the rest of the run; a
        /// delegate passed to native code as a function pointer must stay reachable, or the garbage
        /// collector may reclaim it while DIFxAPI still calls it.
        /// </summary>
        static UnsafeNativeMethods.DIFLOGCALLBACK logCallback = null;

        // Parameters:
        //      -d  driver directory, mandatory
        //      -o  log file, optional
        static int Main(string[] args)
        {
            // -----
            // init
            string driverPath = null;
            string logfilePath = null;
            bool isExtendedPath = false;
            bool okayToDisplayConsole = false;
            bool isChildProcess = false;
            int parmErrCount = 0;       // non-zero value, display help
            // Counts recognized switches except -C and -D; zero after parsing selects the
            // two-positional-argument form even when -C or -D were given.
            int setCount = 0;
            bool appendLogfile = false;
            char a;
            List<string> infList = new List<string>();  // list with pathnames of inf files to be installed
            InstallOptions instOption = new InstallOptions();
            // Counters filled by InstallInfArray, PrintResult and InstallViaChildProcess and
            // printed as the final statistics.
            InfStat instResult = new InfStat();

            // -------------
            // parse options
            XGetoptCS.XGetopt g = new XGetoptCS.XGetopt();

            // Getopt returns (char)0 when no more switches remain; in the option string a letter
            // followed by ':' (d, m, o) takes the next argument, which is read from Optarg.
            while ((a = g.Getopt(args.Length, args, "CDad:efm:o:prsu")) != (char)0)
            {
                setCount++;
                switch (a)
                {
                    case 'a':
                        appendLogfile = true;
                        break;
                    case 'C':
                        isChildProcess = true;
                        // -C and -D are taken back out of setCount so that they alone do not count
                        // as options; -C marks a process started by InstallViaChildProcess.
                        setCount--;
                        break;
                    case 'D':
                        okayToDisplayConsole = true;
                        setCount--;
                        break;
                    case 'd':
                        // A single .inf file is accepted here as well; GetInfFileList then adds
                        // just that file, which is how each child process is told what to install.
                        driverPath = g.Optarg;
                        break;
                    case 'e':
                        instOption.flags |= UnsafeNativeMethods.DRIVER_PACKAGE_DELETE_FILES;
                        break;
                    case 'f':
                        instOption.flags |= UnsafeNativeMethods.DRIVER_PACKAGE_FORCE;
                        break;
                    case 'm':
                        // Mode letters are matched case-insensitively, and both d and u select
                        // uninstall, stored as 'd'; any other value is a parameter error that ends
                        // in the help text.
                        if (g.Optarg == "i" || g.Optarg == "I")
                            instOption.mode = 'i';
                        else if (g.Optarg == "p" || g.Optarg == "P")
                            instOption.mode = 'p';
                        else if (g.Optarg == "d" || g.Optarg == "D" || g.Optarg == "u" || g.Optarg == "U")
                            instOption.mode = 'd';
                        else
                        {
                            Console.WriteLine(">>> mode " + g.Optarg + "invalid.");
                            parmErrCount++;
                        }
                        break;
                    case 'o':
                        logfilePath = g.Optarg;
                        break;
                    case 'p':
                        instOption.flags |= UnsafeNativeMethods.DRIVER_PACKAGE_ONLY_IF_DEVICE_PRESENT;
                        break;
                    case 'r':
                        instOption.flags |= UnsafeNativeMethods.DRIVER_PACKAGE_REPAIR;
                        break;
                    case 's':
                        instOption.flags |= UnsafeNativeMethods.DRIVER_PACKAGE_SILENT;
                        break;
                    case 'u':
                        instOption.flags |= UnsafeNativeMethods.DRIVER_PACKAGE_LEGACY_MODE;
                        break;
                    default:
                        // Any character not handled above counts as a parameter error.
                        parmErrCount++;
                        break;
                }
            }

            // no options given, expect log file and driver directory as plain arguments
            if (setCount == 0)
            {
                // Optind is the index of the first argument after the switches; example: wdkdi
                // log.txt drivers gives Optind 0, so args[0] is the log file and args[1] the
                // driver root, and the SMSI subdirectory walk is used instead of a plain recursive
                // search.
                if (args.Length - g.Optind < 2)
                    parmErrCount++; // less than two pathnames left

                else    // ok, detected special case to treat all .inf files in subdirectories not according to PC architecture
                {
                    isExtendedPath = true;
                    logfilePath = args[g.Optind];
                    driverPath = args[g.Optind + 1];
                }
            }
            // check for non-option command line parameters
            else if (g.Optarg != string.Empty)
            {
                // With switches present, a non-empty Optarg left after the loop is reported as a
                // non-option argument and counts as a parameter error.
                Console.WriteLine(">>> non-option arg '{0}'", g.Optarg);
                parmErrCount++;
            }

            // check for driver directory
            if (String.IsNullOrEmpty(driverPath))
            {
                // Checked for both forms, so a missing -d and an empty second positional argument
                // both lead to the help text.
                Console.WriteLine(">>> -d driver-directory missing");
                parmErrCount++;
            }

            // -------------
            //  parmErrCount non-zero, display help
            if (parmErrCount != 0)
            {
                // Usage errors print help and return 0, the same exit code as a run that installed
                // nothing.
                Console.WriteLine("wdkdi [options] -d driver-directory [-o logfile-path]");
                Console.WriteLine("   -a  append log file (default: no append)");
                Console.WriteLine("   -d  driver-directory, absolute path (mandatory)");
                Console.WriteLine("   -m  mode: i=Install (default), p=Preinstall, u=Uninstall");
                Console.WriteLine("   -o  logfile-path, absolute or relative path");
                Console.WriteLine("   -D  don't hide console window)");
                Console.WriteLine("  Install and Preinstall options:");
                Console.WriteLine("   -f  force install also the package is not a better match");
                Console.WriteLine("   -p  install only if device is present");
                Console.WriteLine("   -r  repair, re-installs the driver packages");
                Console.WriteLine("   -s  silent mode, suppresses the display of user dialog boxes");
                Console.WriteLine("   -u  legacy mode, install also unsigned packages");
                Console.WriteLine("  Uninstall options (-m u):");
                Console.WriteLine("   -e  erase the binary files from system");
                Console.WriteLine("   -f  force install also the package is not a better match");
                Console.WriteLine("   -s  silent mode, suppresses the display of user dialog boxes");

                Console.WriteLine("");
                // The dump hint matches WriteMiniDump, which looks for cdb.exe in the temp
                // directory.
                Console.WriteLine("To get a dump in case of an exception,");
                Console.WriteLine("please place the following files in %tmp%");
                Console.WriteLine("   cdb.exe, dbgeng.dll and dbghelp.dll");
                Console.WriteLine("");

                return 0;
            }

            // ---------------
            // okay to display
            if (okayToDisplayConsole == false)
            {
                // The console is hidden unless -D was given; InstallViaChildProcess always passes
                // -D, since the child already runs without a window and its output is redirected.
                IntPtr hConsoleWnd = UnsafeNativeMethods.GetConsoleWindow();
                UnsafeNativeMethods.ShowWindow(hConsoleWnd, UnsafeNativeMethods.SW_HIDE);
            }

            // ---------
            // open log
            if (!String.IsNullOrEmpty(logfilePath))
            {
                // The second argument chooses append (-a) over overwrite; AutoFlush makes every
                // LogWriteLine reach the file at once, so the log keeps its content if the process
                // dies inside a native driver call.
                sw = new StreamWriter(logfilePath, appendLogfile);
                sw.AutoFlush = true;
            }

            // ---------
            // determine OS to collect inf files in the appropriate subdirectories
            os = GetOs();
            // The header is written after GetOs so the detected OS family can be logged with the
            // timestamp and platform data.
            LogWriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // The raw arguments go on one indented line, so the log records exactly how this
            // process, including a child, was invoked.
            LogWrite("   ");
            foreach (string arg in args)
                LogWrite(" " + arg);
            LogWriteLine("");
            LogWriteLine("    Platform:    " + Environment.OSVersion.Platform.ToString());
            LogWriteLine("    ServicePack: " + Environment.OSVersion.ServicePack);
            LogWriteLine("    Version:     " + Environment.OSVersion.VersionString);
            LogWriteLine("    Type:        " + (is32Bit ? "32 Bit " : "64 Bit ") + os.ToString());
            LogWriteLine("");
            // The positional form walks the fixed SMSI layout; the -d form either takes the path
            // as one INF or searches it recursively.
            if (isExtendedPath == true)
                GetSmsiInfFileList(infList, driverPath);
            else
            {
                LogWriteLine("Collect drivers in " + driverPath);
                GetInfFileList(infList, driverPath);
            }

            // ---------
            // any inf?
            if (infList.Count == 0)
            {
                // Finding nothing to install is not treated as an error: the log is closed and the
                // exit code is 0.
                LogWriteLine("");
                LogWriteLine(">>> No INF file found in " + driverPath);
                LogWriteLine("exit");
                LogClose();
                return 0;
            }

            // ---------
            // install inf driver packages
            bool difxLoaded = true;

            // install in own process, except for a child process (-C) with more than one inf file;
            // a child process with one inf file starts no further child for it
            if (!isChildProcess || infList.Count == 1)
                difxLoaded = InstallInfArray(infList, instOption, ref instResult);
            // Children are started only when DIFxAPI loaded and the list still holds entries,
            // which happens after a thrown call in this process or when a child was given several
            // INFs. Example: a parent with 5 INFs whose 3rd throws leaves entries 3 to 5, each
            // then run in its own child; a child with one INF that throws spawns nothing further.
            if (difxLoaded == true && infList.Count != 0 && (!isChildProcess || infList.Count > 1))
                InstallViaChildProcess(infList, instOption, instResult);

            // ----
            // stat
            LogWriteLine("-------- " + DateTime.Now.ToString("HH:mm:ss.fff"));
            // After these statistics Main returns successCount as its exit code, which a parent
            // adds to its own count, or -1 when DIFxAPI or its exports could not be loaded.
            LogWriteLine("");
            LogWriteLine("Stats");
            LogWriteLine("    INF files found:      " + instResult.infCount);
            LogWriteLine("    Sucessful installed:  " + instResult.successCount);
            LogWriteLine("    No matching device:   " + instResult.noInstCount);
            LogWriteLine("    Exceptions:           " + instResult.exceptionCount);
            LogWriteLine("    Error:                " + instResult.errorCount);
            LogWriteLine("    Nr. of reboot needed: " + instResult.rebootCount);

            // close log
            LogClose();

            // finally return
            return (difxLoaded ? instResult.successCount : -1);
        }

        // -----------
        // log writing
        static void LogWrite(string text)
        {
            // object initialized ?
            if (sw == null)
                Console.Write(text);
            else
            {
                sw.Write(text);
                // Write does not end a line, so the writer is flushed explicitly; LogWriteLine
                // relies on the AutoFlush set in Main.
                sw.Flush();
            }
        }

        /// <summary>
        /// Same routing as LogWrite: the file when open, the console otherwise.
        /// </summary>
        static void LogWriteLine(string text)
        {
            // object initialized ?
            if (sw == null)
                Console.WriteLine(text);
            else
                sw.WriteLine(text);
        }

        /// <summary>
        /// Resets sw to null so any later logging falls back to the console instead of touching a
        /// closed writer; a second call does nothing.
        /// </summary>
        static void LogClose()
        {
            // opened ?
            if (sw != null)
            {
                sw.Close();
                sw = null;
            }
        }

        /// <summary>
        /// Maps Environment.OSVersion to an Os value: on Win32NT, 5.0 gives W2k, other 5.x XP, 6.0
        /// Vista, other 6.x Win7 and any major above 6 aboveWin7; everything else stays Unknown.
        /// Example: version 6.3 yields Win7.
        /// </summary>
        static Os GetOs()
        {
            Os result = Os.Unknown;
            OperatingSystem OSInfo = Environment.OSVersion;

            if (OSInfo.Platform == PlatformID.Win32NT)
            {
                if (OSInfo.Version.Major == 5)
                {
                    if (OSInfo.Version.Minor == 0)
                        result = Os.W2k;
                    else
                        result = Os.XP;
                }
                else if (OSInfo.Version.Major == 6)
                {
                    if (OSInfo.Version.Minor == 0)
                        result = Os.Vista;
                    else
                        result = Os.Win7;
                }
                else if (OSInfo.Version.Major > 6)
                    result = Os.aboveWin7;
            }

            return result;
        }

        /// <summary>
        /// Starts cdb.exe from the temp directory against this process's id to write a full dump
        /// there under the given name and quit, blocks until cdb exits, and only logs on any
        /// failure instead of throwing.
        /// </summary>
        static void WriteMiniDump(string fileName)
        {
            System.Diagnostics.Process p = null;

            try
            {
                // Semicolons and double quotes are replaced because the name is embedded in a
                // quoted cdb command, where a quote would end the -c argument and a semicolon
                // would start another debugger command.
                string fullPath = System.IO.Path.GetTempPath() + fileName.Replace(";", "_").Replace("\"", "_");
                string pathCDB = System.IO.Path.GetTempPath() + "cdb.exe";

                // Without cdb.exe no dump is attempted; a log line records why.
                if (File.Exists(pathCDB) == false)
                {
                    LogWriteLine("No dump, " + pathCDB + " missing");
                    return;
                }

                System.Diagnostics.Process curProc = System.Diagnostics.Process.GetCurrentProcess();

                System.Diagnostics.ProcessStartInfo procsi = new System.Diagnostics.ProcessStartInfo();
                procsi.FileName = pathCDB;
                // -p gives the target process id and -c runs the quoted commands: a full-memory
                // dump, then q to leave the debugger.
                procsi.Arguments = "-pv -p " + curProc.Id.ToString() + " -c \".dump /ma " + fullPath + ";q\"";
                procsi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                procsi.CreateNoWindow = true;
                procsi.UseShellExecute = false;

                p = System.Diagnostics.Process.Start(procsi);
                // Waiting keeps the dump complete before the caller resumes, and the finally block
                // releases the Process handle even when Start or WaitForExit throws.
                p.WaitForExit();
            }
            catch (Exception e)
            {
                LogWriteLine(e.ToString());
            }
            finally
            {
                if (p != null)
                    p.Close();
            }

        }

        // collect all inf files with one of 3 pathnames with trailing subdirectory (SMSI tree walk)
        static void GetSmsiInfFileList(List<string> infList, string driverPath)
        {
            string trailingPath = String.Empty;

            // The OS subdirectory applies only to the pccard branch; Vista and later share one
            // folder split by process bitness, and Unknown leaves it empty so the pccard root
            // itself is searched. Example: a 64-bit process on Win7 with root D searches
            // D\pccard\Vista\64Bit.
            switch (os)
            {
                case Os.W2k:
                    trailingPath = "\\2k";
                    break;
                case Os.XP:
                    trailingPath = "\\Xp";
                    break;
                case Os.Vista:
                case Os.Win7:
                case Os.aboveWin7:
                    if (is32Bit)
                        trailingPath = "\\Vista\\32Bit";
                    else
                        trailingPath = "\\Vista\\64Bit";
                    break;
                default:
                    break;
            }

            // pccard
            string driverActPath = driverPath + "\\pccard" + trailingPath;

            LogWriteLine("Collect drivers in " + driverActPath);

            GetInfFileList(infList, driverActPath);

            // left overs of SMSI
            string[] leftOverPathAry = { "\\infrared", "\\usb" };

            // infrared and usb are searched without an OS subdirectory, and their results are
            // appended to the same list as the pccard ones.
            foreach (string leftOverPath in leftOverPathAry)
            {
                driverActPath = driverPath + leftOverPath;

                LogWriteLine("Collect drivers in " + driverActPath);

                GetInfFileList(infList, driverActPath);
            }
        }

        // store *.inf pathnames in string list
        static void GetInfFileList(List<string> infList, string driverPath)
        {
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(driverPath);

                // An existing path ending in .inf, in any letter case, is taken as a single
                // package; any other path is treated as a directory and searched through all of
                // its subdirectories.
                if (fi.Exists && String.Equals(fi.Extension, ".inf", StringComparison.OrdinalIgnoreCase))
                {
                    infList.Add(driverPath);
                    return;
                }
                else
                    infList.AddRange(Directory.GetFiles(driverPath, "*.inf", System.IO.SearchOption.AllDirectories));
            }
            catch (UnauthorizedAccessException e)
            {
                LogWriteLine("The caller does not have the required permission.\n" + e);
            }
            catch (ArgumentNullException e)
            {
                // ArgumentNullException is caught before ArgumentException, and
                // DirectoryNotFoundException before IOException, because each derives from the
                // later one; C# rejects a catch that a previous one already covers. Every failure
                // is only logged and the list keeps what it had.
                LogWriteLine("path or searchpattern is null.\n" + e);
            }
            catch (ArgumentException e)
            {
                LogWriteLine("path is a zero-length string, contains only white space, or contains one or more invalid characters as defined by InvalidPathChars. -or- searchPattern does not contain a valid pattern.\n" + e);
            }
            catch (System.IO.PathTooLongException e)
            {
                LogWriteLine("The specified path, file name, or both exceed the system-defined maximum length. For example, on Windows-based platforms, paths must be less than 248 characters and file names must be less than 260 characters.\n" + e);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // A missing directory is expected during the SMSI walk, so it gets one short line
                // without the exception details.
                LogWriteLine("    Directory \"" + driverPath + "\" not found.");
            }
            catch (System.IO.IOException e)
            {
                // This branch also catches a driverPath that names an existing file without the
                // .inf extension, since the directory search then fails on it.
                LogWriteLine("path is a file name.\n" + e);
            }
        }

        //
        // DIFxAPI.dll dependent parts
        //
        static bool InstallInfArray(List<string> infList, InstallOptions instOption, ref InfStat infStat)
        {
            // Returns false only when DIFxAPI or one of its four exports cannot be obtained; every
            // other outcome, including a thrown install call, returns true so Main may go on to
            // child processes.
            IntPtr hAPIModule = IntPtr.Zero;
            string difxPath = String.Empty;

            // On Win7 and later the copy in the system directory is tried first by full path.
            if (os == Os.Win7 || os == Os.aboveWin7)
            {
                difxPath = Environment.SystemDirectory + "\\DIFxAPI.dll";
                hAPIModule = UnsafeNativeMethods.LoadLibrary(difxPath);
            }
            
            // failed to load, try DIFxAPI.dll or DIFxAPI64.dll from the search path
            if (hAPIModule == IntPtr.Zero)
            {
                // The fallback name depends on process bitness and relies on the normal DLL search
                // order.
                if (is32Bit)
                    difxPath = "DIFxAPI.dll";
                else
                    difxPath = "DIFxAPI64.dll";

                hAPIModule = UnsafeNativeMethods.LoadLibrary(difxPath);
            }

            // not found
            if (hAPIModule == IntPtr.Zero)
            {
                // The number logged is Marshal.GetLastWin32Error after the last LoadLibrary
                // attempt.
                LogWriteLine(">>> failed to load " + difxPath + ", error " + System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                return false;
            }
            else
                LogWriteLine("DIFxAPI.dll: " + difxPath);

            // get proc addresses
            IntPtr hProcPreinst = UnsafeNativeMethods.GetProcAddress(hAPIModule, "DriverPackagePreinstallW");
            IntPtr hProcInst    = UnsafeNativeMethods.GetProcAddress(hAPIModule, "DriverPackageInstallW");
            IntPtr hProcUninst  = UnsafeNativeMethods.GetProcAddress(hAPIModule, "DriverPackageUninstallW");
            IntPtr hProcSetLog  = UnsafeNativeMethods.GetProcAddress(hAPIModule, "SetDifxLogCallbackW");

            // All four exports are required even though a run uses only one of the three package
            // functions.
            if (hProcInst == IntPtr.Zero || hProcPreinst == IntPtr.Zero || hProcUninst == IntPtr.Zero ||  hProcSetLog == IntPtr.Zero)
            {
                LogWriteLine(">>> failed to get proc addess " + hProcInst + "/" + hProcPreinst + "/" + hProcUninst + "/" + hProcSetLog);
                return false;
            }

            // get delegates
            UnsafeNativeMethods.DriverPackageInstall    dpInst      = (UnsafeNativeMethods.DriverPackageInstall)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(hProcInst, typeof(UnsafeNativeMethods.DriverPackageInstall));
            UnsafeNativeMethods.DriverPackagePreinstall dpPreinst   = (UnsafeNativeMethods.DriverPackagePreinstall)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(hProcPreinst, typeof(UnsafeNativeMethods.DriverPackagePreinstall));
            UnsafeNativeMethods.DriverPackageUninstall  dpUninst    = (UnsafeNativeMethods.DriverPackageUninstall)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(hProcUninst, typeof(UnsafeNativeMethods.DriverPackageUninstall));

            UnsafeNativeMethods.SetDifxLogCallback dpSetLog = (UnsafeNativeMethods.SetDifxLogCallback)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(hProcSetLog, typeof(UnsafeNativeMethods.SetDifxLogCallback));
            // Registering the callback routes DIFxAPI's own progress and error messages into the
            // same log through DIFLogCallbackFunc.
            logCallback = new UnsafeNativeMethods.DIFLOGCALLBACK(DIFLogCallbackFunc);
            dpSetLog(logCallback, IntPtr.Zero);
            //
            // loop over all inf files and install, remove first inf path from list to avoid double installation
            // if n-th call of DriverPackageInstall went wild
            for (; infList.Count != 0; )
            {
                // The list is consumed from its head, and an entry is removed only after its
                // native call returned; if the call throws, the entry stays at index 0 for
                // InstallViaChildProcess to retry.
                string infPath = infList[0];

                // infCount rises before the call, so an INF whose call throws is counted here too;
                // InstallViaChildProcess subtracts exceptionCount to avoid counting it twice.
                infStat.infCount++;
                DateTime dtStart = DateTime.Now;

                LogWriteLine("");
                LogWriteLine("------- " + dtStart.ToString("HH:mm:ss.fff"));
                try
                {
                    uint result = 0;

                    // A mode other than i, p or d calls nothing and prints no result, but the
                    // entry is still counted and removed.
                    if (instOption.mode == 'i')
                    {
                        LogWriteLine("DriverPackageInstall (" + infPath + ", " + instOption.flags.ToString("X") + ")");
                        // A reboot request adds one to rebootCount per package, so the total can
                        // exceed one in a single run.
                        result = dpInst(infPath, instOption.flags, IntPtr.Zero, out bool fNeedReboot);
                        TimeSpan dtInst = DateTime.Now.Subtract(dtStart);
                        LogWriteLine("    DriverPackageInstall returns " + result.ToString("X") + ", fNeedReboot=" + fNeedReboot + ", Duration=" + dtInst);
                        if (fNeedReboot)
                            infStat.rebootCount += 1;
                        PrintResult(result, infStat);
                    }
                    else if (instOption.mode == 'p')
                    {
                        LogWriteLine("DriverPackagePreinstall (" + infPath + ", " + instOption.flags.ToString("X") + ")");
                        // Preinstall reports no reboot flag, so rebootCount is untouched in this
                        // mode.
                        result = dpPreinst(infPath, instOption.flags);
                        TimeSpan dtInst = DateTime.Now.Subtract(dtStart);
                        LogWriteLine("    DriverPackagePreinstall returns " + result.ToString("X") + ", Duration=" + dtInst);
                        PrintResult(result, infStat);
                    }
                    else if (instOption.mode == 'd')
                    {
                        LogWriteLine("DriverPackageUninstall (" + infPath + ", " + instOption.flags.ToString("X") + ")");
                        result = dpUninst(infPath, instOption.flags, IntPtr.Zero, out bool fNeedReboot);
                        TimeSpan dtInst = DateTime.Now.Subtract(dtStart);
                        LogWriteLine("    DriverPackageUninstall returns " + result.ToString("X") + ", fNeedReboot=" + fNeedReboot + ", Duration=" + dtInst);
                        if (fNeedReboot)
                            infStat.rebootCount += 1;
                        PrintResult(result, infStat);
                    }

                    infList.RemoveAt(0);
                }
                // exception in DriverPackage... ?
                catch (Exception e)
                {
                    // The outer exception and then each inner exception are logged in turn.
                    LogWriteLine(e.ToString());
                    Exception ex = e.InnerException;

                    while (ex != null)
                    {
                        LogWriteLine(ex.ToString());
                        ex = ex.InnerException;
                    }
                    // spawn cdb.exe, it will record until next exception
                    WriteMiniDump("wdkdi_" + Path.GetFileName(infPath) + ".dmp");

                    infStat.exceptionCount++;
                    // Stops the loop at the first exception; the rest of the list, still headed by
                    // the failing INF, is left for child processes.
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs this same executable once per remaining INF, one after another, reusing a single
        /// Process object whose Arguments are rewritten for each entry.
        /// </summary>
        static void InstallViaChildProcess(List<string> infList, InstallOptions instOption, InfStat infStat)
        {
            System.Diagnostics.Process pCur    = System.Diagnostics.Process.GetCurrentProcess();
            System.Diagnostics.ProcessModule curModule = pCur.MainModule;

            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.CreateNoWindow          = true;
            p.StartInfo.UseShellExecute         = false;
            p.StartInfo.RedirectStandardOutput  = true;

            // The main module path makes the child exactly this program.
            p.StartInfo.FileName = curModule.FileName;

            // an inf file whose install threw in this process was counted there already
            infStat.infCount -= infStat.exceptionCount;

            // Example: 5 INFs with the 3rd throwing leave infCount 3 and exceptionCount 1;
            // subtracting gives 2, and the three children raise it back to 5.
            foreach (string infPath in infList)
            {
                infStat.infCount++;
                // Child switches are -C, -D, the INF as -d, the mode letter and each set flag
                // mapped back to its switch; no -o is passed, so the child logs to its stdout.
                p.StartInfo.Arguments = "-C -D -d \"" + infPath + "\" -m " + instOption.mode + ((instOption.flags & UnsafeNativeMethods.DRIVER_PACKAGE_DELETE_FILES) != 0 ? " -e" : "") + ((instOption.flags & UnsafeNativeMethods.DRIVER_PACKAGE_FORCE) != 0 ? " -f" : "") +
                    ((instOption.flags & UnsafeNativeMethods.DRIVER_PACKAGE_ONLY_IF_DEVICE_PRESENT) != 0 ? " -p" : "") + ((instOption.flags & UnsafeNativeMethods.DRIVER_PACKAGE_SILENT) != 0 ? " -s" : "") +
                    ((instOption.flags & UnsafeNativeMethods.DRIVER_PACKAGE_REPAIR) != 0 ? " -r" : "") + ((instOption.flags & UnsafeNativeMethods.DRIVER_PACKAGE_LEGACY_MODE) != 0 ? " -u" : "");
                LogWriteLine("Start " + p.StartInfo.FileName + " with " + p.StartInfo.Arguments);
                p.Start();
                // Reading stdout to the end before WaitForExit keeps the child from blocking on a
                // full pipe; the captured output is copied into this log once the child has ended.
                string logStream = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // The child's exit code is its own success count, so it is added to this process's
                // success total; the child's other counters are not merged.
                infStat.successCount += p.ExitCode;
                LogWriteLine(logStream);
            }
        }

        /// <summary>
        /// Success increments successCount; ERROR_NO_SUCH_DEVINST is logged with the milder '---'
        /// marker and counts only as noInstCount; every other code, named or not, is logged with
        /// '&gt;&gt;&gt;' and increments errorCount.
        /// </summary>
        static void PrintResult(UInt32 installResult, InfStat infStat)
        {
            if (installResult == UnsafeNativeMethods.ERROR_SUCCESS)
            {
                LogWriteLine("    SUCCESS(0)");
                infStat.successCount = infStat.successCount + 1;
            }
            else
            {
                switch (installResult)
                {
                    case UnsafeNativeMethods.ERROR_INVALID_FUNCTION:
                        LogWriteLine(">>> ERROR_INVALID_FUNCTION(" + installResult.ToString("X") + "): The driver package is not for a PnP function driver.");
                        break;
                    case UnsafeNativeMethods.ERROR_FILE_NOT_FOUND:
                        LogWriteLine(">>> ERROR_FILE_NOT_FOUND(" + installResult.ToString("X") + "): The INF file that was specified by DriverPackageInfPath was not found.");
                        break;
                    case UnsafeNativeMethods.ERROR_MISSING_FILE:
                        LogWriteLine(">>> ERROR_MISSING_FILE(" + installResult.ToString("X") + "): DriverPackagePreinstall did not preinstall the driver package because files that are referenced by the INF file could not be found.");
                        break;
                    case UnsafeNativeMethods.ERROR_INVALID_CATALOG_DATA:
                        LogWriteLine(">>> ERROR_INVALID_CATALOG_DATA(" + installResult.ToString("X") + "): The catalog file for the specified driver package is not valid or was not found.");
                        break;
                    case UnsafeNativeMethods.ERROR_ACCESS_DENIED:
                        LogWriteLine(">>> ERROR_ACCESS_DENIED(" + installResult.ToString("X") + "): A caller of DriverPackageInstall must be a member of the Administrators group to install a driver package."); 
                        break;
                    case UnsafeNativeMethods.ERROR_INVALID_PARAMETER:
                        LogWriteLine(">>> ERROR_INVALID_PARAMETER(" + installResult.ToString("X") + "): A supplied parameter is not valid.");
                        break;
                    case UnsafeNativeMethods.ERROR_BAD_ENVIRONMENT:
                        LogWriteLine(">>> ERROR_BAD_ENVIRONMENT(" + installResult.ToString("X") + "): The current Microsoft Windows version does not support this operation.");
                        break;
                    case UnsafeNativeMethods.ERROR_SHARING_VIOLATION:
                        LogWriteLine(">>> ERROR_SHARING_VIOLATION(" + installResult.ToString("X") + "): A component of the driver package in the driver store is locked by a thread or process. This error can occur if a process or thread, other than the thread or process of the caller, is currently accessing the same driver package as the caller.");
                        break;
                    case UnsafeNativeMethods.ERROR_OUTOFMEMORY:
                        LogWriteLine(">>> ERROR_OUTOFMEMORY(" + installResult.ToString("X") + "): Available system memory was insufficient to perform the operation.");
                        break;
                    case UnsafeNativeMethods.ERROR_CANNOT_MAKE:
                        LogWriteLine(">>> ERROR_CANNOT_MAKE(" + installResult.ToString("X") + "): DriverPackagePreinstall did not preinstall the driver package.");
                        break;
                    case UnsafeNativeMethods.ERROR_FILENAME_EXCED_RANGE:
                        LogWriteLine(">>> ERROR_FILENAME_EXCED_RANGE(" + installResult.ToString("X") + "): TThe INF file path, in characters, that was specified by DriverPackageInfPath is greater than the maximum supported path length. For more information about path length, see Specifying a Driver Package INF File Path.");
                        break;
                    case UnsafeNativeMethods.ERROR_NO_AUTHENTICODE_CATALOG:
                        LogWriteLine(">>> ERROR_NO_AUTHENTICODE_CATALOG(" + installResult.ToString("X") + "): A file could not be verified because it does not have an associated catalog signed via Authenticode(tm).");
                        break;
                    case UnsafeNativeMethods.ERROR_SIGNATURE_OSATTRIBUTE_MISMATCH:
                        LogWriteLine(">>> ERROR_SIGNATURE_OSATTRIBUTE_MISMATCH(" + installResult.ToString("X") + "): The signing certificate is not valid for the current Windows version or it is expired.");
                        break;
                    case UnsafeNativeMethods.ERROR_ALREADY_EXISTS:
                        LogWriteLine(">>> ERROR_ALREADY_EXISTS(" + installResult.ToString("X") + "): The driver package is already preinstalled and was not preinstalled again.");
                        break;
                    case UnsafeNativeMethods.ERROR_INSTALL_FAILURE:
                        LogWriteLine(">>> ERROR_INSTALL_FAILURE(" + installResult.ToString("X") + "): The installation failed.");
                        break;
                    case UnsafeNativeMethods.ERROR_IN_WOW64:
                        LogWriteLine(">>> ERROR_IN_WOW64(" + installResult.ToString("X") + "): The 32-bit version DIFxAPI does not work on Win64 systems. A 64-bit version of DIFxAPI is required.");
                        break;
                    case UnsafeNativeMethods.ERROR_INVALID_NAME:
                        LogWriteLine(">>> ERROR_INVALID_NAME(" + installResult.ToString("X") + "): The specified INF file path is not valid. ");
                        break;
                    case UnsafeNativeMethods.ERROR_UNSUPPORTED_TYPE:
                        LogWriteLine(">>> ERROR_UNSUPPORTED_TYPE(" + installResult.ToString("X") + "): The driver package type is not supported.");
                        break;
                    case UnsafeNativeMethods.ERROR_DRIVER_STORE_ADD_FAILED:
                        LogWriteLine(">>> ERROR_DRIVER_STORE_ADD_FAILED(" + installResult.ToString("X") + "): A problem was encountered while attempting to add the driver to the store.");
                        break;
                    case UnsafeNativeMethods.ERROR_NO_MORE_ITEMS:
                        LogWriteLine(">>> ERROR_NO_MORE_ITEMS(" + installResult.ToString("X") + "): The specified driver package was not installed for matching devices because the driver packages already installed for the matching devices are a better match for the devices than the specified driver package.");
                        break;
                    case UnsafeNativeMethods.ERROR_CANT_ACCESS_FILE:
                        LogWriteLine(">>> ERROR_CANT_ACCESS_FILE(" + installResult.ToString("X") + "): DriverPackageInstall could not preinstall the driver package because the specified INF file is in the system INF file directory. ");
                        break;
                    case UnsafeNativeMethods.ERROR_DEPENDENT_APPLICATIONS_EXIST:
                        LogWriteLine(">>> ERROR_DEPENDENT_APPLICATIONS_EXIST(" + installResult.ToString("X") + "): DriverPackageUninstall removed an association between the driver package and the specified application but the function did not uninstall the driver package because other applications are associated with the driver package.");
                        break;
                    case UnsafeNativeMethods.ERROR_NO_DEVICE_ID:
                        LogWriteLine(">>> ERROR_NO_DEVICE_ID(" + installResult.ToString("X") + "): The driver package does not specify a hardware identifier or compatible identifier that is supported by the current platform.");
                        break;
                    case UnsafeNativeMethods.ERROR_DRIVER_PACKAGE_NOT_IN_STORE:
                        LogWriteLine(">>> ERROR_DRIVER_PACKAGE_NOT_IN_STORE(" + installResult.ToString("X") + "): There is no INF file in the driver store that corresponds to the INF file that was specified by DriverPackageInfPath.");
                        break;
                    case UnsafeNativeMethods.ERROR_NO_SUCH_DEVINST:
                        LogWriteLine("--- ERROR_NO_SUCH_DEVINST(" + installResult.ToString("X") + "): The driver package was not installed on any device because there are no matching devices in the device tree.");
                        infStat.noInstCount = infStat.noInstCount + 1;
                        return;
                    case UnsafeNativeMethods.TRUST_E_NOSIGNATURE:
                        LogWriteLine(">>> TRUST_E_NOSIGNATURE(" + installResult.ToString("X") + "): The driver package is not signed.");
                        break;
                    case UnsafeNativeMethods.CERT_E_EXPIRED:
                        LogWriteLine(">>> CERT_E_EXPIRED(" + installResult.ToString("X") + "): The signing certificate is expired.");
                        break;
                    case UnsafeNativeMethods.ERROR_DRIVER_NONNATIVE:
                        LogWriteLine(">>> ERROR_DRIVER_NONNATIVE(" + installResult.ToString("X") + "): Solution: Ensure that the service binary is compatible with the platform (such as NTAMD64) on which your machine is running.");
                        break;
                    case UnsafeNativeMethods.CERT_E_UNTRUSTEDROOT:
                        LogWriteLine(">>> CERT_E_UNTRUSTEDROOT(" + installResult.ToString("X") + "): The catalog file has an Authenticode signature whose certificate chain terminates in a root certificate that is not trusted.");
                        break;
                    case UnsafeNativeMethods.CERT_E_WRONG_USAGE:
                        LogWriteLine(">>> CERT_E_WRONG_USAGE(" + installResult.ToString("X") + "): The certificate for the driver package is not valid for the requested usage. If the driver package does not have a valid WHQL signature, DriverPackageInstall returns this error if, in response to a driver signing dialog box, the user chose not to install a driver package, or if the caller specified the DRIVER_PACKAGE_SILENT flag.");
                        break;
                    case UnsafeNativeMethods.CRYPT_E_FILE_ERROR:
                        LogWriteLine(">>> CRYPT_E_FILE_ERROR(" + installResult.ToString("X") + "): The catalog file for the specified driver package was not found; or possibly, some other error occurred when DriverPackageInstall attempted to verify the driver package signature.");
                        break;
                    default:
                        LogWriteLine(">>> default case(" + installResult.ToString("X") + "): undefined return code.");
                        break;
                }
                // Reached by every named error and by the default case, but not by
                // ERROR_NO_SUCH_DEVINST, which returns before this.
                infStat.errorCount = infStat.errorCount + 1;
            }
        }

        //
        // callback function for logging
        //
        static void DIFLogCallbackFunc(UnsafeNativeMethods.DIFXAPI_LOG EventType, UInt32 ErrorCode, string EventDescription, IntPtr CallbackContext)
        {
            // Invoked by DIFxAPI during the package calls; each event type gets its own prefix,
            // with '>>>' reserved for real errors and unknown types.
            switch (EventType)
            {
                case UnsafeNativeMethods.DIFXAPI_LOG.DIFXAPI_SUCCESS:
                    LogWriteLine("    --- SUCCESS: " + EventDescription + ", ErrorCode=" + ErrorCode.ToString("X"));
                    break;
                case UnsafeNativeMethods.DIFXAPI_LOG.DIFXAPI_INFO:
                    LogWriteLine("    --- INFO:    " + EventDescription + ", ErrorCode=" + ErrorCode.ToString("X"));
                    break;
                case UnsafeNativeMethods.DIFXAPI_LOG.DIFXAPI_WARNING:
                    LogWriteLine("    --- WARNING: " + EventDescription + ", ErrorCode=" + ErrorCode.ToString("X"));
                    break;
                case UnsafeNativeMethods.DIFXAPI_LOG.DIFXAPI_ERROR:
                    // no matching device, not logged as a real error
                    if (ErrorCode == UnsafeNativeMethods.ERROR_NO_SUCH_DEVINST)
                        LogWriteLine("    --- ERROR:   " + EventDescription + ", ErrorCode=" + ErrorCode.ToString("X"));
                    else
                        LogWriteLine("    >>> ERROR:   " + EventDescription + ", ErrorCode=" + ErrorCode.ToString("X"));
                    break;
                default:
                    // Unknown event types are still logged with their EventType value, so no
                    // callback message is dropped.
                    LogWriteLine("    >>> DIFLogCallbackFunc default, EventType=" + EventType + ", " + EventDescription + ", ErrorCode=" + ErrorCode.ToString("X"));
                    break;
            }
        }
    }
}
