/*
 * Tests the installer in three ways. InstallEngine and the shared validation and discovery helpers
 * run directly against a temporary game folder that is new for each test. The built Installer.exe
 * is launched under mono with a chosen registry folder, and tests check its output and exit codes.
 * The SetupWindow wizard runs in the test process and is driven by button clicks. The constructor
 * creates the folder and Dispose deletes it, so no disk state carries from one test to another.
 * The File, Payload and Install helpers build payloads in memory and run a plan against that
 * folder without validation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ValheimModProject.Shared;
using Xunit;

namespace ValheimModProject.Installer.Tests
{
    /// <summary>
    /// The engine runs on real temporary folders with validate: false (this machine's paths have
    /// no drive letter, so ValheimValidation refuses every folder); the command line and the
    /// wizard run as built, under Mono and Xvfb.
    /// </summary>
    public sealed class InstallerTests : IDisposable
    {
        /// <summary>
        /// Forward-slash relative path of the mod DLL. It is the payload key, the manifest entry
        /// and, through At, the file on disk.
        /// </summary>
        const string ModPath = "BepInEx/plugins/ValheimModProject/ValheimModMenu.dll";
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each test instance gets its own
        /// folder name.
        /// </summary>
        readonly string game = Path.Combine(Path.GetTempPath(), "vmp-" + Guid.NewGuid().ToString("N"));
        public InstallerTests() { Directory.CreateDirectory(game); }
        /// <summary>
        /// An IOException during deletion is ignored so cleanup cannot turn a test's own result
        /// into a failure; the folder is then left in the temp directory.
        /// </summary>
        public void Dispose() { try { Directory.Delete(game, true); } catch (IOException) { } }

        /// <summary>
        /// The shared flag sets both Component and Shared. For example, File("winhttp.dll", "ours",
        /// true) gives component "BepInEx runtime" and Shared true. Data holds the UTF-8 bytes, so
        /// Read returns the same text.
        /// </summary>
        static PayloadFile File(string path, string text, bool shared = false) => new PayloadFile { RelativePath = path, Component = shared ? "BepInEx runtime" : "Mod", Shared = shared, Data = Encoding.UTF8.GetBytes(text) };
        /// <summary>
        /// Every payload starts with the owned mod DLL and the shared BepInEx.cfg, followed by any
        /// extra files.
        /// </summary>
        static List<PayloadFile> Payload(string mod, params PayloadFile[] more) => new[] { File(ModPath, mod), File("BepInEx/config/BepInEx.cfg", "[Logging]", true) }.Concat(more).ToList();
        string At(string relative) => Path.Combine(game, relative);
        string Read(string relative) => System.IO.File.ReadAllText(At(relative));
        /// <summary>
        /// Parent directories are created first because File.WriteAllText does not create them.
        /// </summary>
        void Write(string relative, string text) { Directory.CreateDirectory(Path.GetDirectoryName(At(relative))); System.IO.File.WriteAllText(At(relative), text); }
        /// <summary>
        /// Plan and Install both run with validate false. Progress is ignored, and the optional
        /// fault callback receives an int count (see AFaultRollsBackEveryWrittenFile). The plan is
        /// returned so tests can inspect its steps.
        /// </summary>
        InstallPlan Install(List<PayloadFile> payload, Action<int> fault = null) { var plan = InstallEngine.Plan(game, payload, false); InstallEngine.Install(plan, delegate { }, fault, false); return plan; }
        /// <summary>
        /// Single throws unless exactly one step targets the path, so each call also checks that
        /// the plan has one step per file.
        /// </summary>
        string Action(InstallPlan plan, string relative) => plan.Steps.Single(s => s.File.RelativePath == relative).Action;

        // Install writes the payload and a manifest that owns only the project's files.
        [Fact]
        public void InstallWritesPayloadAndManifest()
        {
            Install(Payload("v1"));
            Assert.Equal("v1", Read(ModPath));
            var manifest = InstallEngine.ReadManifest(game);
            Assert.True(manifest.Files.Single(f => f.RelativePath == ModPath).Owned);
            // The shared config is recorded as Shared but not Owned, and that is what lets
            // uninstall keep it.
            var cfg = manifest.Files.Single(f => f.RelativePath == "BepInEx/config/BepInEx.cfg");
            Assert.True(cfg.Shared); Assert.False(cfg.Owned);
        }

        // A dry run changes nothing; removal deletes owned files and keeps shared ones.
        [Fact]
        public void UninstallRemovesOwnedFilesAndKeepsShared()
        {
            Install(Payload("v1"));
            // A true second argument makes this a dry run: the report lists REMOVE lines and the
            // file stays on disk.
            Assert.Contains("REMOVE " + ModPath, InstallEngine.Uninstall(game, true, false));
            Assert.True(System.IO.File.Exists(At(ModPath)));
            var report = InstallEngine.Uninstall(game, false, false);
            Assert.Contains("PRESERVE shared or reused BepInEx/config/BepInEx.cfg", report);
            Assert.False(System.IO.File.Exists(At(ModPath)));
            Assert.True(System.IO.File.Exists(At("BepInEx/config/BepInEx.cfg")));
            // With nothing owned left to track, the manifest itself is deleted. Compare
            // UninstallPreservesModifiedFiles, where it stays.
            Assert.False(System.IO.File.Exists(At(InstallEngine.ManifestPath)));
        }

        /// <summary>
        /// Checks how a plan treats files that already exist before and after an install.
        /// </summary>
        [Fact]
        public void PlanChoosesAnActionForEachExistingFile()
        {
            Write("ValheimModProject/readme.txt", "mine");
            Write("ValheimModProject/same.txt", "same");
            Write("winhttp.dll", "other loader");
            // There is no manifest yet. A different readme.txt is blocked rather than overwritten,
            // an identical same.txt is reused, and a different shared winhttp.dll is blocked.
            var first = InstallEngine.Plan(game, Payload("v1", File("ValheimModProject/readme.txt", "theirs"), File("ValheimModProject/same.txt", "same"), File("winhttp.dll", "ours", true)), false);
            Assert.Equal("install", Action(first, ModPath));
            Assert.Equal("blocked", Action(first, "ValheimModProject/readme.txt"));
            Assert.Equal("reuse", Action(first, "ValheimModProject/same.txt"));
            Assert.Equal("blocked", Action(first, "winhttp.dll"));
            // A single blocked step is enough to make CanInstall false, and the shared-file
            // conflict appears in Errors.
            Assert.False(first.CanInstall);
            Assert.Contains("A different shared file already exists at winhttp.dll. It will not be overwritten.", first.Errors);

            Install(Payload("v1"));
            // Planning the same v1 content again leaves the installed file as "keep".
            Assert.Equal("keep", Action(InstallEngine.Plan(game, Payload("v1"), false), ModPath));
            var update = InstallEngine.Plan(game, Payload("v2"), false);
            // New content over an owned file gives "backup and replace". The shared config already
            // matches, so it is "reuse".
            Assert.Equal("backup and replace", Action(update, ModPath));
            Assert.Equal("reuse", Action(update, "BepInEx/config/BepInEx.cfg"));
        }

        [Fact]
        public void ReinstallKeepsTheFirstOriginalBackupThatUninstallRestores()
        {
            Install(Payload("v1"));
            Write(ModPath, "edited once");
            Install(Payload("v2"));
            Write(ModPath, "edited twice");
            // The trace is: v1 installs; the user edit "edited once" is backed up when v2 replaces
            // it; the v3 install over "edited twice" does not replace that backup. Uninstall then
            // restores "edited once", the content that stood before the project's second write.
            Install(Payload("v3"));
            var entry = InstallEngine.ReadManifest(game).Files.Single(f => f.RelativePath == ModPath);
            // OriginalBackup is stored relative to the game folder, so the Read helper can open
            // it.
            Assert.Equal("edited once", Read(entry.OriginalBackup));
            Assert.Contains("RESTORE backup " + ModPath, InstallEngine.Uninstall(game, false, false));
            Assert.Equal("edited once", Read(ModPath));
        }

        [Fact]
        public void UninstallPreservesModifiedFiles()
        {
            Install(Payload("v1"));
            Write(ModPath, "changed by the user");
            // The file no longer matches what was installed, so uninstall reports it and leaves
            // the user's text in place.
            Assert.Contains("PRESERVE modified " + ModPath, InstallEngine.Uninstall(game, false, false));
            Assert.Equal("changed by the user", Read(ModPath));
            // Single proves that the manifest now holds only the preserved file; the entry for the
            // shared config has been dropped.
            Assert.Equal(ModPath, InstallEngine.ReadManifest(game).Files.Single().RelativePath);
        }

        [Fact]
        public void AFaultRollsBackEveryWrittenFile()
        {
            Install(Payload("v1"));
            var before = System.IO.File.ReadAllBytes(At(InstallEngine.ManifestPath));
            // The callback throws at count 3, during a three-file payload (mod, config, notes).
            // The exception propagates unchanged, and the asserts below check that the mod, the
            // new notes file and the manifest bytes are all as before.
            Assert.Throws<InvalidOperationException>(() => Install(Payload("v2", File("ValheimModProject/notes.txt", "new")), count => { if (count == 3) throw new InvalidOperationException("fault"); }));
            Assert.Equal("v1", Read(ModPath));
            Assert.False(System.IO.File.Exists(At("ValheimModProject/notes.txt")));
            Assert.Equal(before, System.IO.File.ReadAllBytes(At(InstallEngine.ManifestPath)));
        }

        [Fact]
        public void InstallRefusesFilesChangedAfterReview()
        {
            Install(Payload("v1"));
            var reviewed = InstallEngine.Plan(game, Payload("v2"), false);
            Write(ModPath, "changed after review");
            // The plan captured the disk as it was when reviewed. Writing to a planned file
            // afterwards makes Install refuse with this IOException, and the user's change
            // survives.
            var error = Assert.Throws<IOException>(() => InstallEngine.Install(reviewed, delegate { }, null, false));
            Assert.Equal("Files changed after review. Rescan before installing.", error.Message);
            Assert.Equal("changed after review", Read(ModPath));
        }

        /// <summary>
        /// Each case should throw IOException: empty, absolute, parent traversal, doubled slash,
        /// drive-relative, trailing dot, trailing space, and the reserved device names con (even
        /// with an extension) and LPT1.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("/etc/passwd")]
        [InlineData("BepInEx/../../outside.txt")]
        [InlineData("BepInEx//core.dll")]
        [InlineData("C:temp.txt")]
        [InlineData("BepInEx/name.")]
        [InlineData("BepInEx/name ")]
        [InlineData("BepInEx/con.txt")]
        [InlineData("BepInEx/LPT1")]
        public void SafePathRefusesPathsThatLeaveOrAliasTheGameFolder(string relative)
        {
            Assert.Throws<IOException>(() => InstallEngine.SafePath(game, relative));
        }

        /// <summary>
        /// The cases are: a wrong Project; an owned claim on a BepInEx core file; two paths that
        /// differ only in case (the JSON escape \/ decodes to /, giving a.txt and A.txt); and a
        /// backup path under BepInEx.
        /// </summary>
        [Theory]
        [InlineData("{\"Project\":\"Other\",\"Schema\":1,\"Files\":[]}", "The installed-files manifest is invalid.")]
        [InlineData("{\"Project\":\"ValheimModProject\",\"Schema\":1,\"Files\":[{\"RelativePath\":\"BepInEx/core/BepInEx.dll\",\"Owned\":true}]}", "The installation manifest claims an unrelated or shared file.")]
        [InlineData("{\"Project\":\"ValheimModProject\",\"Schema\":1,\"Files\":[{\"RelativePath\":\"ValheimModProject/a.txt\"},{\"RelativePath\":\"ValheimModProject\\/A.txt\"}]}", "The installation manifest contains a duplicate path.")]
        [InlineData("{\"Project\":\"ValheimModProject\",\"Schema\":1,\"Files\":[{\"RelativePath\":\"ValheimModProject/a.txt\",\"OriginalBackup\":\"BepInEx/a.bak\"}]}", "Invalid backup path in manifest.")]
        public void ReadManifestRejectsInvalidManifests(string json, string message)
        {
            Write(InstallEngine.ManifestPath, json);
            Assert.Equal(message, Assert.Throws<IOException>(() => InstallEngine.ReadManifest(game)).Message);
        }

        [Fact]
        public void CheckRuntimeReportsMissingAndForeignLoaders()
        {
            string error;
            // On an empty folder the summary reports BepInEx missing and the out error explains
            // the requirement.
            Assert.Equal("BepInEx: missing. Jotunn: optional and unused.", InstallEngine.CheckRuntime(game, out error));
            Assert.StartsWith("A compatible BepInEx 5 Mono runtime is required.", error);
            Directory.CreateDirectory(At("BepInEx/core"));
            // The test assembly copied as BepInEx.dll is a file that exists but is not accepted,
            // so the runtime is reported as incompatible or incomplete.
            System.IO.File.Copy(typeof(InstallerTests).Assembly.Location, At("BepInEx/core/BepInEx.dll"));
            Assert.Equal("BepInEx: incompatible or incomplete.", InstallEngine.CheckRuntime(game, out error));
            Assert.Contains("outside this package's compatibility checks", error);
            // Unlike the other plans here, this one runs with validate true, and it cannot
            // install.
            var plan = InstallEngine.Plan(game, Payload("v1"), true);
            Assert.False(plan.CanInstall);
        }

        [Fact]
        public void PeMachineReadsTheHeaderMachineField()
        {
            // This builds a minimal PE image: "MZ" at 0, e_lfanew at 0x3C pointing to offset 64,
            // "PE\0\0" at 64, and the little-endian machine field at 68, so bytes 0x64 0x86 read
            // as 0x8664 (x64).
            var image = new byte[128]; image[0] = (byte)'M'; image[1] = (byte)'Z'; image[0x3C] = 64;
            image[64] = (byte)'P'; image[65] = (byte)'E'; image[68] = 0x64; image[69] = 0x86;
            System.IO.File.WriteAllBytes(At("x64.dll"), image);
            Assert.Equal(0x8664, ValheimValidation.PeMachine(At("x64.dll")));
            // A broken PE signature gives 0, and so does a two-byte file too short for any header.
            image[65] = (byte)'X'; System.IO.File.WriteAllBytes(At("bad.dll"), image);
            Assert.Equal(0, ValheimValidation.PeMachine(At("bad.dll")));
            System.IO.File.WriteAllBytes(At("short.dll"), new byte[] { (byte)'M', (byte)'Z' });
            Assert.Equal(0, ValheimValidation.PeMachine(At("short.dll")));
        }

        /// <summary>
        /// Each malformed input must produce FormatException with exactly this message.
        /// </summary>
        [Theory]
        [InlineData("\"a\" \"unterminated", "Unterminated Steam configuration string.")]
        [InlineData("\"a\" { \"b\" \"c\"", "Missing closing brace.")]
        [InlineData("}", "Unexpected closing brace.")]
        [InlineData("\"a\"", "Missing value for a.")]
        [InlineData("{ }", "Missing key before object.")]
        public void VdfParserRejectsMalformedText(string text, string message)
        {
            Assert.Equal(message, Assert.Throws<FormatException>(() => Vdf.Parse(text)).Message);
        }

        /// <summary>
        /// Serves discovery reads from a dictionary keyed by forward-slash paths that begin at the
        /// drive letter.
        /// </summary>
        sealed class MemoryFiles : IDiscoveryFiles
        {
            public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
            /// <summary>
            /// Backslashes become slashes, and the text is cut one character before ":/" so it
            /// starts at the drive letter. For example, C:\Steam\steamapps\libraryfolders.vdf
            /// becomes C:/Steam/steamapps/libraryfolders.vdf. A path with no ":/" makes Substring
            /// throw.
            /// </summary>
            static string Key(string path) => path.Replace('\\', '/').Substring(path.Replace('\\', '/').IndexOf(":/", StringComparison.Ordinal) - 1);
            public bool FileExists(string path) => Files.ContainsKey(Key(path));
            public string ReadText(string path) => Files[Key(path)];
        }

        // Discovery: libraries from libraryfolders.vdf, Valheim from its appmanifest.
        [Fact]
        public void DiscoverFindsLibrariesAndValheim()
        {
            var files = new MemoryFiles();
            // The VDF has a leading // comment, two numbered library entries and a non-library
            // "contentstatsid" key. The doubled C# escapes leave C:\\Steam in the text. Only the
            // two libraries are counted.
            files.Files["C:/Steam/steamapps/libraryfolders.vdf"] = "// comment\n\"libraryfolders\" { \"0\" { \"path\" \"C:\\\\Steam\" } \"1\" { \"path\" \"D:\\\\Games\" } \"contentstatsid\" \"5\" }";
            // The manifest for app 892970 is in the second library, and its buildid 123 becomes
            // the version "Steam build 123".
            files.Files["D:/Games/steamapps/appmanifest_892970.acf"] = "\"AppState\" { \"appid\" \"892970\" \"installdir\" \"Valheim\" \"buildid\" \"123\" }";
            // The third argument answers null for every path.
            var result = SteamDiscovery.Discover(new[] { @"C:\Steam" }, files, path => null);
            Assert.Equal(2, result.Libraries.Count);
            var found = Assert.Single(result.Games);
            Assert.EndsWith("Valheim", found.Path);
            Assert.Equal("Steam build 123", found.Version);
            // An installdir of ".." is refused: no game is reported, and a warning is added
            // instead.
            files.Files["D:/Games/steamapps/appmanifest_892970.acf"] = "\"AppState\" { \"appid\" \"892970\" \"installdir\" \"..\" }";
            var refused = SteamDiscovery.Discover(new[] { @"C:\Steam" }, files, path => null);
            Assert.Empty(refused.Games);
            Assert.Contains("Rejected unsafe install directory in a Valheim manifest.", refused.Warnings);
        }

        /// <summary>
        /// Walks up from the test output folder until a directory holds ValheimModProject.slnx. If
        /// none does, dir becomes null and FullName throws.
        /// </summary>
        static string Repository()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!System.IO.File.Exists(Path.Combine(dir.FullName, "ValheimModProject.slnx"))) dir = dir.Parent;
            return dir.FullName;
        }
        static string Program() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Installer.exe");
        static Process Start(string program, string registry, params string[] args)
        {
            // Each argument is wrapped in double quotes so that paths with spaces stay single
            // arguments for mono. Standard output is redirected so Run can read it.
            var info = new ProcessStartInfo("mono", "\"" + program + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // Mono's registry emulation reads from this folder. The default is the repository's
            // stubs/mono-registry; MissingFrameworkShowsTheBoxAndExitsFour passes an empty folder
            // instead.
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry ?? Path.Combine(Repository(), "stubs", "mono-registry");
            return Process.Start(info);
        }
        static int Run(out string output, params string[] args)
        {
            using (var process = Start(Program(), null, args))
            {
                // Standard output is read to the end before WaitForExit, so a full output pipe
                // cannot stall the child process.
                output = process.StandardOutput.ReadToEnd(); process.WaitForExit();
                return process.ExitCode;
            }
        }

        // The embedded payload: the bundled runtime passes CheckRuntime, the
        // mod on disk is the built one, and uninstall keeps the shared runtime.
        [Fact]
        public void EmbeddedPayloadInstallsTheModAndAWorkingRuntime()
        {
            var payload = InstallEngine.LoadPayload();
            Install(payload);
            string error;
            InstallEngine.CheckRuntime(game, out error);
            Assert.Null(error);
            // The built DLL is found under the folder above the test output folder, such as a
            // configuration name, then netstandard2.1.
            string built = Path.Combine(Repository(), "002_ValheimModProject", "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "netstandard2.1", "ValheimModMenu.dll");
            Assert.Equal(System.IO.File.ReadAllBytes(built), System.IO.File.ReadAllBytes(At(ModPath)));
            InstallEngine.Uninstall(game, false, false);
            Assert.False(System.IO.File.Exists(At(ModPath)));
            Assert.True(System.IO.File.Exists(At("BepInEx/core/BepInEx.dll")));
            Assert.True(System.IO.File.Exists(At("winhttp.dll")));
            string output;
            // A dry run of the real program on this folder exits 3 with the local-folder message.
            // Under --uninstall, the same message exits 1 (see
            // CommandLineErrorsPrintErrorAndExitOne).
            Assert.Equal(3, Run(out output, "--dry-run", "--game", game));
            Assert.Contains("Choose a local Windows game directory.", output);
        }

        // --discover: no Steam here, so exit 2 with the report written.
        [Fact]
        public void DiscoverCommandReportsAndExitsTwoWithoutGames()
        {
            string output, report = At("report.txt");
            // With no Steam found, the exit code is 2, and stdout and the report file both start
            // with the library line.
            Assert.Equal(2, Run(out output, "--discover", "--report", report));
            Assert.StartsWith("Detected Steam Libraries: ", output);
            Assert.StartsWith("Detected Steam Libraries: ", System.IO.File.ReadAllText(report));
        }

        // The command line: each failure prints ERROR and exits 1.
        [Fact]
        public void CommandLineErrorsPrintErrorAndExitOne()
        {
            string output, report = At("report.txt");
            Assert.Equal(1, Run(out output, "--install", "--report", report));
            // The report file holds only the ERROR line, as the exact equality shows.
            Assert.Equal("ERROR: Supply --game followed by the selected Valheim directory.", System.IO.File.ReadAllText(report));
            Assert.Equal(1, Run(out output, "--uninstall", "--dry-run", "--game", game));
            Assert.StartsWith("ERROR: Choose a local Windows game directory.", output);
        }

        // Without the .NET 4.8 Release value the program shows the box and exits 4.
        [Fact]
        public void MissingFrameworkShowsTheBoxAndExitsFour()
        {
            // An empty registry folder lacks the .NET 4.8 Release value.
            Directory.CreateDirectory(At("empty-registry"));
            using (var process = Start(Program(), At("empty-registry"), "--discover"))
            {
                // Waits for the window titled "Dependencies Missing" and sends Return to close it.
                // Only then can the process exit with 4 within 30 seconds.
                Assert.True(Xdotool("search --sync --name \"Dependencies Missing\" key --window %1 Return"));
                Assert.True(process.WaitForExit(30000));
                Assert.Equal(4, process.ExitCode);
            }
        }
        /// <summary>
        /// timeout 30 stops xdotool from waiting forever for a window that never appears. The
        /// method returns true only when xdotool exits 0.
        /// </summary>
        static bool Xdotool(string args)
        {
            using (var tool = Process.Start(new ProcessStartInfo("timeout", "30 xdotool " + args) { UseShellExecute = false }))
            { tool.WaitForExit(); return tool.ExitCode == 0; }
        }

        /// <summary>
        /// A depth-first search that returns the first Button with this text, or null. Controls
        /// that are not a match, including Buttons with other text, are searched into.
        /// </summary>
        static Button FindButton(Control root, string text) => root.Controls.Cast<Control>().Select(c => c as Button != null && c.Text == text ? (Button)c : FindButton(c, text)).FirstOrDefault(b => b != null);
        /// <summary>
        /// Reads the private instance field pageLabel by reflection to get the current page title.
        /// </summary>
        static string PageLabel(SetupWindow window) => ((Label)typeof(SetupWindow).GetField("pageLabel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window)).Text;

        // The wizard opens on its welcome page and CONTINUE moves to FIND VALHEIM.
        [Fact]
        public void WizardMovesFromWelcomeToFindValheim()
        {
            using (var window = new SetupWindow(false))
            {
                window.Show();
                Assert.Equal("1 / 5   WELCOME", PageLabel(window));
                FindButton(window, "CONTINUE").PerformClick();
                Assert.Equal("2 / 5   FIND VALHEIM", PageLabel(window));
                // The RESCAN button's grandparent holds exactly one TextBox, which shows the
                // discovery report.
                Assert.Contains("Detected Steam Libraries: ", FindButton(window, "RESCAN").Parent.Parent.Controls.OfType<TextBox>().Single().Text);
                window.Close();
            }
        }

        // The UNINSTALL button switches modes, and a copy started as Uninstall opens in
        // uninstall mode.
        [Fact]
        public void UninstallModeFromTheButtonAndFromTheProgramName()
        {
            using (var window = new SetupWindow(false))
            {
                window.Show();
                FindButton(window, "UNINSTALL").PerformClick();
                Assert.Equal("Valheim Mod Menu — Uninstall", window.Text);
                Assert.Equal("2 / 5   FIND VALHEIM", PageLabel(window));
                window.Close();
            }
            Directory.CreateDirectory(At("ValheimModProject"));
            // Installer.exe is copied under the name Uninstall.exe and started with no arguments.
            System.IO.File.Copy(Program(), At("ValheimModProject/Uninstall.exe"));
            using (var process = Start(At("ValheimModProject/Uninstall.exe"), null))
            {
                // The regex uses .+ in place of the title's em dash. The window stays open, so
                // finally kills the process whether or not the search succeeds.
                try { Assert.True(Xdotool("search --sync --name \"^Valheim Mod Menu .+ Uninstall$\"")); }
                finally { process.Kill(); }
            }
        }
    }
}
