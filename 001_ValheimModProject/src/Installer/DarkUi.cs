/*
 * Runs the installer's five-page wizard as a dark Windows Forms window, and checks the .NET
 * Framework prerequisite before it opens. SetupWindow keeps a single page index and rebuilds the
 * whole content panel through Render on every move. The find page scans Steam libraries and
 * validates the chosen folder. The review page asks InstallEngine for an install plan or an
 * uninstall preview. Next then runs the real install or removal on a worker thread, with the busy
 * flag locking navigation and closing until it ends. WindowsPrerequisite reads the registry in
 * both views to decide whether the framework is present.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Linq;
using ValheimModProject.Shared;

namespace ValheimModProject.Installer
{
    /// <summary>
    /// Page indices 0 to 4 are welcome, find, components, review and complete. The uninstall flag
    /// changes each page's wording, what page 3 previews, and what page 4 reports.
    /// </summary>
    internal sealed class SetupWindow : Form
    {
        /// <summary>
        /// Starts from the constructor argument but can be flipped later by the mode buttons on
        /// page 0, so every page reads it at render time.
        /// </summary>
        private bool uninstall;
        private static readonly Color Background = Color.FromArgb(19, 22, 28);
        private static readonly Color Surface = Color.FromArgb(28, 33, 41);
        private static readonly Color TextColor = Color.FromArgb(231, 235, 241);
        private static readonly Color Muted = Color.FromArgb(155, 167, 184);
        private static readonly Color Accent = Color.FromArgb(99, 213, 179);
        /// <summary>
        /// Indexed by page. Render swaps index 3 to "UNINSTALL" in removal mode instead of using
        /// this entry.
        /// </summary>
        private readonly string[] pages = new string[] { "WELCOME", "FIND VALHEIM", "COMPONENTS", "INSTALL", "COMPLETE" };
        private readonly Panel content = new Panel();
        private readonly Label title = new Label();
        private readonly Label subtitle = new Label();
        private readonly Label pageLabel = new Label();
        private readonly Button back = MakeButton("BACK");
        private readonly Button next = MakeButton("CONTINUE");
        private readonly Button close = MakeButton("CLOSE");
        /// <summary>
        /// Driven as a coarse step indicator (page * 25) by Render, and as a fine percentage by the
        /// install callback in Next.
        /// </summary>
        private readonly DarkProgress progress = new DarkProgress();
        /// <summary>
        /// Recreated each time page 1 is rendered, so it only refers to a live control while that
        /// page is shown.
        /// </summary>
        private ComboBox installations;
        /// <summary>
        /// Shared by pages 1 and 3. ValidateSelection and the install progress callback write into
        /// whichever box was built last.
        /// </summary>
        private TextBox details;
        /// <summary>
        /// Set from the combo selection, from Browse, or in the constructor for an uninstaller
        /// sitting in the project folder. It stays across page changes.
        /// </summary>
        private string selectedGame;
        private DiscoveryResult discovery;
        /// <summary>
        /// Built when leaving page 1 in install mode and rebuilt on page 3. SelectMode clears it,
        /// so page 2 then shows no dependency status.
        /// </summary>
        private InstallPlan plan;
        private int page;
        /// <summary>
        /// True only while the page 3 work runs. Back, mode switching and repeated Next are
        /// ignored, and the form refuses to close.
        /// </summary>
        private bool busy;
        /// <summary>
        /// Text shown on page 4, filled by the worker task in Next.
        /// </summary>
        private string finalLog = "";
        /// <summary>
        /// Keyed by point size, so each size gets one Font for the window's lifetime.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<float, Font> fonts = new System.Collections.Generic.Dictionary<float, Font>();

        public SetupWindow(bool uninstall)
        {
            this.uninstall = uninstall;
            Text = uninstall ? "Valheim Mod Menu — Uninstall" : "Valheim Mod Menu — Offline Setup";
            BackColor = Background;
            ForeColor = TextColor;
            Font = new Font("Segoe UI", 10);
            // With a 96 DPI base, the fixed sizes below scale with the screen; at 144 DPI the 900
            // x 630 client becomes 1350 x 945.
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScaleDimensions = new SizeF(96f, 96f);
            ClientSize = new Size(900, 630);
            MinimumSize = new Size(800, 580);
            StartPosition = FormStartPosition.CenterScreen;
            TableLayoutPanel root = new TableLayoutPanel() { Dock = DockStyle.Fill, RowCount = 4, ColumnCount = 1, Padding = new Padding(32) };
            // Rows hold the header (92 px), the content (all remaining height), the progress bar
            // (24 px) and the navigation bar (56 px).
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 92)); root.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); root.RowStyles.Add(new RowStyle(SizeType.Absolute, 24)); root.RowStyles.Add(new RowStyle(SizeType.Absolute, 56));
            Panel header = new Panel() { Dock = DockStyle.Fill };
            title.Text = "VALHEIM / MOD MENU"; title.Font = new Font("Segoe UI Semibold", 22); title.AutoSize = true; title.Location = new Point(0, 0);
            subtitle.ForeColor = Muted; subtitle.AutoSize = true; subtitle.Location = new Point(2, 45);
            subtitle.Text = "1.0.2     •     " + (uninstall ? "UNINSTALL" : "OFFLINE SETUP") + "     •     WINDOWS 64-BIT";
            header.Controls.Add(title); header.Controls.Add(subtitle); root.Controls.Add(header, 0, 0);
            content.Dock = DockStyle.Fill; content.BackColor = Surface; content.Padding = new Padding(24); root.Controls.Add(content, 0, 1);
            progress.Dock = DockStyle.Fill; progress.Maximum = 100; root.Controls.Add(progress, 0, 2);
            TableLayoutPanel navBar = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 1, Padding = new Padding(0, 12, 0, 0) };
            navBar.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // Three fixed 126 px columns hold Back, Next and Close; the page label takes the rest
            // of the width.
            for (int i = 0; i < 3; i++) navBar.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 126));
            pageLabel.Dock = DockStyle.Fill; pageLabel.ForeColor = Muted; pageLabel.TextAlign = ContentAlignment.MiddleLeft;
            navBar.Controls.Add(pageLabel, 0, 0);
            back.Dock = next.Dock = close.Dock = DockStyle.Right;
            navBar.Controls.Add(back, 1, 0); navBar.Controls.Add(next, 2, 0); navBar.Controls.Add(close, 3, 0);
            next.BackColor = Accent; next.ForeColor = Background;
            // Back does nothing on page 0 or while work is running; otherwise it steps back one
            // page and rebuilds.
            back.Click += delegate { if (!busy && page > 0) { page--; Render(); } };
            close.Click += delegate { Close(); };
            // Next catches its own exceptions, so the awaited task does not fault this handler.
            next.Click += async delegate { await Next(); };
            // Blocks closing by any route, including the title bar, while the install or removal
            // runs.
            FormClosing += delegate(object s, FormClosingEventArgs e) { if (busy) e.Cancel = true; };
            root.Controls.Add(navBar, 0, 3);
            Controls.Add(root);
            // An uninstaller run from a folder named ValheimModProject preselects that folder's
            // parent as the game. For example, D:\Game\ValheimModProject\Uninstall.exe gives
            // D:\Game.
            if (uninstall)
            {
                string dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                if (System.IO.Path.GetFileName(dir).Equals("ValheimModProject", StringComparison.OrdinalIgnoreCase))
                    selectedGame = System.IO.Path.GetDirectoryName(dir);
            }
            Render();
        }

        private static Button MakeButton(string text)
        {
            // Flat style with a zero border lets BackColor fill the whole button; callers recolor
            // the accent buttons after creation.
            return new DarkButton { Text = text, AccessibleName = text, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(43, 51, 63), ForeColor = TextColor, Height = 40, Margin = new Padding(6, 0, 0, 0), Cursor = Cursors.Hand, AutoSize = false, FlatAppearance = { BorderSize = 0 } };
        }
        // Disposing a control leaves its font alive, so each page font is made once and shared.
        private Font PageFont(float size)
        {
            // Repeated requests for the same size, such as the size-20 headings, return the same
            // instance instead of allocating a new Font.
            Font font; if (!fonts.TryGetValue(size, out font)) fonts[size] = font = new Font("Segoe UI", size); return font;
        }
        private Label LabelText(string text, float size = 11)
        {
            // Large headings (over 14 pt) get a 48 px row; smaller text gets 66 px.
            return new Label { Text = text, ForeColor = TextColor, Font = PageFont(size), Dock = DockStyle.Top, AutoSize = false, Height = size > 14 ? 48 : 66, Padding = new Padding(0, 4, 0, 4) };
        }
        private TextBox ReportBox(string text)
        {
            return new TextBox { Text = text, Multiline = true, ReadOnly = true, TabStop = false, HideSelection = true, ScrollBars = ScrollBars.Vertical, BorderStyle = BorderStyle.None, BackColor = Surface, ForeColor = TextColor, Dock = DockStyle.Fill, Font = PageFont(10), Margin = new Padding(0, 12, 0, 0) };
        }
        private void Render()
        {
            // Controls.Clear does not dispose the removed controls, so they are disposed first to
            // release their handles. Their fonts are the shared PageFont ones.
            foreach (Control c in content.Controls.Cast<Control>().ToArray()) c.Dispose();
            content.Controls.Clear();
            // Page 2 shows "3 / 5   COMPONENTS"; page 3 in removal mode shows "4 / 5   UNINSTALL".
            pageLabel.Text = (page + 1) + " / 5   " + (uninstall && page == 3 ? "UNINSTALL" : pages[page]);
            // Back is offered only on pages 1 to 3. Page 4 leaves only Close, and page 3 may
            // disable Next again below.
            back.Enabled = page > 0 && page < 4; close.Enabled = true; next.Enabled = true;
            next.Visible = page < 4; back.Visible = page < 4;
            next.Text = page == 3 ? (uninstall ? "UNINSTALL" : "INSTALL") : "CONTINUE";
            // Page 0 gives 0 and page 4 gives 100. During an install, Next's callback overrides
            // this with the engine's percentage.
            progress.Value = page * 25;
            // Each page adds its Fill control before its Top or Bottom controls because WinForms
            // docks controls in reverse order of addition. Adding the heading last lets it claim
            // the top strip first.
            Panel panel = new Panel { Dock = DockStyle.Fill };
            content.Controls.Add(panel);
            if (page == 0)
            {
                panel.Controls.Add(ReportBox(uninstall ? "Remove Valheim Mod Menu from a selected game installation.\r\n\r\nYou will review the owned-file removal plan before confirming. Shared loaders, other mods, settings, bookmarks and saves remain. Modified project files are preserved.\r\n\r\nChoose UNINSTALL below, or CONTINUE, to find the game and review removal." : "Explore your world, on your terms.\r\n\r\nA dark in-game menu with dynamic item and prefab databases, player tools, crafting, weather, map bookmarks and local diagnostics.\r\n\r\nInsert opens the menu. Settings are stored locally.\r\n\r\nThe complete offline runtime and Windows prerequisite are included. Compatible existing runtimes are preserved.\r\n\r\nChoose INSTALL / REPAIR or UNINSTALL below. You will review the detected location and file actions before making changes."));
                FlowLayoutPanel modes = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 52, FlowDirection = FlowDirection.LeftToRight, WrapContents=false, Padding=new Padding(0,8,0,0) };
                // Whichever mode is current gets the accent colors, so the two buttons act as a
                // toggle.
                Button installBtn = MakeButton("INSTALL / REPAIR"); installBtn.Name = "installMode"; installBtn.Width = 210; installBtn.BackColor = uninstall ? Color.FromArgb(43,51,63) : Accent; installBtn.ForeColor = uninstall ? TextColor : Background;
                Button removeBtn = MakeButton("UNINSTALL"); removeBtn.Name = "uninstallMode"; removeBtn.Width = 170; removeBtn.BackColor = uninstall ? Accent : Color.FromArgb(43,51,63); removeBtn.ForeColor = uninstall ? Background : TextColor;
                installBtn.Click += delegate { SelectMode(false); };
                removeBtn.Click += delegate { SelectMode(true); };
                modes.Controls.Add(installBtn); modes.Controls.Add(removeBtn);
                panel.Controls.Add(modes);
                panel.Controls.Add(LabelText(uninstall ? "Remove Valheim Mod Menu" : "Welcome to Valheim Mod Menu", 20));
            }
            else if (page == 1)
            {
                TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4 };
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 54));
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 42));
                layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));
                layout.Controls.Add(LabelText("Find your Valheim installation", 20), 0, 0);
                // A fresh combo each render. Its handler copies the chosen GameLocation's path
                // into selectedGame and revalidates.
                installations = new DarkComboBox { Dock = DockStyle.Fill, AccessibleName = "Detected Valheim installations", BackColor = Background, ForeColor = TextColor, IntegralHeight=false, DropDownHeight=200 };
                installations.SelectedIndexChanged += delegate { GameLocation g = installations.SelectedItem as GameLocation; if (g != null) { selectedGame = g.Path; ValidateSelection(); } };
                layout.Controls.Add(installations, 0, 1);
                details = ReportBox("");
                layout.Controls.Add(details, 0, 2);
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.LeftToRight };
                Button rescan = MakeButton("RESCAN"); rescan.Width = 130; rescan.Click += delegate { Scan(); };
                Button browse = MakeButton("BROWSE FOR VALHEIM"); browse.Width = 230; browse.Click += delegate { Browse(); };
                buttons.Controls.Add(rescan); buttons.Controls.Add(browse); layout.Controls.Add(buttons, 0, 3);
                // Scan runs only after the combo and details box exist, because it fills one and
                // writes to the other.
                panel.Controls.Add(layout); Scan();
            }
            else if (page == 2)
            {
                // In removal mode, or after SelectMode, plan is null and the dependency status
                // line is left blank.
                panel.Controls.Add(ReportBox((uninstall?"Project files selected for removal. Shared dependencies and unrelated files will remain.\r\n\r\n":"Included components\r\n\r\n[Required] ValheimModMenu.dll\r\n[Included] BepInEx 5.4.23.5 and its runtime dependencies\r\n[Included] Windows .NET Framework 4.8 offline installer\r\n[Included] Documentation, license notices and Doorstop source\r\n[Included] Uninstall support\r\n[Unused] Jotunn\r\n\r\n") + (plan==null?"":plan.DependencyStatus) + "\r\n\r\nShared runtimes and their notices remain after mod uninstall. No game assets or saves are included."));
                panel.Controls.Add(LabelText("Components", 20));
            }
            else if (page == 3)
            {
                // The uninstall preview passes true where the command-line path passes its dry-run
                // flag. Next is enabled only if the install manifest exists in the game folder. In
                // install mode the plan is rebuilt and its CanInstall gates Next.
                if (uninstall) { var preview = InstallEngine.Uninstall(selectedGame, true, true); details = ReportBox(string.Join(Environment.NewLine, preview)); next.Enabled = System.IO.File.Exists(InstallEngine.SafePath(selectedGame,InstallEngine.ManifestPath)); }
                else { plan = InstallEngine.Plan(selectedGame, InstallEngine.LoadPayload(), true); details = ReportBox(plan.ToString()); next.Enabled = plan.CanInstall; }
                panel.Controls.Add(details);
                panel.Controls.Add(LabelText(uninstall?"Review removal":"Review installation", 20));
            }
            else
            {
                // finalLog comes from the worker task in Next; the closing text depends on the
                // mode.
                panel.Controls.Add(ReportBox(finalLog+"\r\n\r\n"+(uninstall?"Your shared dependencies and personal files were preserved.":"Start Valheim normally, load a local world, then press Insert.\r\n\r\nThe compiled plugin has not yet been validated in a live Unity 6 game session. Read the included validation report before using an established world.")));
                panel.Controls.Add(LabelText(uninstall?"Removal finished":"Installation finished", 20));
            }
            // Focuses Next when it can be pressed, otherwise Close, so Enter always does something
            // available.
            ActiveControl = next.Visible && next.Enabled ? next : close;
        }
        private void SelectMode(bool remove)
        {
            // Switching modes also drops the plan and final log, and jumps straight to page 1 so
            // the game is chosen again under the new mode.
            if (busy) return;
            uninstall = remove; plan = null; finalLog=""; Text = remove ? "Valheim Mod Menu — Uninstall" : "Valheim Mod Menu — Offline Setup"; subtitle.Text = "1.0.2     •     " + (remove?"UNINSTALL":"OFFLINE SETUP") + "     •     WINDOWS 64-BIT"; page=1; Render();
        }
        private void Scan()
        {
            // Rebuilds the list from a fresh discovery on every call.
            discovery = SteamDiscovery.DiscoverLocal();
            installations.Items.Clear();
            foreach (GameLocation game in discovery.Games) installations.Items.Add(game);
            // A folder picked with Browse that discovery did not find is appended as a manual
            // entry, so it can still be selected.
            if (!string.IsNullOrWhiteSpace(selectedGame) && !discovery.Games.Any(g => g.Path.Equals(selectedGame, StringComparison.OrdinalIgnoreCase)))
                installations.Items.Add(new GameLocation { Path = selectedGame, Version = "Manually selected" });
            // Setting SelectedIndex fires the combo handler, which updates selectedGame. With
            // exactly one entry it is chosen automatically; otherwise the entry matching
            // selectedGame, ignoring case, is chosen.
            if (installations.Items.Count == 1) installations.SelectedIndex = 0;
            else if (selectedGame != null) for (int i=0;i<installations.Items.Count;i++) if (((GameLocation)installations.Items[i]).Path.Equals(selectedGame, StringComparison.OrdinalIgnoreCase)) installations.SelectedIndex=i;
            // Runs even when nothing was selected, so the details box shows the prompt and Next
            // stays disabled.
            ValidateSelection();
        }
        private void Browse()
        {
            using (var dialog = new FolderBrowserDialog { Description = "Select the Valheim game directory containing valheim.exe", ShowNewFolderButton = false })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // Returns null for a valid folder and an error message otherwise. An invalid
                // choice is rejected before selectedGame changes.
                string error = ValheimValidation.IsValidValheimDirectory(dialog.SelectedPath);
                if (error != null) { MessageBox.Show(this, error, "Invalid Valheim directory", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
                selectedGame = dialog.SelectedPath; Scan();
            }
        }
        /// <summary>
        /// Next is enabled only when the validator returns null. Without a combo selection, the
        /// version line falls back to a fixed description.
        /// </summary>
        private void ValidateSelection()
        {
            var valid = selectedGame != null;
            string error = valid ? ValheimValidation.IsValidValheimDirectory(selectedGame) : "Select an installation from the list or use Browse for Valheim.";
            next.Enabled = error == null;
            details.Text = "Detected Steam Libraries: " + (discovery == null ? 0 : discovery.Libraries.Count) + "\r\n\r\n" + (error == null ? "Valheim Found\r\nInstallation: " + selectedGame + "\r\nGame Version: " + ((installations.SelectedItem as GameLocation)?.Version ?? "Locally validated Windows Mono layout") : error) + "\r\n\r\n" + (discovery == null ? "" : string.Join("\r\n", discovery.Warnings));
        }
        private async System.Threading.Tasks.Task Next()
        {
            if (busy) return;
            int from = page;
            try
            {
                // Leaving page 1 in install mode builds the plan now, so page 2 can show its
                // dependency status. A plan failure lands in the catch and keeps the user on page
                // 1.
                if (page == 1 && !uninstall) plan = InstallEngine.Plan(selectedGame, InstallEngine.LoadPayload(), true);
                if (page == 3)
                {
                    // Answering No returns before busy is set, leaving the review page as it was.
                    if (uninstall && MessageBox.Show(this,"Remove the project-owned files listed above?","Confirm uninstall",MessageBoxButtons.YesNo,MessageBoxIcon.Question)!=DialogResult.Yes) return;
                    busy = true; next.Enabled = back.Enabled = close.Enabled = false;
                    // The work runs on the thread pool so the window keeps painting.
                    await System.Threading.Tasks.Task.Run(delegate {
                        // Passes false in the dry-run position, so this is the real removal that
                        // the page 3 preview described.
                        if (uninstall) finalLog = string.Join(Environment.NewLine, InstallEngine.Uninstall(selectedGame,false,true));
                        else { InstallEngine.Install(plan, delegate(string message, int percent) { BeginInvoke(new Action(delegate { progress.Value = percent; details.AppendText("\r\n" + message); })); }, null, true); finalLog = "Installed to " + selectedGame + "\r\nEvery installed file was checked against its payload hash."; }
                    });
                    busy = false;
                }
                // On success, page 3 moves to 4 and the result page is rendered.
                page++; Render();
            }
            catch (Exception ex)
            {
                // On failure the page goes back to where it was, so a review that failed to build
                // is not left standing, and every button is restored, so the user can retry or leave.
                busy = false; if (page != from) { page = from; Render(); } next.Enabled = back.Enabled = close.Enabled = true;
                MessageBox.Show(this, ex.Message, "Setup could not continue", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
    /// <summary>
    /// Checks the .NET Framework release before the wizard starts.
    /// </summary>
    internal static class WindowsPrerequisite
    {
        internal static bool HasFramework48()
        {
            // Both the 64-bit and 32-bit registry views are tried, so the result is the same from
            // either process bitness. A failure in one view falls through to the next.
            foreach (var view in new[] { Microsoft.Win32.RegistryView.Registry64, Microsoft.Win32.RegistryView.Registry32 })
            {
                try
                {
                    using (var hive = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, view))
                    using (var key = hive.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                        if (key != null && Convert.ToInt32(key.GetValue("Release", 0)) >= 528040) return true;
                }
                catch { }
            }
            return false;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int InstallIfNeeded(string[] args)
        {
            // Returns 0 when present. Otherwise it shows a message, tries to open the download
            // page through the shell (ignoring any failure), and returns 4, which Main uses as the
            // exit code.
            if (HasFramework48()) return 0;

            MessageBox.Show(".NET Framework 4.8 is not installed. Please download it from: https://dotnet.microsoft.com/en-us/download/dotnet-framework/net48", "Dependencies Missing", MessageBoxButtons.OK, MessageBoxIcon.Error);
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://dotnet.microsoft.com/en-us/download/dotnet-framework/net48") { UseShellExecute = true }); } catch { }
            return 4;
        }
    }
}
