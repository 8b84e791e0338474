/*
 * Starts the installer by checking the framework prerequisite, then either runs headless from
 * command-line flags or opens the SetupWindow wizard. Headless runs print their log to the parent
 * console, optionally save it to a --report file, and return an exit code: 0 for success, 1 for an
 * error, 2 when discovery finds no game, 3 when the plan cannot install. Main returns 4 when the
 * prerequisite is missing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ValheimModProject.Installer
{
    internal static class Program
    {
        [DllImport("user32.dll")]
        private static extern bool SetProcessDpiAwarenessContext(IntPtr context);

        [STAThread]
        private static int Main(string[] args)
        {
            // A nonzero prerequisite result ends the process before Run is reached.
            int prereq = WindowsPrerequisite.InstallIfNeeded(args);
            if (prereq != 0) return prereq;

            return Run(args);
        }

        /// <summary>
        /// NoInlining keeps Run from being compiled into Main, so the types it references are only
        /// loaded after the prerequisite check passes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int Run(string[] args)
        {
            // These switches must be set before any path handling, to turn off legacy path
            // handling and the long-path block.
            AppContext.SetSwitch("Switch.System.IO.UseLegacyPathHandling", false);
            AppContext.SetSwitch("Switch.System.IO.BlockLongPaths", false);
            // Any one of these four flags selects headless mode; the window is never created.
            if (Array.Exists(args, a => a == "--discover" || a == "--dry-run" || a == "--install" || a == "--uninstall"))
            {
            // Attaches to the parent process's console, so Console.WriteLine output reaches the
            // terminal that started this program.
            AttachConsole(-1);
            string reportPath = Value(args, "--report");
            try
            {
                int code = 0;
                string log;
                if (Array.IndexOf(args, "--discover") >= 0)
                {
                    var d = ValheimModProject.Shared.SteamDiscovery.DiscoverLocal();
                    log = "Detected Steam Libraries: " + d.Libraries.Count + Environment.NewLine +
                        string.Join(Environment.NewLine, System.Linq.Enumerable.Select(d.Games, g =>
                            "Valheim Found" + Environment.NewLine +
                            "Installation: " + g.Path + Environment.NewLine +
                            "Game Version: " + g.Version)) +
                        Environment.NewLine + string.Join(Environment.NewLine, d.Warnings);
                    // Exit code 2 when no installation was found; the log is still emitted.
                    if (d.Games.Count == 0) code = 2;
                }
                else
                {
                    string game = Value(args, "--game");
                    // The throw is caught below, giving exit code 1 with an ERROR line.
                    if (string.IsNullOrEmpty(game)) throw new ArgumentException("Supply --game followed by the selected Valheim directory.");
                    if (Array.IndexOf(args, "--uninstall") >= 0)
                    {
                        // With --dry-run, the removal only lists what it would remove.
                        log = string.Join(Environment.NewLine, InstallEngine.Uninstall(game, Array.IndexOf(args, "--dry-run") >= 0, true));
                    }
                    else
                    {
                        // --dry-run without --uninstall, and --install, both print the plan. Files
                        // are only written with --install and no --dry-run.
                        var plan = InstallEngine.Plan(game, InstallEngine.LoadPayload(), true);
                        log = plan.ToString();
                        if (!plan.CanInstall) code = 3;
                        else if (Array.IndexOf(args, "--install") >= 0 && Array.IndexOf(args, "--dry-run") < 0)
                        {
                            // Progress messages are discarded in headless mode; only the final log
                            // is printed.
                            InstallEngine.Install(plan, delegate(string line, int percent) { }, null, true);
                            log += Environment.NewLine + "Installation complete.";
                        }
                    }
                }
                Emit(reportPath, log);
                return code;
            }
            catch (Exception ex) { Emit(reportPath, "ERROR: " + ex.Message); return 1; }
            }

            // Requests the -4 DPI awareness context. Windows versions without this export throw
            // EntryPointNotFoundException, which is ignored.
            try { SetProcessDpiAwarenessContext(new IntPtr(-4)); } catch (EntryPointNotFoundException) { }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The wizard opens in removal mode when the executable's file name is "Uninstall",
            // ignoring case, as with Uninstall.exe.
            Application.Run(new SetupWindow(System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().Location).Equals("Uninstall", StringComparison.OrdinalIgnoreCase)));
            return 0;
        }

        private static string Value(string[] args, string key)
        {
            // Returns the argument after the key, or null when the key is absent or last. For
            // example, { "--game", "D:\G" } gives "D:\G".
            int i = Array.IndexOf(args, key);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }
        [DllImport("kernel32.dll")] private static extern bool AttachConsole(int processId);
        private static void Emit(string report, string value)
        {
            // The report file is overwritten when a path was given; the text is printed to the
            // console in every case.
            if (!string.IsNullOrWhiteSpace(report)) System.IO.File.WriteAllText(report, value);
            Console.WriteLine(value);
        }
    }
}
