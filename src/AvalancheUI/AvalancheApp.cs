/*
 * Starts the desktop application: it parses command-line switches, serializes start-up across
 * processes with a named mutex, picks a listening port, and then either runs as the first instance
 * or hands the request to an instance that is already running. AvalancheAppArguments turns the
 * argument array into read-only flags and reports conflicting combinations through IsParsingOK and
 * ParsingMessage rather than by throwing. Main holds the start-up mutex while it picks the port (a
 * /PORT value, otherwise one stored per user in the registry). It then takes the native-image,
 * reflection-manifest, first-instance or second-instance path. On the first-instance path the held
 * mutex and the port are passed on to ApplicationMain.MainWithParsedArguments, and every other
 * path that acquired the mutex releases it itself. The global exception handlers send crashes to
 * CrashReporter and exit the application when the report asks for it.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Globalization;

using DalleZo.Utility;
using DalleZo.Utility.CrashReporting;
using DalleZo.Avalanche;
using DalleZo.Avalanche.SingleInstance;
using DalleZo.Avalanche.DDE;
using DalleZo.Utility.NGen;

namespace AvalancheUI
{
    /// <summary>
    /// Result of parsing the command line once. Switches are matched exactly after upper-casing
    /// with the invariant culture, and the untouched array stays in Argv for prefix searches and
    /// for forwarding to another instance.
    /// </summary>
    internal class AvalancheAppArguments
    {
        public readonly string[] Argv;
        public readonly bool switchedDDE;
        public readonly bool switchedActionRecording;
        public readonly bool switchedActionReplaying;
        public readonly bool switchedNativeImages;
        public readonly bool switchedSilentNativeImages;
        public readonly string userSuppliedCLWorkspace;
        public readonly string recordedActionsFileName;
        public readonly bool switchedLogging;
        public readonly bool switchedDataExport;
        public readonly bool switchedGenerateReflectionManifest;
        public readonly bool switchedNetworkProxy;
        public readonly bool switchedHTTPProxy;
        public readonly bool switchedHibernate;
        public readonly bool switchedHibernateAndWakeUp;
        public readonly bool switchedWakeUpAll = true;
        public readonly bool switchedNoSymbolTabs;
        /// <summary>
        /// Stays -1 unless /PORT is followed by an integer from 18000 to 18999. Main treats any
        /// value above zero as a forced port.
        /// </summary>
        public readonly Int32 forceUsingPort;
        /// <summary>
        /// False once a conflict between switches is found. The constructor stops at the first
        /// conflict, so ParsingMessage describes only that one.
        /// </summary>
        public readonly bool IsParsingOK;
        public readonly string ParsingMessage;

        public AvalancheAppArguments(string[] args)
        {
            this.Argv = args;

            //default values
            switchedDDE = false;
            switchedActionRecording = false;
            switchedActionReplaying = false;
            switchedNativeImages = false;
            switchedSilentNativeImages = false;
            userSuppliedCLWorkspace = null;
            recordedActionsFileName = null;
            switchedLogging = false;
            switchedDataExport = false;
            switchedGenerateReflectionManifest = false;
            switchedNoSymbolTabs = false;
            forceUsingPort = -1;

            IsParsingOK = true;
            ParsingMessage = null;

            // Set by a switch that takes a value, so the next suitable argument is consumed as
            // that value rather than being treated as a workspace path or ignored.
            bool nextArgIsRecordedActionsFileName = false;
            bool nextArgIsPortNumber = false;

            // A null array keeps every default and goes straight to the conflict checks, which
            // then all pass because no switch is set.
            if (args != null)
            {
                foreach (string item in args)
                {
                    // The invariant culture keeps matching independent of the user's locale, for
                    // example where the upper case of 'i' is not 'I'.
                    string param = item.ToUpper(CultureInfo.InvariantCulture);

                    // The first argument not starting with '/' and containing ".FSW" becomes the
                    // workspace path, unless a switch value is awaited. Where '/' separates folders
                    // (off Windows) an absolute path starts with it and is taken too. An empty or
                    // all-blank argument throws here because [0] reads past the end.
                    if (!nextArgIsRecordedActionsFileName && !nextArgIsPortNumber &&
                        (param.TrimStart(null)[0] != '/' || Path.DirectorySeparatorChar == '/') && param.LastIndexOf(".FSW") != -1)
                    {
                        // Keeps the original casing and removes only the blanks and quotes around
                        // the path. GetFullPath resolves a relative path against the current
                        // directory, and a later .FSW argument replaces an earlier one.
                        this.userSuppliedCLWorkspace = item.Trim(' ', '"');
                        try
                        {
                            this.userSuppliedCLWorkspace =
                                Path.GetFullPath(this.userSuppliedCLWorkspace);
                        }
                        catch (Exception)
                        {
                            this.userSuppliedCLWorkspace = null;
                        }
                        continue;
                    }

                    // Only whole-argument matches count: "/log" matches, but "/LOG:x" falls to
                    // default.
                    switch (param)
                    {
                        case "/DDE":            // open DDE session
                            this.switchedDDE = true;
                            continue;
                        case "/LOG":            // write trace log
                            switchedLogging = true;
                            continue;
                        case "/BLACKBOX":
                            this.switchedActionRecording = true;
                            // /BLACKBOX and /REPLAY both take the next non-switch argument as the
                            // recorded actions file. If another known switch follows first, it is
                            // still applied and the wait goes on to a later argument.
                            nextArgIsRecordedActionsFileName = true;
                            continue;
                        case "/REPLAY":
                            switchedActionReplaying = true;
                            nextArgIsRecordedActionsFileName = true;
                            continue;
                        case "/NGEN":           // pre-generate native pictures for this program
                            switchedNativeImages = true;
                            continue;
                        case "/SILENTNGEN":     // pre-generate native pictures for this program silently
                            switchedSilentNativeImages = true;
                            continue;
                        case "/DATAEXPORT":     // start data export and only data export
                            switchedDataExport = true;
                            continue;
                        case "/RMGEN":			// reflection manifest generation (invalidate reflection cache and recreate it)
                            switchedGenerateReflectionManifest = true;
                            continue;
                        case "/NONETPROXY":
                            switchedNetworkProxy = true;
                            continue;
                        case "/NOHTTPPROXY":
                            switchedHTTPProxy = true;
                            continue;
                        case "/NOHIBERNATE":
                            switchedHibernate = true;
                            continue;
                        case "/NOHIBERNATEWAKEUP":
                            switchedHibernateAndWakeUp = true;
                            continue;
                        case "/WAKEUPALL":
                            switchedWakeUpAll = true;
                            continue;
                        case "/NOSWITCH":
                            switchedNoSymbolTabs = true;
                            continue;
                        case "/PORT":
                            // port number in the next argument
                            nextArgIsPortNumber = true;
                            continue;
                        default:
                            // Reached only by arguments that are neither a workspace nor a known
                            // switch. A pending file name is served before a pending port, so
                            // "/PORT /BLACKBOX rec 18100" makes "rec" the file and 18100 the port.
                            if (nextArgIsRecordedActionsFileName)
                            {
                                recordedActionsFileName = item;
                                nextArgIsRecordedActionsFileName = false;
                                continue;
                            }
                            break;
                    }

                    // check if current argument is port number
                    if (nextArgIsPortNumber)
                    {
                        try
                        {
                            // Traced: "18500" gives 18500, "19000" fails the range check and gives
                            // -1, and "abc" throws in int.Parse and also gives -1. The pending
                            // flag is cleared either way.
                            forceUsingPort = int.Parse(item);
                            if (forceUsingPort < 18000 || forceUsingPort >= 19000) this.forceUsingPort = -1;
                        }
                        catch
                        {
                            this.forceUsingPort = -1;
                        }
                        nextArgIsPortNumber = false;
                        continue;
                    }
                }
            }

            // Conflicts are checked in this order: data export against any other mode, DDE against
            // recording or playback, then recording against playback.
            if (switchedDataExport)
            {
                if (switchedDDE || switchedLogging || switchedActionRecording ||
                    switchedActionReplaying || switchedNativeImages || switchedSilentNativeImages)
                {
                    this.IsParsingOK = false;
                    this.ParsingMessage = "Option /DataExport is not compatible with any non-data export option";
                    return;
                }
            }

            if (switchedDDE)
            {
                if (switchedActionRecording || switchedActionReplaying)
                {
                    this.IsParsingOK = false;
                    this.ParsingMessage = "Option /DDE is not compatible with action recording or playback";
                    return;
                }
            }

            if (switchedActionRecording && switchedActionReplaying)
            {
                this.IsParsingOK = false;
                this.ParsingMessage = "Illegal simultaneous Action Recording and Playback";
                return;
            }

            // Argv.Length counts every argument, including workspace paths and unknown words, so
            // /RMGEN must be the only argument. This check is the last one, so it needs no return.
            if (switchedGenerateReflectionManifest && Argv.Length > 1)
            {
                this.IsParsingOK = false;
                this.ParsingMessage = "/RMGEN cannot be mixed with other switches";
            }
        }

        // Search all arguments with a certain prefix (ex: find all user-supplied symbols)
        public string[] FindAllArgumentsWithPrefix(string prefix, bool caseSensitive, bool cutPrefix, bool firstOnly)
        {
            ArrayList result = new ArrayList();
            string searchFor = caseSensitive?prefix:prefix.ToUpper();

            foreach (string arg in Argv)
            {
                string a = caseSensitive?arg:arg.ToUpper();

                if (a.StartsWith(searchFor))
                {
                    string element = cutPrefix ? arg.Substring(prefix.Length) : arg;

                    result.Add(element);

                    if (firstOnly) break;
                }
            }

            return (string[])result.ToArray(typeof(string));
        }

        /// <summary>
        /// Returns null when no argument starts with the prefix.
        /// </summary>
        public string FindFirstArgumentWithPrefix(string prefix, bool caseSensitive, bool cutPrefix)
        {
            string[] r = this.FindAllArgumentsWithPrefix(prefix, caseSensitive, cutPrefix, true);
            if (r.Length > 0)
                return r[0];
            else
                return null;
        }
    };


    public class AvalancheApp
    {
        /// <summary>
        /// Parses the same core switches as AvalancheAppArguments but knows none of the switches
        /// from /RMGEN onward, so those are ignored. It reports conflicts in message boxes, checks
        /// that the workspace file exists, and runs native-image generation itself. It returns
        /// false whenever start-up must not continue, including after native images are generated,
        /// and a null args array throws.
        /// </summary>
        static bool ParseProgramArguments(string[] args,
            out bool switchedDDE,
            out bool switchedActionRecording,
            out bool switchedActionReplaying,
            out bool switchedNativeImages,
            out bool switchedSilentNativeImages,
            out string userSuppliedCLWorkspace,
            out string recordedActionsFileName,
            out bool switchedLogging,
            out bool switchedDataExport,
            out int forceUsingPort)
        {
            //default values
            switchedDDE = false;
            switchedActionRecording = false;
            switchedActionReplaying = false;
            switchedNativeImages = false;
            switchedSilentNativeImages = false;
            userSuppliedCLWorkspace = null;
            recordedActionsFileName = null;
            switchedLogging = false;
            forceUsingPort = -1;

            bool nextArgIsRecordedActionsFileName = false;
            bool nextArgIsPortNumber = false;
            switchedDataExport = false;

            foreach (string item in args)
            {
                string param = item.ToUpper(CultureInfo.InvariantCulture);

                if (!nextArgIsRecordedActionsFileName && !nextArgIsPortNumber &&
                    (param.TrimStart(null)[0] != '/' || Path.DirectorySeparatorChar == '/') && param.LastIndexOf(".FSW") != -1)
                {
                    userSuppliedCLWorkspace = item.Trim(' ', '"');
                    try
                    {
                        userSuppliedCLWorkspace = Path.GetFullPath(userSuppliedCLWorkspace);
                    }
                    catch (Exception)
                    {
                        userSuppliedCLWorkspace = null;
                    }
                    continue;
                }

                switch (param)
                {
                    case "/DDE":            // open DDE session
                        switchedDDE = true;
                        continue;
                    case "/LOG":            // write trace log
                        switchedLogging = true;
                        continue;
                    case "/BLACKBOX":
                        switchedActionRecording = true;
                        nextArgIsRecordedActionsFileName = true;
                        continue;
                    case "/REPLAY":
                        switchedActionReplaying = true;
                        nextArgIsRecordedActionsFileName = true;
                        continue;
                    case "/NGEN":           // pre-generate native pictures for this program
                        switchedNativeImages = true;
                        continue;
                    case "/SILENTNGEN":     // pre-generate native pictures for this program silently
                        switchedSilentNativeImages = true;
                        continue;
                    case "/DATAEXPORT":     // start data export and only data export
                        switchedDataExport = true;
                        continue;
                    case "/PORT":
                        // port number in the next argument
                        nextArgIsPortNumber = true;
                        continue;
                    default:
                        if (nextArgIsRecordedActionsFileName)
                        {
                            recordedActionsFileName = item;
                            nextArgIsRecordedActionsFileName = false;
                            continue;
                        }
                        break;
                }

                // check if current argument is port number
                if (nextArgIsPortNumber)
                {
                    try
                    {
                        forceUsingPort = int.Parse(item);
                        if (forceUsingPort < 18000 || forceUsingPort >= 19000) forceUsingPort = -1;
                    }
                    catch
                    {
                        forceUsingPort = -1;
                    }
                    nextArgIsPortNumber = false;
                    continue;
                }
            }

            if (switchedDataExport)
            {
                if (switchedDDE || switchedLogging || switchedActionRecording ||
                    switchedActionReplaying || switchedNativeImages || switchedSilentNativeImages)
                {
                    MessageBox.Show(
                        "Option /DataExport is not compatible with any non-data export option",
                        "Incompatible Options",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);
                    return false;
                }
            }

            if (switchedDDE)
            {
                if (switchedActionRecording || switchedActionReplaying)
                {
                    MessageBox.Show(
                        "Option /DDE is not compatible with action recording or playback",
                        "Incompatible Options",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);
                    return false;
                }
            }

            // A workspace file that does not exist, or a path FileInfo rejects, is dropped after a
            // warning instead of failing the parse, so start-up falls back to the last used
            // workspace.
            if (userSuppliedCLWorkspace != null && userSuppliedCLWorkspace != "")
            {
                try
                {
                    FileInfo fi = new FileInfo(userSuppliedCLWorkspace);
                    if (!fi.Exists)
                    {
                        MessageBox.Show("Could not locate workspace file \n" + userSuppliedCLWorkspace +
                                        " \nProgram will load last used workspace.",
                                        "Illegal workspace file",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Hand);
                        userSuppliedCLWorkspace = null;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Illegal workspace file", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    userSuppliedCLWorkspace = null;
                }
            }

            if (switchedActionRecording)
            {
                if (switchedActionReplaying)
                {
                    MessageBox.Show("Illegal simultaneous Action Recording and Playback", "Illegal Arguments",
                                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }

            // Native-image generation is the whole run in this mode; the false return stops
            // start-up after it.
            if (switchedNativeImages || switchedSilentNativeImages)
            {
                GenerateNativeImages(switchedSilentNativeImages);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gives each Windows user a lasting port recorded under the local machine hive. If the
        /// user already has an int value, that value is returned. Otherwise the lowest port from
        /// 17432 to 17999 that no user holds is stored and returned; for example, with 17432 and
        /// 17433 taken it returns 17434. Once all 568 ports are taken it throws. The key is opened
        /// writable, so the caller needs write access to it.
        /// </summary>
        static int GetUserPort()
        {
            using (Microsoft.Win32.RegistryKey k =
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    "SOFTWARE\\DalleZo\\Workstation\\UserPorts", true))
            {
                // UTF-7 writes non-ASCII characters as ASCII sequences, so reading those bytes
                // back as ASCII turns any user name into an ASCII-only registry value name.
                string userName = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.UTF7.GetBytes(SystemInformation.UserName));
                object v = k.GetValue(userName);

                // ArrayList.Contains compares by Equals, so a boxed int value stored for another
                // user blocks that port, while a value of another type blocks nothing.
                if (v is int)
                    return (int) v;
                else
                {
                    string[] vn = k.GetValueNames();
                    ArrayList usedPorts = new ArrayList();
                    foreach (string userKey in vn)
                    {
                        usedPorts.Add(k.GetValue(userKey));
                    }

                    for (int startPort = 17432; startPort < 18000; startPort++)
                    {
                        if (!usedPorts.Contains(startPort))
                        {
                            k.SetValue(userName, startPort);
                            return startPort;
                        }
                    }

                    throw new Exception("Free port not found.");
                }
            }
        }

        /// <summary>
        /// Windows Forms, OLE drag-and-drop and the clipboard need the main thread to be a
        /// single-threaded apartment. Exit codes: -1 when the mutex or a port cannot be had, -2 for
        /// bad arguments, -3 when rebuilding the reflection cache fails, and 0 otherwise.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // The named mutex is shared by every process on the machine, so two launches cannot
            // both decide they are the first instance. A launch that cannot get it within 30
            // seconds exits with -1 and has nothing to release.
            using (Mutex applicationStartupMutex = new Mutex(false, "10C1139E-F80E-48d6-A7CD-CA1E39251874"))
            {
                bool ok = applicationStartupMutex.WaitOne(TimeSpan.FromSeconds(30), false);

                if (!ok)
                {
                    // can't start
                    return -1;
                }

                AvalancheAppArguments parsedArgs = new AvalancheAppArguments(args);
                
                if (!parsedArgs.IsParsingOK)
                {
                    if (parsedArgs.ParsingMessage != null && parsedArgs.ParsingMessage.Length > 0)
                    {
                        // An empty or null message still fails the start with -2, but shows no
                        // box.
                        MessageBox.Show(parsedArgs.ParsingMessage, "Program arguments error");
                    }
                    applicationStartupMutex.ReleaseMutex();
                    return -2;
                }

                int port = -1;
                // A forced port skips the registry completely. Under /RMGEN without a forced port
                // the port stays -1, since that path never opens the listener.
                if (parsedArgs.forceUsingPort > 0)
                {
                    // forced port
                    port = parsedArgs.forceUsingPort;
                }
                else if (!parsedArgs.switchedGenerateReflectionManifest)
                {
                    // user-bound port, which /RMGEN does not need (a machine may have no key)
                    try
                    {
                        port = GetUserPort();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(
                            "Workstation was unable to obtain a listening port on this computer." +
                            "\n\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        applicationStartupMutex.ReleaseMutex();
                        return -1;
                    }
                }

                // Windows Forms accepts this call only before any window exists, so it comes
                // before the splash window. It sends UI-thread exceptions to
                // Application.ThreadException.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

                // This check comes after the port lookup, so a machine without the user-port key
                // cannot reach native-image generation unless /PORT forces a port.
                if (parsedArgs.switchedNativeImages || parsedArgs.switchedSilentNativeImages)
                {
                    GenerateNativeImages(parsedArgs.switchedSilentNativeImages);
                    applicationStartupMutex.ReleaseMutex();
                    return 0;
                }

                if (parsedArgs.switchedGenerateReflectionManifest)
                {
                    try
                    {
                        // Passing true rebuilds the cache. The finally block releases the mutex on
                        // success and on failure alike.
                        ApplicationMain.InitReflectionCache(true);
                        return 0;
                    }
                    catch (Exception ex)
                    {
                        string s = ex.Message + "\nStack Trace:\n" + ex.StackTrace;
                        if (ex.InnerException != null)
                            s += "\n\nInner exception:\n" + ex.InnerException.Message + "\nStack Trace:\n" + ex.InnerException.StackTrace;

                        MessageBox.Show(s, "Error initializing (recreating) reflection cache");
                        return -3;
                    }
                    finally
                    {
                        applicationStartupMutex.ReleaseMutex();
                    }
                }

                // The using block keeps singleInstance until RunAfterDDEInit returns, that is, for
                // the whole run of the first instance.
                SingleProgramInstance singleInstance = new SingleProgramInstance("BC32988E-EDFD-4be8-94C7-FF45D79D43CD", port);
                using (singleInstance)
                {
                    if (singleInstance.IsSingleInstance)
                    {
                        AvalancheResources.SplashWindow.Init();
                        // Raises the Windows Forms message loop count in the current thread
                        // context through reflection on non-public members, before the splash
                        // window and the DDE form run. A runtime without the thread context type
                        // skips it; any other change to those internal names makes this throw.
                        IncMessageLoopCount();
                        // The DDE service is created and started before the main run, and the
                        // start-up mutex is still held when it is passed to RunAfterDDEInit.
                        DDEform.CreateInstance("FSDDE", "Quote");
                        DDEform.Instance.DDEStart();
                        RunAfterDDEInit(applicationStartupMutex, parsedArgs, port);
                    }
                    else
                    {
                        // A second launch only forwards its request through the port and then
                        // exits with 0.
                        ActivateOtherInstance(parsedArgs.switchedDDE, parsedArgs.userSuppliedCLWorkspace, parsedArgs.Argv, port);
                        applicationStartupMutex.ReleaseMutex();
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Removing before adding leaves exactly one subscription of each handler however often
        /// this runs, because removing a delegate that is not attached does nothing.
        /// </summary>
        public static void AttachGlobalExceptionHandlers()
        {
            Application.ThreadException -= new System.Threading.ThreadExceptionEventHandler(OnThreadException);
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(OnUnhandledException);

            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(OnThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
        }

        public static void DetachGlobalExceptionHandlers()
        {
            Application.ThreadException -= new System.Threading.ThreadExceptionEventHandler(OnThreadException);
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(OnUnhandledException);
        }

        /// <summary>
        /// Nested cleanups: the crash reporter is deinitialized when the main run returns or
        /// throws, and after that the splash window is torn down and the trace log is closed,
        /// whatever happened. The attach and detach methods are stored as delegates on
        /// GlobalExceptionHandler, and the handlers are attached through it.
        /// </summary>
        static void RunAfterDDEInit(Mutex applicationStartupMutex, AvalancheAppArguments parsedArgs, int port)
        {
            //Open log File
            FileStream myTraceLog = null;
            TextWriterTraceListener traceListener = null;
            if (parsedArgs.switchedLogging)
            {
                // /LOG recreates Debug.log in the per-user data folder on each run.
                // FileShare.ReadWrite lets other processes open it while it is being written, and
                // the 8-byte buffer passes most writes straight to the file.
                myTraceLog = new FileStream(GetApplicationDataFile("Debug.log").FullName,
                                            FileMode.Create, FileAccess.Write, FileShare.ReadWrite, 8);
                traceListener = new TextWriterTraceListener(myTraceLog);
                Trace.Listeners.Add(traceListener);
            }
            try
            {
                CrashReporter.Instance.Init();

                GlobalExceptionHandler.AttachGlobalExceptionHandlersDelegate = AttachGlobalExceptionHandlers;
                GlobalExceptionHandler.DetachGlobalExceptionHandlersDelegate = DetachGlobalExceptionHandlers;
                GlobalExceptionHandler.AttachGlobalExceptionHandlers();

                try
                {
                    ApplicationMain.MainWithParsedArguments(applicationStartupMutex, parsedArgs, port);
                }
                finally
                {
                    CrashReporter.Instance.Deinit();
                }
            }
            finally {
                AvalancheResources.SplashWindow.Deinit();
                if (myTraceLog != null)
                {
                    // Flushing comes before removing the listener and closing the stream, so no
                    // trace text buffered in either of them is lost.
                    Trace.Flush();
                    myTraceLog.Flush();
                    Trace.Listeners.Remove(traceListener);
                    myTraceLog.Close();
                }
            }
        }

        /// <summary>
        /// Priority order: a DDE request wins, then a workspace to load, then data export (read
        /// again from the raw arguments), and otherwise a plain activation. Any failure is only
        /// logged, so the second launch still exits quietly.
        /// </summary>
        static void ActivateOtherInstance(bool switchedDDE, string userSuppliedCLWorkspace, string[] argv, int port)
        {
            try
            {
                AvalancheAppArguments parsedArgs = new AvalancheAppArguments(argv);
                using (ApplicationMain.RpcCommandListenerHandle rch = new ApplicationMain.RpcCommandListenerHandle(port))
                {
                    if (switchedDDE)
                    {
                        rch.ActivateDDE();
                    }
                    else
                    {
                        if (userSuppliedCLWorkspace != null)
                        {
                            rch.ActivateApplicationAndLoadWorkspace(userSuppliedCLWorkspace);
                        }
                        else
                        {
                            if(parsedArgs.switchedDataExport)
                            {
                                rch.ActivateDataExport(argv);
                            }
                            else
                            {
                                rch.ActivateApplication();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.Log(ex);
            }
        }

        static void IncMessageLoopCount()
        {
            Type ThreadContextClass = typeof(Application).GetNestedType("ThreadContext", BindingFlags.NonPublic);
            // A runtime whose Windows Forms has no thread context (Mono) keeps no such count.
            if (ThreadContextClass == null)
                return;
            MethodInfo fromCurrent = ThreadContextClass.GetMethod("FromCurrent", BindingFlags.NonPublic | BindingFlags.Static);
            object threadContext = fromCurrent.Invoke(null, new object[] { });
            FieldInfo messageLoopCountField = ThreadContextClass.GetField("messageLoopCount", BindingFlags.NonPublic | BindingFlags.Instance);
            messageLoopCountField.SetValue(threadContext, (int) messageLoopCountField.GetValue(threadContext) + 1);
        }

        /// <summary>
        /// Undoes one IncMessageLoopCount using the same reflection steps, and has the same
        /// dependence on the internal names.
        /// </summary>
        static void DecMessageLoopCount()
        {
            Type ThreadContextClass = typeof(Application).GetNestedType("ThreadContext", BindingFlags.NonPublic);
            // A runtime whose Windows Forms has no thread context (Mono) keeps no such count.
            if (ThreadContextClass == null)
                return;
            MethodInfo fromCurrent = ThreadContextClass.GetMethod("FromCurrent", BindingFlags.NonPublic | BindingFlags.Static);
            object threadContext = fromCurrent.Invoke(null, new object[] { });
            FieldInfo messageLoopCountField = ThreadContextClass.GetField("messageLoopCount", BindingFlags.NonPublic | BindingFlags.Instance);
            messageLoopCountField.SetValue(threadContext, (int) messageLoopCountField.GetValue(threadContext) - 1);
        }

        /// <summary>
        /// Covers exceptions on threads other than the Windows Forms loop. The user name is copied
        /// only when an enablements handler exists. The application exits only when Report returns
        /// true, and ExitingFromCrash is set before Application.Exit runs.
        /// </summary>
        static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Trace.WriteLine(e.ExceptionObject);
            if (EnablementsHandler.Instance != null)
                CrashReporter.Instance.Username = EnablementsHandler.Instance.Username;

            if (CrashReporter.Instance.Report(e.ExceptionObject))
            {
                CrashReporter.Instance.ExitingFromCrash = true;
                Application.Exit();
            }
        }

        /// <summary>
        /// Receives UI-thread exceptions, which the CatchException mode set in Main routes here,
        /// and handles them the same way as OnUnhandledException.
        /// </summary>
        static void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Trace.WriteLine(e.Exception);
            if (!(EnablementsHandler.Instance == null))
                CrashReporter.Instance.Username = EnablementsHandler.Instance.Username;

            if (CrashReporter.Instance.Report(e.Exception))
            {
                CrashReporter.Instance.ExitingFromCrash = true;
                Application.Exit();
            }
        }

        static void GenerateNativeImages(bool silent)
        {
            NGenSupport.Instance.GenerateNativeImages(silent);
        }

        /// <summary>
        /// Joins paths with backslashes and creates the fixed data folder under the user's roaming
        /// application-data folder on first use. fileName is appended as given, with no check.
        /// </summary>
        public static FileInfo GetApplicationDataFile(string fileName)
        {
            DirectoryInfo appDataDir =
                new DirectoryInfo(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                    "\\DalleZo Workstation Data");

            if (!appDataDir.Exists)
            {
                appDataDir.Create();
            }

            return new FileInfo(appDataDir.FullName + '\\' + fileName);
        }
    }
}
