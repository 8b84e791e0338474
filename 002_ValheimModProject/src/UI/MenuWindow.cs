/*
 * Draws and drives a modal settings menu on Unity's immediate-mode GUI, with a screen overlay and
 * on-screen entity labels. Update runs once per frame: it applies deferred tab switches, search
 * text and scale changes, handles the open/close key or key capture, and runs at most one queued
 * action. Draw runs during GUI events: it draws the overlay, then the scaled main window, then at
 * most one modal (confirm, key capture or picker), then the tooltip. Controls never change game
 * state while drawing. A click puts a labelled action on a queue, and Update runs it later through
 * plugin.Runtime. Tab renderers call the public helpers, which keep per-key state in the shared
 * texts and choices dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using ValheimModProject.Core;
using ValheimModProject.Tabs;
using ValheimModProject.Config;
using ValheimModProject.Shared;

namespace ValheimModProject.UI
{
    /// <summary>
    /// Passed into MenuTabs at construction, so tab renderers draw through this object's helpers
    /// and share its queue, text drafts and selections.
    /// </summary>
    public sealed class MenuWindow : IDisposable
    {
        private readonly Plugin plugin;
        private readonly MenuTabs tabs;
        /// <summary>
        /// Static, so it is built once by BeginKeyCapture and then reused by every instance. Update
        /// loops over it to find the pressed key and assumes BeginKeyCapture ran first.
        /// </summary>
        private static KeyCode[] captureKeys;
        /// <summary>
        /// Holds at most 30 entries because Enqueue drops the rest. Update runs one entry per
        /// frame, and Close throws away any that are still waiting.
        /// </summary>
        private readonly Queue<KeyValuePair<string, Action>> actions = new Queue<KeyValuePair<string, Action>>();
        /// <summary>
        /// Text-field drafts keyed by the caller's key. They last across frames, so typed text
        /// survives redraws. Numeric option drafts use keys that start with "option.".
        /// </summary>
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();
        /// <summary>
        /// Holds both Dropdown's selected index and Page's current page under the same key space. A
        /// key must not be used by both helpers.
        /// </summary>
        private readonly Dictionary<string, int> choices = new Dictionary<string, int>();
        private readonly KeyCaptureState keyCapture = new KeyCaptureState();
        private readonly TogglePressState togglePress = new TogglePressState();
        private readonly DeferredScale pendingScale = new DeferredScale();
        /// <summary>
        /// Label rectangles already placed in this overlay pass. PlaceEsp gets them so each new
        /// label can avoid them. The list is cleared at the start of each pass.
        /// </summary>
        private readonly List<Rect> espLabels = new List<Rect>();
        /// <summary>
        /// Sets the order of the navigation buttons. Each entry is also the tab id given to
        /// tabs.Render and HelpText.Tab, so selectedTab's default must be one of these strings.
        /// </summary>
        private readonly string[] names = { "HOME", "PLAYER", "ITEMS", "INVENTORY", "COMBAT", "SKILLS", "POWERS", "CREATURES", "BUILDING", "CRAFTING", "WORLD", "WEATHER", "MAP / TELEPORT", "UTILITIES", "DEBUG", "SETTINGS" };
        /// <summary>
        /// Every texture made by Texture is recorded here so Dispose can destroy it.
        /// </summary>
        private readonly List<Texture2D> textures = new List<Texture2D>();
        private GUISkin skin; private GUIStyle heading, muted, small, selected, card, espStyle, creditStyle, tooltipStyle, choiceButton, choiceSelected; private Texture2D white;
        /// <summary>
        /// rectangle is in scaled GUI units (screen pixels divided by drawScale), not pixels.
        /// drawScale is recomputed on every Draw while the menu is open.
        /// </summary>
        private Rect rectangle; private float drawScale = 1f; private Vector2 navScroll, bodyScroll;
        /// <summary>
        /// When positioned is false, the next Draw rebuilds the window from the saved fractional
        /// X/Y. dropdownSearchDraft is what the user types, and dropdownSearch is the value Update
        /// copies from it for filtering.
        /// </summary>
        private bool positioned, previousVisible; private CursorLockMode previousCursor; private string dropdown, dropdownLabel, dropdownSearch = "", dropdownSearchDraft = "", selectedTab = "HOME"; private string[] dropdownValues; private Vector2 dropdownScroll; private int dropdownPage; private bool dropdownFocus;
        private bool tooltipHovered;

        /// <summary>
        /// Set by BeginKeyCapture so the next window pass drops text-field focus. Otherwise the key
        /// pressed for the new binding could also be typed into a field.
        /// </summary>
        private bool clearKeyboardFocus;
        /// <summary>
        /// Set by HoverLast on Repaint, cleared at the start of each Draw, and read by the footer
        /// line and DrawTooltip.
        /// </summary>
        private string hoveredDescription;
        /// <summary>
        /// A non-null confirmAction means the confirm modal is open. Danger sets it, and Escape,
        /// Cancel, Confirm or Close clear it.
        /// </summary>
        private string confirmText; private Action confirmAction;
        /// <summary>
        /// Tab changes wait here and are applied in Update. This way the Layout and Repaint events
        /// of one GUI frame see the same tab's controls.
        /// </summary>
        private string pendingTab;
        private Font font;
        public bool IsOpen { get; private set; }
        /// <summary>
        /// Stays true for the frames where togglePress reports suppression, even after the menu
        /// closes. This keeps the closing press from also reaching the game.
        /// </summary>
        public bool BlocksGameplayInput => IsOpen || togglePress.BlocksGui(Time.frameCount);
        public bool CapturingKey => keyCapture.Active;
        /// <summary>
        /// Left mouse gets its own instructions because that binding toggles only on clicks outside
        /// the window.
        /// </summary>
        public string ToggleInstructions => plugin.Settings.ToggleKey.Value == KeyCode.Mouse0
            ? "Left-click to open; left-click outside the menu to close. Clicks inside operate controls."
            : "Press " + plugin.Settings.ToggleKey.Value + " to open or close the menu.";
        public string CurrentTab => selectedTab;
        /// <summary>
        /// MenuTabs gets this instance back, so the tabs can call the helper methods below.
        /// </summary>
        public MenuWindow(Plugin plugin) { this.plugin = plugin; tabs = new MenuTabs(plugin, this); }
        public void Toggle() { if (IsOpen) Close(); else Open(); }
        /// <summary>
        /// Saves the cursor state for Close to restore. An early return on a second call keeps the
        /// saved state from being overwritten with the unlocked cursor.
        /// </summary>
        public void Open()
        {
            if (IsOpen) { return; }
            previousCursor = Cursor.lockState; previousVisible = Cursor.visible; IsOpen = true; Cursor.visible = true; Cursor.lockState = CursorLockMode.None;
        }
        /// <summary>
        /// The queue is cleared, capture cancelled and any pending scale written even when the menu
        /// is already closed. Cursor restore and the settings save (which includes the X/Y written
        /// during Draw) happen only on a real close.
        /// </summary>
        public void Close()
        {
            actions.Clear(); keyCapture.Cancel();
            if (pendingScale.Changed) plugin.Settings.Scale.Value = pendingScale.Pending;
            if (!IsOpen) { return; }
            IsOpen = false; confirmAction = null; dropdown = null; Cursor.lockState = previousCursor; Cursor.visible = previousVisible; plugin.Settings.Save();
        }
        /// <summary>
        /// Only records the tab. Update switches to it on the next frame.
        /// </summary>
        public void Go(string tab) => pendingTab = tab;
        /// <summary>
        /// When 30 actions are already waiting, the new one is dropped silently.
        /// </summary>
        public void Enqueue(string label, Action action) { if (actions.Count < 30) actions.Enqueue(new KeyValuePair<string, Action>(label, action)); }
        /// <summary>
        /// The order matters. A tab switch closes any picker before the search is synced, key
        /// handling runs before the queued action, and only one action runs per frame.
        /// </summary>
        public void Update()
        {
            // A new tab starts at the top and closes an open picker, since the picker belongs to
            // the old tab's controls.
            if (pendingTab != null) { selectedTab = pendingTab; pendingTab = null; bodyScroll = Vector2.zero; dropdown = null; }
            // Each change of the search resets the scroll and the page to 0, so a shorter match
            // list can't leave the picker past its last page.
            if (dropdown != null && dropdownSearchDraft != dropdownSearch)
            {
                dropdownSearch = dropdownSearchDraft; dropdownScroll = Vector2.zero; dropdownPage = 0;
            }
            // Apply a pending slider value once on mouse release.
            if (pendingScale.Commit(ZInput.GetKey(KeyCode.Mouse0), GUIUtility.hotControl != 0, out var completedScale))
            { plugin.Settings.Scale.Value = completedScale; positioned = false; plugin.Settings.Save(); }
            // During capture the normal toggle handling is skipped completely. Escape cancels, and
            // togglePress suppression keeps that same Escape press from acting again.
            if (keyCapture.Active)
            {
                if (ZInput.GetKeyDown(KeyCode.Escape))
                { keyCapture.Cancel(); togglePress.SuppressUntilRelease(Time.frameCount); plugin.Runtime.Notify("Menu key unchanged."); }
                else foreach (KeyCode key in captureKeys)
                    {
                        // Keys that were held when capture began are passed to Begin. Releasing
                        // them here lets them be accepted later as a fresh press.
                        if (!ZInput.GetKey(key)) keyCapture.Release((int)key);
                        // The first key Accept takes becomes the binding, and the break stops the
                        // scan. Suppression until release keeps this press from opening or closing
                        // the menu right away.
                        if (keyCapture.Accept((int)key, Time.frameCount, ZInput.GetKeyDown(key)))
                        {
                            plugin.Settings.ToggleKey.Value = key; plugin.Settings.Save();
                            togglePress.SuppressUntilRelease(Time.frameCount);
                            plugin.Runtime.Notify("Menu key set to " + key + "."); break;
                        }
                    }
            }
            else
            {
                // Poll reports a press of the bound key. ShouldToggle then decides using the open
                // state, whether the binding is left mouse, whether the pointer is over the window
                // or a modal (checked only when open with a left-mouse binding), and whether a GUI
                // control is active.
                KeyCode binding = plugin.Settings.ToggleKey.Value;
                bool menuButtonHeld = ZInput.GetKey(binding);
                // For a left-mouse binding, this lets a click inside the menu run controls and a
                // click outside close it, as ToggleInstructions describes.
                if (togglePress.Poll(Time.frameCount, menuButtonHeld, ZInput.GetKeyDown(binding)) &&
                    TogglePressState.ShouldToggle(IsOpen, binding == KeyCode.Mouse0,
                        IsOpen && binding == KeyCode.Mouse0 && MenuLayout.PointerOverUi(GameApi.PointerPosition, Screen.height, drawScale, rectangle, ActiveModalRect()),
                        GUIUtility.hotControl != 0))
                { Toggle(); togglePress.SuppressUntilRelease(Time.frameCount); }
                else if (IsOpen && ZInput.GetKeyDown(KeyCode.Escape))
                { if (confirmAction != null) confirmAction = null; else if (dropdown != null) dropdown = null; else Close(); }
            }
            // Actions run one per frame, between GUI passes, with their label passed to
            // Runtime.Run.
            if (actions.Count > 0) { var next = actions.Dequeue(); plugin.Runtime.Run(next.Key, next.Value); }
        }
        /// <summary>
        /// Returns the front modal in scaled GUI units, in the same order Draw uses: confirm, then
        /// capture, then picker. Example: at 1920×1080 with drawScale 1, the confirm box is at
        /// (695, 425), size 530×230.
        /// </summary>
        private Rect? ActiveModalRect()
        {
            float gw = Screen.width / drawScale, gh = Screen.height / drawScale;
            if (confirmAction != null) return new Rect((gw-530)/2f,(gh-230)/2f,530,230);
            if (keyCapture.Active) return new Rect((gw-520)/2f,(gh-235)/2f,520,235);
            if (dropdown != null) return MenuLayout.Picker(gw, gh);
            return null;
        }
        /// <summary>
        /// On first use it reads three non-public static dictionaries from ZInput by reflection and
        /// throws if one is missing. The HashSet removes keys found in more than one map. None,
        /// Escape (which cancels) and codes ZInput rejects are left out.
        /// </summary>
        public void BeginKeyCapture()
        {
            if (captureKeys == null)
            {
                var keys = new HashSet<KeyCode>();
                foreach (string mapName in new[] { "s_keyCodeToKeyMap", "s_keyCodeToMouseButtonMap", "s_keyCodeToGamepadButtonMap" })
                {
                    var map = typeof(ZInput).GetField(mapName, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                        ?.GetValue(null) as System.Collections.IDictionary;
                    if (map == null) throw new InvalidOperationException("The game's input map is unavailable: " + mapName);
                    foreach (KeyCode key in map.Keys) if (key != KeyCode.None && key != KeyCode.Escape && ZInput.IsKeyCodeValid(key)) keys.Add(key);
                }
                // Sorted by numeric key code, so when several keys go down in one frame, Update
                // checks the lowest code first.
                captureKeys = keys.OrderBy(k => (int)k).ToArray();
            }
            // Closes any picker and asks DrawWindow to drop focus. Keys already held are then
            // passed to Begin so they are not taken as the new binding.
            dropdown = null; clearKeyboardFocus = true;
            keyCapture.Begin(Time.frameCount, captureKeys.Where(key => ZInput.GetKey(key)).Select(key => (int)key));
        }
        /// <summary>
        /// The slider shows the pending value while dragging but writes only to pendingScale.
        /// Update commits it on mouse release, which avoids resizing the window under the pointer
        /// mid-drag.
        /// </summary>
        public void ScaleControl()
        {
            float displayedScale = pendingScale.Changed ? pendingScale.Pending : plugin.Settings.Scale.Value;
            GUILayout.BeginHorizontal();
            GUILayout.Label(new GUIContent("UI scale " + displayedScale.ToString("0.00"), "Choose the menu size. The window resizes after you release the slider, keeping dragging stable."), GUILayout.Width(145));
            float proposed = GUILayout.HorizontalSlider(displayedScale, 0.65f, 1.65f, GUILayout.MinWidth(120), GUILayout.MaxWidth(300));
            HoverLast("Choose the menu size. Release the mouse to apply the new scale.");
            // The small threshold keeps float noise from a slider that did not move from marking
            // the scale as changed.
            if (Math.Abs(proposed - displayedScale) > 0.0001f) pendingScale.Set(proposed);
            GUILayout.EndHorizontal();
            Note("Release the slider to apply. Position is preserved within the screen.");
        }
        /// <summary>
        /// Makes a 1×1 solid-color texture used as a background. Each one is registered for
        /// disposal.
        /// </summary>
        private Texture2D Texture(Color color) { var texture = new Texture2D(1,1,TextureFormat.RGBA32,false); texture.SetPixel(0,0,color); texture.Apply(); textures.Add(texture); return texture; }
        /// <summary>
        /// Built once, on the first Draw. It styles a copy of the current skin so the global skin
        /// is left untouched. The font falls back through the listed OS fonts.
        /// </summary>
        private void Theme()
        {
            if (skin != null) return; skin = UnityEngine.Object.Instantiate(GUI.skin);
            font = Font.CreateDynamicFontFromOSFont(new[] { "Segoe UI", "Arial" }, 15);
            skin.font = font;
            var panel = Texture(new Color(0.085f,.1f,.125f,.985f)); var field = Texture(new Color(.13f,.155f,.19f)); var hover = Texture(new Color(.2f,.25f,.29f)); var accent = Texture(new Color(.25f,.64f,.53f));
            // Rich text is turned off for these base styles, so angle brackets in user or game
            // strings are shown as typed. Only creditStyle turns it back on for the colored
            // credit.
            foreach (var style in new[] { skin.button, skin.textField, skin.textArea, skin.box, skin.label, skin.toggle })
            { style.fontSize = 14; style.normal.textColor = new Color(.9f,.94f,.97f); style.hover.textColor = Color.white; style.active.textColor = Color.white; style.onNormal.textColor = Color.white; style.richText = false; }
            skin.window.normal.background = panel; skin.window.onNormal.background = panel; skin.window.padding = new RectOffset(20,20,14,16); skin.window.border = new RectOffset(0,0,0,0);
            skin.button.normal.background = field; skin.button.hover.background = hover; skin.button.active.background = accent; skin.button.onNormal.background = accent; skin.button.padding = new RectOffset(12,12,8,8); skin.button.margin = new RectOffset(3,3,3,3);
            skin.textField.normal.background = field; skin.textField.focused.background = hover; skin.textField.padding = new RectOffset(9,9,7,7);
            skin.label.padding = new RectOffset(3,3,3,3); skin.label.wordWrap = true; skin.box.normal.background = field; skin.box.padding = new RectOffset(12,12,12,12);
            skin.horizontalSliderThumb.normal.background = accent; skin.horizontalSliderThumb.hover.background = accent; skin.horizontalSlider.normal.background = field; skin.verticalScrollbarThumb.normal.background = hover;
            heading = new GUIStyle(skin.label){ fontSize=22,fontStyle=FontStyle.Bold,margin=new RectOffset(0,0,4,12)}; muted = new GUIStyle(skin.label){fontSize=13}; muted.normal.textColor = new Color(.59f,.65f,.72f); small = new GUIStyle(muted){fontSize=11};
            // The accent background marks the current tab's button and, through choiceSelected,
            // the current picker row.
            selected = new GUIStyle(skin.button) { normal = { background = accent } };
            choiceButton = new GUIStyle(skin.button){ wordWrap=true, alignment=TextAnchor.MiddleLeft };
            choiceSelected = new GUIStyle(choiceButton){ normal={ background=accent } };
            card = new GUIStyle(skin.box); white = Texture(Color.white);
            espStyle = new GUIStyle(skin.label) { alignment = TextAnchor.MiddleCenter, wordWrap = false, fontSize = 13, fontStyle = FontStyle.Bold, clipping = TextClipping.Clip, padding = new RectOffset(4,4,1,1) };
            creditStyle = new GUIStyle(small) { richText = true, alignment = TextAnchor.LowerRight, wordWrap = false, fontSize = 12 };
            tooltipStyle = new GUIStyle(skin.box) { wordWrap = true, fontSize = 13, alignment = TextAnchor.UpperLeft, padding = new RectOffset(12,12,10,10) };
        }
        /// <summary>
        /// Nothing is drawn when the menu is closed, the overlay is off and there are no labels.
        /// The finally block restores skin, matrix, color and enabled state even when the method
        /// returns early after the overlay.
        /// </summary>
        public void Draw()
        {
            if (!IsOpen && !plugin.Settings.ShowOverlay.Value && plugin.World.Esp.Count == 0) return;
            Theme(); var previousSkin=GUI.skin; var previousMatrix=GUI.matrix; var previousColor=GUI.color; bool previousEnabled=GUI.enabled;
            try
            {
            GUI.skin=skin; hoveredDescription=null; tooltipHovered=false; DrawOverlay();
            if (!IsOpen) return;
            // Scales against 1080p, clamped to 0.6–3, then multiplied by the user scale. Example:
            // 2560×1440 gives 1.333, and with scale 1.2 that is 1.6. The window becomes min(1180,
            // 1580) × min(820, 880), which is 1180×820 units.
            float baseZoom = Mathf.Clamp(Mathf.Min(Screen.width/1920f,Screen.height/1080f),0.6f,3f);
            drawScale=baseZoom*plugin.Settings.Scale.Value;
            float width=Mathf.Min(1180f,Screen.width/drawScale-20f), height=Mathf.Min(820f,Screen.height/drawScale-20f);
            // If the window would drop below 620×460 units, the user scale is overridden. The
            // scale is recomputed so the limiting screen axis fits 660×500, which gives a window
            // of at least 640×480 units.
            if (width<620f || height<460f)
            {
                drawScale=Mathf.Min(Screen.width/660f,Screen.height/500f); width=Screen.width/drawScale-20f; height=Screen.height/drawScale-20f;
            }
            // X/Y are saved as fractions of the free space rather than as coordinates, so the
            // position survives changes of resolution and scale. Example: maxX 1400 with a saved
            // 0.5 gives x = 700.
            float maxX=Math.Max(0,Screen.width/drawScale-width), maxY=Math.Max(0,Screen.height/drawScale-height);
            if(!positioned)
            {
                rectangle=new Rect(maxX*Mathf.Clamp01(plugin.Settings.X.Value),maxY*Mathf.Clamp01(plugin.Settings.Y.Value),width,height);
                positioned=true;
            }
            rectangle.width=width;rectangle.height=height;
            // Clamped every frame, so a drag or a smaller screen never leaves the window partly
            // off screen.
            rectangle.x=Mathf.Clamp(rectangle.x,0,maxX); rectangle.y=Mathf.Clamp(rectangle.y,0,maxY);
            // Everything drawn after this uses scaled units. That is why ActiveModalRect,
            // DrawPicker and DrawTooltip divide screen sizes by drawScale.
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * drawScale);
            // The window is still drawn but disabled while any modal is open or the toggle press
            // is suppressed, so background controls can't be clicked through a modal.
            GUI.enabled = previousEnabled && !togglePress.BlocksGui(Time.frameCount) && confirmAction == null && dropdown == null && !keyCapture.Active;
            rectangle=GUI.Window(781922,rectangle,DrawWindow,GUIContent.none,skin.window);
            // Modals drawn next are enabled again. They still respect toggle suppression but not
            // the window's own modal check.
            GUI.enabled = previousEnabled && !togglePress.BlocksGui(Time.frameCount);
            // When the window fills an axis, the free space is 0 and the fraction is stored as 0
            // to avoid dividing by zero.
            plugin.Settings.X.Value=maxX>0?rectangle.x/maxX:0f; plugin.Settings.Y.Value=maxY>0?rectangle.y/maxY:0f;
            if (confirmAction != null || dropdown != null || keyCapture.Active)
            {
                hoveredDescription = null; tooltipHovered = false; // Modal rows remain interactive; background content does not.
            }
            if (confirmAction != null)
            {
                Rect confirmRect = ActiveModalRect().Value;
                GUI.ModalWindow(781923, confirmRect, id =>
                {
                    // The modal shows the explanation that Danger stored with the action.
                    Section("Confirm action"); Note(confirmText); GUILayout.FlexibleSpace();
                    GUILayout.BeginHorizontal();
                    if (GUILayout.Button("CANCEL")) confirmAction = null;
                    // The action is cleared before it is queued, so the modal closes this frame
                    // and the action runs in a later Update.
                    if (GUILayout.Button("CONFIRM")) { var run = confirmAction; confirmAction = null; Enqueue("Confirmed action", run); }
                    GUILayout.EndHorizontal();
                }, GUIContent.none, skin.window);
            }
            else if (keyCapture.Active)
            {
                Rect captureRect = ActiveModalRect().Value;
                // Only shows instructions. The actual key detection happens in Update.
                GUI.ModalWindow(781924, captureRect, id => { Section("Press a new menu button"); Note("Press a keyboard key, mouse button or supported gamepad button. Escape cancels. Release any held buttons first."); Note("Current binding: " + plugin.Settings.ToggleKey.Value); GUILayout.FlexibleSpace(); Note("Press Escape to cancel without changing the binding."); }, GUIContent.none, skin.window);
            }
            else if (dropdown != null) DrawPicker();
            // Drawn last so the tooltip appears above the window and any modal.
            DrawTooltip();
            }
            finally{ GUI.skin=previousSkin; GUI.matrix=previousMatrix; GUI.color=previousColor; GUI.enabled=previousEnabled; }
        }
        /// <summary>
        /// Window callback. The header, navigation, tab body and footer are drawn in layout order
        /// inside the window's local coordinates.
        /// </summary>
        private void DrawWindow(int id)
        {
            // Clearing focus inside the window pass is what removes focus from a text field, as
            // BeginKeyCapture asked.
            if (clearKeyboardFocus) { GUI.FocusControl(null); GUIUtility.keyboardControl = 0; clearKeyboardFocus = false; }
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            GUILayout.Label("VALHEIM / MOD MENU", heading);
            // The header shows whether the runtime allows changes. Buttons drawn with mutation
            // enabled are disabled in the read-only view.
            GUILayout.Label(Plugin.Version + "    /    " + selectedTab + "    /    " + (plugin.Runtime.CanMutate ? "LOCAL WORLD TOOLS" : "DATABASE VIEW"), muted);
            GUILayout.EndVertical();
            // Closing goes through the queue, so the window is not torn down partway through its
            // own GUI pass.
            if (GUILayout.Button(new GUIContent("×","Close menu"), GUILayout.Width(36), GUILayout.Height(32))) Enqueue("Close", Close);
            GUILayout.EndHorizontal();
            GUILayout.Space(12);

            GUILayout.BeginHorizontal();
            navScroll = GUILayout.BeginScrollView(navScroll, false, false, GUILayout.Width(187));
            foreach (string name in names)
                if (GUILayout.Button(new GUIContent(name, HelpText.Tab(name)), name == selectedTab ? selected : skin.button, GUILayout.Height(34))) pendingTab = name;
            GUILayout.EndScrollView();
            GUILayout.Space(14);
            GUILayout.BeginVertical();
            bodyScroll = GUILayout.BeginScrollView(bodyScroll, false, false);
            tabs.Render(selectedTab);
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            GUILayout.Space(7);
            // The footer shows the Unity tooltip first, then the latest HoverLast description,
            // then the runtime's notice.
            string bottom = string.IsNullOrEmpty(GUI.tooltip) ? (hoveredDescription ?? plugin.Runtime.Notice) : GUI.tooltip;
            GUILayout.Label(bottom, muted, GUILayout.Height(42));
            GUILayout.Space(20);
            // Anchored to the window's bottom-right corner and rebuilt every frame, because its
            // colors change over time.
            GUI.Label(new Rect(rectangle.width - 215f, rectangle.height - 34f, 195f, 20f), RainbowCredit(), creditStyle);
            // The drag handle is the top 70 units, excluding the right 60 where the close button
            // sits. It is skipped while disabled, so a modal also blocks dragging.
            if (GUI.enabled) GUI.DragWindow(new Rect(0, 0, rectangle.width - 60, 70));
        }
        /// <summary>
        /// Runs before the GUI matrix is scaled, so everything here is in raw screen pixels.
        /// </summary>
        private void DrawOverlay()
        {
            if (plugin.Settings.ShowOverlay.Value && plugin.Runtime.Player != null)
            {
                var player = plugin.Runtime.Player; var position = player.transform.position;
                // The FPS estimate floors the frame time at 0.001 s, so it never goes above 1000.
                // The day fraction times 24 gives hours, so 0.5 shows "12.0h".
                string info = "FPS " + (1f / Mathf.Max(Time.smoothDeltaTime, .001f)).ToString("0") + "  |  XYZ " + position.x.ToString("0.0") + ", " + position.y.ToString("0.0") + ", " + position.z.ToString("0.0") + "  |  " + player.GetCurrentBiome() + "  |  " + (EnvMan.instance == null ? "" : "Day " + EnvMan.instance.GetDay() + "  " + (EnvMan.instance.GetDayFraction()*24f).ToString("0.0") + "h") + "  |  Entities " + plugin.World.EntityCount;
                GUI.Box(new Rect(14f, 14f, Math.Min(Screen.width - 28, 1020), 36f), info, card);
            }
            // Entity labels are drawn only while the menu is closed and a main camera exists.
            if (IsOpen || Camera.main == null) return;
            int rendered = 0; espLabels.Clear(); Camera camera = Camera.main;
            // Label text scales with screen height against 1080, clamped to 0.8–2. At 1440p that
            // is 1.333, so the font size becomes 17.
            float espScale=Mathf.Clamp(Screen.height/1080f,0.8f,2f);
            espStyle.fontSize=(int)(13f*espScale);
            Color nameColor = plugin.Settings.EspNameColor;
            foreach (var entry in plugin.World.Esp)
            {
                // This uses continue, not break, so once 150 labels are drawn the rest of the
                // entries are skipped. Destroyed targets are skipped too.
                if (entry.Target == null || plugin.Runtime.Player == null || rendered >= 150) continue;
                Vector3 anchor = entry.Target.TransformPoint(entry.LocalAnchor);
                Vector3 screenPoint = camera.WorldToScreenPoint(anchor);
                // A z at or below 0 means the point is behind the camera. Such points and points
                // off screen get no label.
                if (screenPoint.z <= 0 || screenPoint.x < 0 || screenPoint.x > Screen.width || screenPoint.y < 0 || screenPoint.y > Screen.height) continue;
                var content = new GUIContent(entry.Label + "  " + Vector3.Distance(entry.Target.position, plugin.Runtime.Player.transform.position).ToString("0") + "m");
                Vector2 measured = espStyle.CalcSize(content);
                Rect label;
                // Screen y is flipped because camera screen space starts at the bottom-left and
                // GUI space at the top-left. Width is capped at 390×espScale. If PlaceEsp finds no
                // free spot, the entry is skipped.
                if (!MenuLayout.PlaceEsp(screenPoint.x, Screen.height - screenPoint.y,
                    Math.Min(390f * espScale, measured.x + 12f), measured.y + 4f,
                    Screen.width, Screen.height, espLabels, out label)) continue;
                espLabels.Add(label); rendered++;
                var point = new Vector2(screenPoint.x, Screen.height - screenPoint.y);
                // The leader line goes from the anchor to the bottom edge of the label, at the
                // anchor's x clamped into the label's span.
                GUI.color = new Color(nameColor.r,nameColor.g,nameColor.b,0.7f); DrawLine(point, new Vector2(Mathf.Clamp(point.x, label.xMin, label.xMax), label.yMax));
                GUI.DrawTexture(new Rect(point.x - 2, point.y - 2, 4, 4), white);
                // A dark translucent backing is drawn under the text, and the color is reset to
                // white before drawing the label.
                GUI.color = new Color(.025f,.03f,.04f,.82f);
                GUI.DrawTexture(label, white); GUI.color = Color.white;
                // The style is shared by all labels, so its text color is set again for each one.
                espStyle.normal.textColor=nameColor;
                GUI.Label(label, content, espStyle);
            }
            GUI.color = Color.white;
        }
        public void Section(string label) => GUILayout.Label(label, heading);
        public void Note(string message) => GUILayout.Label(message, muted);
        public void Label(string message) => GUILayout.Label(message);
        public void Space() => GUILayout.Space(9);
        public void BeginCard() => GUILayout.BeginVertical(card);
        public void EndCard() => GUILayout.EndVertical();
        /// <summary>
        /// When mutation is true, the button is disabled whenever the runtime can't make changes.
        /// The previous enabled state is restored afterwards so later controls are not affected.
        /// </summary>
        public void Button(string text, Action action, string tooltip = null, bool mutation = true)
        {
            bool previous = GUI.enabled; GUI.enabled = previous && (!mutation || plugin.Runtime.CanMutate);
            string explanation = tooltip ?? HelpText.Action(text);
            if (GUILayout.Button(new GUIContent(text,explanation))) Enqueue(text, action);
            HoverLast(explanation);
            GUI.enabled = previous;
        }
        /// <summary>
        /// The button only opens the confirm modal. The action runs after CONFIRM, through the
        /// queue.
        /// </summary>
        public void Danger(string text, string explanation, Action action) { Button(text, () => { confirmText = explanation; confirmAction = action; }, explanation); }
        /// <summary>
        /// Returns the new state, which the caller must store. Nothing is saved here.
        /// </summary>
        public bool Toggle(string label, bool value, string tooltip = null)
        { var explanation = tooltip ?? HelpText.Control(label); var result = GUILayout.Toggle(value, new GUIContent(label,explanation)); HoverLast(explanation); return result; }
        /// <summary>
        /// initial is used only the first time a key is seen. Later calls keep the user's draft.
        /// Input is limited to 250 characters.
        /// </summary>
        public void Text(string key, string label, string initial = "", float width = 0)
        {
            if (!texts.ContainsKey(key)) texts[key] = initial;
            var description = HelpText.Field(key,label);
            GUILayout.BeginHorizontal();
            if (!string.IsNullOrEmpty(label)) GUILayout.Label(new GUIContent(label,description), GUILayout.Width(width > 0 ? width : 145));
            texts[key] = GUILayout.TextField(texts[key] ?? "", 250);
            HoverLast(description);
            GUILayout.EndHorizontal();
        }
        /// <summary>
        /// The fallback is returned only for keys that have never been drawn or Set.
        /// </summary>
        public string Value(string key, string fallback = "")
        {
            return texts.TryGetValue(key, out string value) ? value : fallback;
        }
        /// <summary>
        /// Uses the invariant culture, so the parsing in Integer and Number reads the value the
        /// same way under any locale.
        /// </summary>
        public void Set(string key, object value) => texts[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        /// <summary>
        /// Parses the current draft and keeps it within the given range through SafeValues, so bad
        /// typing never reaches a setting unchecked.
        /// </summary>
        public int Integer(string key, int min, int max) => SafeValues.Integer(Value(key), min, max);
        public float Number(string key, float min, float max) => SafeValues.Number(Value(key), min, max);
        public string Search(string key) { Text(key, "SEARCH", initial: "", width: 75); return Value(key, ""); }
        /// <summary>
        /// Returns -1 for an empty list and leaves choices untouched. If a stored index is past the
        /// end of a shorter list, it falls back to 0 and is saved as 0.
        /// </summary>
        public int Dropdown(string key, string label, params string[] values)
        {
            if (values.Length == 0) { Note(label + ": no entries available"); return -1; }
            if (!choices.TryGetValue(key, out int selectedIndex) || selectedIndex >= values.Length) selectedIndex = 0;
            if (GUILayout.Button(new GUIContent(label + ": " + values[selectedIndex] + "  ▾", HelpText.Field(key,label))))
            {
                // Opening goes through the queue. The values are copied so later changes to the
                // caller's array don't change an open picker. The picker writes the chosen index
                // into choices.
                Enqueue("Choose " + label, () =>
                {
                    dropdown = key;
                    dropdownLabel = label;
                    dropdownValues = values.ToArray();
                    dropdownSearch = dropdownSearchDraft = "";
                    dropdownScroll = Vector2.zero;
                    dropdownPage = 0;
                    dropdownFocus = true;
                });
            }
            choices[key] = selectedIndex; return selectedIndex;
        }
        /// <summary>
        /// The page is stored in choices under the key and clamped to the current count. Example:
        /// 50 items at size 24 give 3 pages and page 2 shows items 48–49. An empty list still
        /// counts as one page.
        /// </summary>
        public IEnumerable<T> Page<T>(string key, IList<T> items, int size = 24)
        {
            int page = choices.TryGetValue(key, out int selected) ? selected : 0;
            int count = Math.Max(1, (items.Count + size - 1) / size); page = Math.Max(0, Math.Min(count - 1, page));
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(new GUIContent("‹","Show the previous page of entries."), GUILayout.Width(32))) page = Math.Max(0, page - 1);
            GUILayout.Label(items.Count + " entries · page " + (page + 1) + " / " + count);
            if (GUILayout.Button(new GUIContent("›","Show the next page of entries."), GUILayout.Width(32))) page = Math.Min(count - 1, page + 1);
            GUILayout.EndHorizontal();
            choices[key] = page;
            // Returns a new array, so callers may change items while looping over this page.
            return items.Skip(page * size).Take(size).ToArray();
        }
        /// <summary>
        /// The layout space is reserved even without a sprite, which keeps rows aligned. The
        /// sprite's pixel rectangle becomes UV fractions, so x = 64 on a 256-wide texture is 0.25.
        /// </summary>
        public void Icon(Sprite sprite, float size = 34f)
        {
            Rect area = GUILayoutUtility.GetRect(size, size, GUILayout.Width(size), GUILayout.Height(size));
            if (sprite == null || sprite.texture == null) return;
            var textureRect = sprite.textureRect;
            var uv = new Rect(textureRect.x / sprite.texture.width, textureRect.y / sprite.texture.height,
                textureRect.width / sprite.texture.width, textureRect.height / sprite.texture.height);
            GUI.DrawTextureWithTexCoords(area, sprite.texture, uv);
        }
        /// <summary>
        /// Draws every option registered for the tab. Options whose key starts with "Esp" stay
        /// editable in read-only mode.
        /// </summary>
        public void Options(string tab)
        {
            foreach (FeatureOption option in plugin.Settings.Options.Where(x => x.Tab == tab))
            {
                bool previous = GUI.enabled;
                GUI.enabled = previous && (plugin.Runtime.CanMutate || option.Key.StartsWith("Esp", StringComparison.Ordinal));
                if (option.Toggle)
                {
                    bool value = GUILayout.Toggle(option.Boolean.Value, new GUIContent(option.Label,option.Help));
                    HoverLast(option.Help);
                    // Written only on change, so redrawing doesn't touch the config entry.
                    if (value != option.Boolean.Value) option.Boolean.Value = value;
                }
                else
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(new GUIContent(option.Label,option.Help), GUILayout.MinWidth(180));
                    float slider = GUILayout.HorizontalSlider(option.Number.Value, option.Min, option.Max, GUILayout.Width(170));
                    HoverLast(option.Help);
                    string key = "option." + option.Key;
                    // The text draft is seeded from the setting only once. After that it holds
                    // whatever the user types until the slider, SET or reset replaces it.
                    if (!texts.ContainsKey(key)) Set(key,option.Number.Value.ToString("0.###",CultureInfo.InvariantCulture));
                    string draft = Value(key);
                    texts[key] = GUILayout.TextField(draft, GUILayout.Width(78));
                    HoverLast(option.Help);
                    // Dragging the slider applies at once, rounded to 3 decimals, and rewrites the
                    // draft so the text box follows the slider.
                    if (slider != option.Number.Value) { option.Number.Value = (float)Math.Round(slider, 3); Set(key,option.Number.Value); }
                    // Typed values apply only through SET, via the queue, parsed and clamped to
                    // the option's range.
                    if (GUILayout.Button(new GUIContent("SET","Apply the typed value for " + option.Label + ". " + option.Help), GUILayout.Width(45))) Enqueue(option.Label, () => option.Number.Value = Number(key, option.Min, option.Max));
                    if (GUILayout.Button(new GUIContent("↺","Restore " + option.Label + " to " + option.Default + "."), GUILayout.Width(32))) { option.Number.Value = option.Default; Set(key,option.Default); }
                    GUILayout.EndHorizontal();
                }
                GUI.enabled = previous;
                GUILayout.Space(5);
            }
        }
        /// <summary>
        /// Filters on the committed search, which Update copies from the draft, so the matches
        /// change one frame after typing. Results show 100 per page, and 250 matches give 3 pages.
        /// </summary>
        private void DrawPicker()
        {
            Rect picker = MenuLayout.Picker(Screen.width / drawScale, Screen.height / drawScale);
            GUI.ModalWindow(781925, picker, id => {
                GUILayout.Label("Choose " + dropdownLabel, heading);
                GUI.SetNextControlName("picker.search");
                dropdownSearchDraft = GUILayout.TextField(dropdownSearchDraft, 150, GUILayout.Height(34));
                HoverLast("Type to filter this list. Scroll through the matches, then click an option to select it.");
                int[] matches = MenuLayout.FilterOptions(dropdownValues, dropdownSearch);
                // The stored page is clamped, so a search that shrinks the results can't point
                // past the last page.
                int pageCount = Math.Max(1,(matches.Length+100-1)/100); int page = Math.Min(dropdownPage,pageCount-1);
                Note(matches.Length + " options  /  page " + (page+1) + " of " + pageCount + "  /  Esc cancels");
                dropdownScroll = GUILayout.BeginScrollView(dropdownScroll, false, true, GUILayout.Height(picker.height - 218), GUILayout.ExpandWidth(true));
                if (matches.Length == 0) Note("No matching options. Clear the search to see all entries.");
                // A key with no stored choice reads as 0, which highlights the first value, the
                // same default Dropdown uses.
                choices.TryGetValue(dropdown, out int current);
                foreach (int index in matches.Skip(page*100).Take(100))
                {
                    // The key is copied so each row's lambda keeps it even after dropdown is set to
                    // null.
                    string key = dropdown;
                    if (GUILayout.Button(new GUIContent(dropdownValues[index], "Select " + dropdownValues[index] + ". " + HelpText.Field(dropdown,dropdownLabel)), index == current ? choiceSelected : choiceButton, GUILayout.MinHeight(38))) Enqueue("Select " + dropdownLabel, () => { choices[key] = index; dropdown = null; });
                    HoverLast("Select " + dropdownValues[index] + ". " + HelpText.Field(dropdown,dropdownLabel));
                }
                GUILayout.EndScrollView(); GUILayout.FlexibleSpace();
                GUILayout.BeginHorizontal();
                bool previous=GUI.enabled; GUI.enabled=previous&&page>0;
                // Uses the page as clamped in this pass rather than the raw dropdownPage.
                if(GUILayout.Button("PREVIOUS",GUILayout.Height(35))) Enqueue("Previous choices",()=>{dropdownPage=Math.Max(0,page-1);dropdownScroll=Vector2.zero;});
                GUI.enabled=previous&&page+1<pageCount;
                if(GUILayout.Button("NEXT",GUILayout.Height(35))) Enqueue("Next choices",()=>{dropdownPage=page+1;dropdownScroll=Vector2.zero;});
                GUI.enabled=previous;
                if (GUILayout.Button("CANCEL", GUILayout.Height(35))) Enqueue("Close choices", () => dropdown = null);
                GUILayout.EndHorizontal();
                // Focus is given once, on Repaint after the named search field exists, so typing
                // starts in the search box when the picker opens.
                if (dropdownFocus && Event.current.type == EventType.Repaint) { GUI.FocusControl("picker.search"); dropdownFocus = false; }
            }, GUIContent.none, skin.window);
        }
        /// <summary>
        /// GetLastRect is only reliable on Repaint, so hover is recorded only there. The last
        /// control under the pointer wins.
        /// </summary>
        private void HoverLast(string description)
        {
            if (Event.current.type == EventType.Repaint && GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
            { hoveredDescription = description; tooltipHovered = true; }
        }
        /// <summary>
        /// Skipped while capturing keys. Without a picker, HoverLast text takes priority over
        /// Unity's own tooltip.
        /// </summary>
        private void DrawTooltip()
        {
            if (Event.current.type != EventType.Repaint || keyCapture.Active) return;
            // The dropdown modal renders after the main window, so its controls
            // must be allowed to receive the tooltip being shown over the menu.
            string description = dropdown != null ? hoveredDescription : tooltipHovered ? hoveredDescription : GUI.tooltip;
            if (string.IsNullOrWhiteSpace(description)) return;
            // Width is at most 420 and height at most 175, in scaled units. The box sits right of
            // and below the pointer and is clamped inside the screen.
            float visibleWidth = Screen.width / drawScale, visibleHeight = Screen.height / drawScale;
            float tooltipWidth = Math.Min(420f, visibleWidth - 24f);
            var content = new GUIContent(description);
            float tooltipHeight = Math.Min(175f, tooltipStyle.CalcHeight(content, tooltipWidth));
            Vector3 mouse = GameApi.PointerPosition;
            // The pointer's y is flipped and both axes are divided by drawScale, so the pointer
            // matches the scaled GUI matrix.
            Vector2 cursor = new Vector2(mouse.x / drawScale, (Screen.height - mouse.y) / drawScale);
            float x = Mathf.Clamp(cursor.x + 16f, 8f, visibleWidth - tooltipWidth - 8f);
            float y = cursor.y + 24f;
            // Flips above the pointer when there is no room below. Example: at 1080 with height
            // 175, a cursor at y = 950 places the box at y = 763.
            if (y + tooltipHeight > visibleHeight - 8f) y = cursor.y - tooltipHeight - 12f;
            GUI.Box(new Rect(x, Mathf.Max(8f, y), tooltipWidth, tooltipHeight), content, tooltipStyle);
        }
        /// <summary>
        /// Each character gets its own hue, offset by 0.045 per position. The whole strip cycles at
        /// 0.16 per second, which is a full cycle every 6.25 seconds.
        /// </summary>
        private string RainbowCredit()
        {
            const string credit = "Made by Stonewick.21"; var text = new System.Text.StringBuilder(400);
            for (int i = 0; i < credit.Length; i++)
            {
                float hue = Mathf.Repeat(Time.unscaledTime * 0.16f + i * 0.045f, 1f);
                var color = Color.HSVToRGB(hue, 0.72f, 1f);
                // Channels are scaled to 0–255 and written as hex pairs for the rich-text color
                // tags creditStyle allows.
                string hex = ((int)(color.r * 255)).ToString("X2") + ((int)(color.g * 255)).ToString("X2") + ((int)(color.b * 255)).ToString("X2");
                text.Append("<color=#" + hex + ">").Append(credit[i]).Append("</color>");
            }
            return text.ToString();
        }
        /// <summary>
        /// Rotates the GUI matrix around the start point by the angle converted from radians to
        /// degrees, then draws a 1-unit-high strip as long as the segment. The matrix is restored
        /// afterwards.
        /// </summary>
        private void DrawLine(Vector2 start, Vector2 end)
        {
            var direction = end - start; var previousMatrix = GUI.matrix; GUIUtility.RotateAroundPivot(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg, start);
            GUI.DrawTexture(new Rect(start.x, start.y, direction.magnitude, 1), white); GUI.matrix = previousMatrix;
        }
        /// <summary>
        /// The sliders write the config entries directly every frame, and the preview label uses
        /// EspNameColor.
        /// </summary>
        public void EspColorControl()
        {
            Section("ESP name color");
            Note("Choose the color used for every ESP name and distance. The preview updates immediately; settings are saved when the menu closes.");
            ConfigEntry<float>[] channels = { plugin.Settings.EspRed, plugin.Settings.EspGreen, plugin.Settings.EspBlue };
            string[] labels = { "Red", "Green", "Blue" };
            for (int channel = 0; channel < channels.Length; channel++)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(new GUIContent(labels[channel],"Adjust the " + labels[channel].ToLowerInvariant() + " channel of the ESP text color."), GUILayout.Width(75));
                // The 0–255 label next to each slider truncates, so 0.44 shows as 112.
                channels[channel].Value = GUILayout.HorizontalSlider(channels[channel].Value, 0f, 1f, GUILayout.MinWidth(120), GUILayout.MaxWidth(300));
                HoverLast("Adjust the " + labels[channel].ToLowerInvariant() + " channel of the ESP text color.");
                GUILayout.Label(((int)(channels[channel].Value * 255f)).ToString(), GUILayout.Width(40));
                GUILayout.EndHorizontal();
            }
            Color previous = GUI.contentColor; GUI.contentColor = plugin.Settings.EspNameColor;
            GUILayout.Label("Sample item name   12m");
            GUI.contentColor = previous;
            // Passes mutation false so the reset works in read-only mode, and saves at once
            // instead of waiting for Close.
            Button("RESET ESP COLOR", () => { plugin.Settings.EspRed.Value = .44f; plugin.Settings.EspGreen.Value = .91f; plugin.Settings.EspBlue.Value = .67f; plugin.Settings.Save(); } , "Restore the default mint ESP text color.", false);
        }
        /// <summary>
        /// Destroys the generated textures, the copied skin and the OS font. Theme would build them
        /// again if Draw ran after this.
        /// </summary>
        public void Dispose() { foreach (var texture in textures) if (texture != null) UnityEngine.Object.Destroy(texture); if (skin != null) UnityEngine.Object.Destroy(skin); if (font != null) UnityEngine.Object.Destroy(font); }
    }
}
