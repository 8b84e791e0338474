// Stand-in for Unity's IMGUI (UnityEngine.GUI, GUILayout, GUIStyle, GUISkin, Event...) used by the mod under the
// stand-in host: each GUI pass records every drawn control as one text line, in draw order, and host requests
// (GUIHost.Click/Type/Slide) decide what buttons, toggles, text fields and sliders return on the next pass.
// Layout is a plain estimate (stacked rectangles sized from the text) so GetLastRect/hover tests have values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's immediate-mode GUI by recording text instead of drawing. GUIHost.Pass opens
    /// a pass, sends OnGUI to each active, enabled behaviour, then closes the pass. Outside a pass,
    /// Record drops lines and no request is active. GUILayout methods size a control with
    /// GUIStyle.CalcSize, place it in the group on top of GUIState's shared stack, then call the
    /// matching GUI method, which reports to GUIHost. A drawn label arms matching type and slide
    /// requests, and the next enabled text field or slider takes the armed value; clicks match a
    /// button or toggle by its text.
    /// </summary>
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7,
        Layout = 8, DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14,
        DragExited = 15, ContextClick = 16, MouseEnterWindow = 20, MouseLeaveWindow = 21,
    }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextClipping { Overflow = 0, Clip = 1 }
    public enum ImagePosition { ImageLeft = 0, ImageAbove = 1, ImageOnly = 2, TextOnly = 3 }

    public class ExitGUIException : Exception { }

    public sealed class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; } = EventType.Repaint;
        // The pointer in the current GUI space: screen pixels (top-left origin) through the inverse GUI.matrix,
        // relative to the window being drawn.
        public Vector2 mousePosition
        {
            get
            {
                var screen = new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0);
                Vector2 p = GUI.matrix.inverse.MultiplyPoint3x4(screen);
                return p - GUIState.WindowOrigin;
            }
        }
    }

    public class GUIContent
    {
        public string text { get; set; } = "";
        public string tooltip { get; set; } = "";
        /// <summary>
        /// Get-only and never set, so image is always null here and the image branches of CalcSize
        /// never run; Unity's GUIContent lets an image be set and has constructors that take one.
        /// </summary>
        public Texture image { get; }
        public static readonly GUIContent none = new GUIContent("");
        public GUIContent(string text) { this.text = text ?? ""; }
        public GUIContent(string text, string tooltip) { this.text = text ?? ""; this.tooltip = tooltip ?? ""; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
        internal GUIStyleState Copy() => new GUIStyleState { textColor = textColor, background = background };
    }

    public class GUIStyle : ICloneableStandIn
    {
        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextClipping clipping { get; set; }
        public ImagePosition imagePosition { get; set; }
        public Vector2 contentOffset { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
            padding = Copy(other.padding); margin = Copy(other.margin); border = Copy(other.border); overflow = Copy(other.overflow);
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping; imagePosition = other.imagePosition;
            contentOffset = other.contentOffset; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
        }
        static RectOffset Copy(RectOffset r) => new RectOffset(r.left, r.right, r.top, r.bottom);
        object ICloneableStandIn.CloneStandIn() => new GUIStyle(this);

        // Plain text metrics: each character is 0.55 em wide, a line is 1.25 em high (em = fontSize, 13 when unset).
        float Em => fontSize > 0 ? fontSize : (font != null && font.fontSize > 0 ? font.fontSize : 13);
        public float lineHeight => (float)Math.Round(Em * 1.25f);
        internal string Visible(string text) => richText ? GUIState.StripRichText(text ?? "") : (text ?? "");
        /// <summary>
        /// Unity measures text with the font; here, with fontSize unset (em 13), "OK" in the
        /// default button style gives a width of 2*13*0.55+12 = 26.3, rounded up to 27, and a
        /// height of 16+6 = 22.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            var lines = Visible(content?.text).Split('\n');
            float w = lines.Max(l => l.Length) * Em * 0.55f + padding.horizontal;
            float h = lines.Length * lineHeight + padding.vertical;
            if (content?.image != null) { w += content.image.width; h = Math.Max(h, content.image.height + padding.vertical); }
            return new Vector2(fixedWidth > 0 ? fixedWidth : (float)Math.Ceiling(w), fixedHeight > 0 ? fixedHeight : h);
        }
        /// <summary>
        /// Wrapping counts characters, not words as Unity does: at em 13, with a width of 100 and
        /// label padding of 4, perLine = (int)(96/7.15) = 13, so a 30-character line takes 3 lines.
        /// </summary>
        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0) return fixedHeight;
            var lines = Visible(content?.text).Split('\n');
            int count = lines.Length;
            if (wordWrap)
            {
                int perLine = Math.Max(1, (int)((width - padding.horizontal) / (Em * 0.55f)));
                count = lines.Sum(l => Math.Max(1, (l.Length + perLine - 1) / perLine));
            }
            return count * lineHeight + padding.vertical;
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        [SerializeField] Font m_font;
        [SerializeField] GUIStyle m_box, m_button, m_toggle, m_label, m_textField, m_textArea, m_window,
            m_horizontalSlider, m_horizontalSliderThumb, m_verticalSlider, m_verticalSliderThumb,
            m_horizontalScrollbar, m_horizontalScrollbarThumb, m_verticalScrollbar, m_verticalScrollbarThumb, m_scrollView;
        /// <summary>
        /// Builds its own styles with fixed paddings and margins instead of loading Unity's
        /// built-in skin. The vertical slider, scrollbar and scroll view styles get no getters and
        /// no style has a setter, unlike Unity's GUISkin.
        /// </summary>
        public GUISkin()
        {
            GUIStyle S(string n, int l, int r, int t, int b) => new GUIStyle { name = n, padding = new RectOffset(l, r, t, b), margin = new RectOffset(4, 4, 2, 2) };
            m_box = S("box", 6, 6, 6, 6); m_button = S("button", 6, 6, 3, 3); m_toggle = S("toggle", 15, 0, 3, 0); m_label = S("label", 2, 2, 3, 3);
            m_textField = S("textfield", 3, 3, 3, 3); m_textArea = S("textarea", 3, 3, 3, 3); m_window = S("window", 8, 8, 20, 6);
            m_horizontalSlider = S("horizontalslider", 0, 0, 0, 0); m_horizontalSliderThumb = S("horizontalsliderthumb", 7, 7, 0, 0);
            m_verticalSlider = S("verticalslider", 0, 0, 0, 0); m_verticalSliderThumb = S("verticalsliderthumb", 0, 0, 7, 7);
            m_horizontalScrollbar = S("horizontalscrollbar", 0, 0, 0, 0); m_horizontalScrollbarThumb = S("horizontalscrollbarthumb", 0, 0, 0, 0);
            m_verticalScrollbar = S("verticalscrollbar", 0, 0, 0, 0); m_verticalScrollbarThumb = S("verticalscrollbarthumb", 0, 0, 0, 0);
            m_scrollView = S("scrollview", 0, 0, 0, 0);
            foreach (var st in new[] { m_box, m_button, m_toggle, m_label, m_textField, m_textArea, m_window }) { st.normal.textColor = Color.white; st.wordWrap = st == m_label || st == m_box; }
            m_horizontalSlider.fixedHeight = 12; m_horizontalSliderThumb.fixedHeight = 12; m_horizontalSliderThumb.fixedWidth = 12;
        }
        public Font font { get => m_font; set => m_font = value; }
        public GUIStyle box { get => m_box; }
        public GUIStyle button { get => m_button; }
        public GUIStyle toggle { get => m_toggle; }
        public GUIStyle label { get => m_label; }
        public GUIStyle textField { get => m_textField; }
        public GUIStyle textArea { get => m_textArea; }
        public GUIStyle window { get => m_window; }
        public GUIStyle horizontalSlider { get => m_horizontalSlider; }
        public GUIStyle horizontalSliderThumb { get => m_horizontalSliderThumb; }
        public GUIStyle verticalScrollbarThumb { get => m_verticalScrollbarThumb; }
    }

    public sealed class GUILayoutOption
    {
        internal enum Kind { Width, Height, MinWidth, MaxWidth, MinHeight, MaxHeight, ExpandWidth, ExpandHeight }
        internal readonly Kind kind; internal readonly float value;
        internal GUILayoutOption(Kind kind, float value) { this.kind = kind; this.value = value; }
    }

    // Per-pass state shared by GUI, GUILayout and GUIHost.
    internal static class GUIState
    {
        internal sealed class Group
        {
            public bool horizontal; public Rect rect; public float cursor, extent; public GUILayoutOption[] options; public bool scroll;
        }
        internal static readonly Stack<Group> Groups = new Stack<Group>();
        internal static Vector2 WindowOrigin;
        internal static Rect LastRect;
        internal static string NextControlName;
        internal static string FocusedControl = "";
        internal static string HoverTooltip = "";

        static readonly Regex s_rich = new Regex("</?(color|b|i|size|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);
        internal static string StripRichText(string s) => s_rich.Replace(s, "");

        internal static void Reset(Rect root)
        {
            Groups.Clear();
            Groups.Push(new Group { rect = root });
            LastRect = new Rect(0, 0, 1, 1);
            WindowOrigin = Vector2.zero;
        }

        static float Opt(GUILayoutOption[] options, GUILayoutOption.Kind kind, float fallback)
        {
            if (options != null) foreach (var o in options) if (o != null && o.kind == kind) return o.value;
            return fallback;
        }

        // Size a control from its natural size and layout options, and place it in the current group.
        internal static Rect Place(Vector2 natural, bool stretchWidth, GUILayoutOption[] options)
        {
            var g = Groups.Peek();
            bool stretch = Opt(options, GUILayoutOption.Kind.ExpandWidth, stretchWidth ? 1 : 0) != 0;
            float avail = g.horizontal ? Math.Max(0, g.rect.width - g.cursor) : g.rect.width;
            float w = Opt(options, GUILayoutOption.Kind.Width, -1);
            if (w < 0) w = stretch && !g.horizontal ? avail : natural.x;
            w = Math.Max(w, Opt(options, GUILayoutOption.Kind.MinWidth, 0));
            w = Math.Min(w, Opt(options, GUILayoutOption.Kind.MaxWidth, float.MaxValue));
            float h = Opt(options, GUILayoutOption.Kind.Height, natural.y);
            h = Math.Max(h, Opt(options, GUILayoutOption.Kind.MinHeight, 0));
            h = Math.Min(h, Opt(options, GUILayoutOption.Kind.MaxHeight, float.MaxValue));
            return Advance(g, w, h);
        }
        static Rect Advance(Group g, float w, float h)
        {
            Rect r;
            if (g.horizontal) { r = new Rect(g.rect.x + g.cursor, g.rect.y, w, h); g.cursor += w + 4; g.extent = Math.Max(g.extent, h); }
            else { r = new Rect(g.rect.x, g.rect.y + g.cursor, w, h); g.cursor += h + 2; g.extent = Math.Max(g.extent, w); }
            LastRect = r;
            return r;
        }

        internal static void BeginGroup(bool horizontal, bool scroll, GUIStyle style, GUILayoutOption[] options)
        {
            var parent = Groups.Peek();
            float availW = parent.horizontal ? Math.Max(0, parent.rect.width - parent.cursor) : parent.rect.width;
            float w = Opt(options, GUILayoutOption.Kind.Width, availW);
            var pad = style?.padding ?? new RectOffset();
            var origin = parent.horizontal ? new Vector2(parent.rect.x + parent.cursor, parent.rect.y) : new Vector2(parent.rect.x, parent.rect.y + parent.cursor);
            Groups.Push(new Group { horizontal = horizontal, scroll = scroll, options = options, rect = new Rect(origin.x + pad.left, origin.y + pad.top, Math.Max(0, w - pad.horizontal), 0) });
        }
        internal static void EndGroup(GUIStyle style)
        {
            if (Groups.Count <= 1) throw new ArgumentException("GUILayout: End called without a matching Begin.");
            var g = Groups.Pop();
            var pad = style?.padding ?? new RectOffset();
            float contentH = g.horizontal ? g.extent : g.cursor;
            float contentW = g.horizontal ? g.cursor : g.rect.width;
            var parent = Groups.Peek();
            float w = Opt(g.options, GUILayoutOption.Kind.Width, contentW + pad.horizontal);
            if (!parent.horizontal && !g.horizontal) w = Opt(g.options, GUILayoutOption.Kind.Width, g.rect.width + pad.horizontal);
            float h = Opt(g.options, GUILayoutOption.Kind.Height, contentH + pad.vertical);
            h = Math.Max(h, Opt(g.options, GUILayoutOption.Kind.MinHeight, 0));
            Advance(parent, w, h);
        }
        internal static int Depth => Groups.Count;
        internal static void Unwind(int depth) { while (Groups.Count > depth && Groups.Count > 1) Groups.Pop(); }

        internal static void NoteHover(Rect r, GUIContent content)
        {
            if (Event.current != null && !string.IsNullOrEmpty(content?.tooltip) && r.Contains(Event.current.mousePosition)) HoverTooltip = content.tooltip;
        }
        internal static string TakeControlName() { var n = NextControlName; NextControlName = null; return n; }
    }

    // Host-facing (stand-in only): runs GUI passes, keeps the text lines drawn, and feeds clicks, typing and
    // slider values to the controls of the next pass.
    public static class GUIHost
    {
        sealed class Request
        {
            public string kind, target, text; public float value; public bool armed, done; public int disabledHits;
            public override string ToString() => kind == "click" ? $"click \"{target}\"" : kind == "type" ? $"type \"{text}\" after label \"{target}\"" : $"slide {value.ToString("0.###", CultureInfo.InvariantCulture)} after label \"{target}\"";
        }
        static readonly List<Request> s_queued = new List<Request>();
        static List<Request> s_active = new List<Request>();
        static List<string> s_lines = new List<string>();
        static List<string> s_last = new List<string>();
        static readonly List<string> s_unmatched = new List<string>();

        public static bool InPass { get; private set; }
        public static int PassCount { get; private set; }
        // The lines of the last finished pass.
        public static IReadOnlyList<string> Lines => s_last;
        // Requests of the last pass that found no enabled control, with a reason.
        public static IReadOnlyList<string> Unmatched => s_unmatched;
        // False when a Click of the last pass matched no enabled button or toggle.
        public static bool LastClickMatched { get; private set; } = true;

        // Texts may end with '*' to match by prefix.
        public static void Click(string text) => s_queued.Add(new Request { kind = "click", target = text ?? "" });
        // label "" means the next text field drawn at all.
        public static void Type(string label, string text) => s_queued.Add(new Request { kind = "type", target = label ?? "", text = text ?? "" });
        public static void Slide(string label, float value) => s_queued.Add(new Request { kind = "slide", target = label ?? "", value = value });
        public static void ClearRequests() => s_queued.Clear();

        public static void BeginPass()
        {
            s_lines = new List<string>();
            s_active = new List<Request>(s_queued);
            s_queued.Clear();
            foreach (var r in s_active) r.armed = r.kind != "click" && r.target == "";
            GUIState.Reset(new Rect(0, 0, Screen.width, Screen.height));
            GUIState.HoverTooltip = "";
            GUIState.NextControlName = null;
            GUI.matrix = Matrix4x4.identity;
            // Unity calls OnGUI at least once for a Layout event and once for Repaint, plus once
            // per input event; here each pass calls it once, under this single Repaint event.
            Event.current = new Event { type = EventType.Repaint };
            InPass = true;
        }
        public static void EndPass()
        {
            InPass = false;
            s_last = s_lines;
            s_unmatched.Clear();
            foreach (var r in s_active.Where(r => !r.done))
                s_unmatched.Add(r + (r.disabledHits > 0 ? $": only disabled controls matched ({r.disabledHits})" : r.kind == "click" ? ": no button or toggle with this text" : r.armed ? ": no control after the label" : ": label not drawn"));
            LastClickMatched = s_active.All(r => r.kind != "click" || r.done);
            s_active = new List<Request>();
            Event.current = null;
            PassCount++;
        }

        // One pass calling OnGUI on every active, enabled MonoBehaviour (ExitGUIException ends that behaviour's pass).
        public static void Pass()
        {
            BeginPass();
            try
            {
                foreach (var mb in Object.Registry.OfType<MonoBehaviour>().ToArray())
                {
                    if (mb == null || !mb.isActiveAndEnabled) continue;
                    int depth = GUIState.Depth;
                    try { Component.InvokeMessage(mb, "OnGUI"); }
                    catch (ExitGUIException) { }
                    catch (Exception e) { EngineHost.Report(mb, "OnGUI", e); }
                    finally { GUIState.Unwind(depth); GUIState.WindowOrigin = Vector2.zero; }
                }
            }
            finally { EndPass(); }
        }

        internal static void Record(string line)
        {
            if (!InPass) return;
            s_lines.Add(line.Replace("\r\n", "\n").Replace("\n", " \\n "));
        }
        // Exact text, or a prefix when the request ends with '*' ("Item: *").
        static bool Matches(string pattern, string text) =>
            pattern == text || (pattern.EndsWith("*") && pattern.Length > 1 && (text ?? "").StartsWith(pattern.Substring(0, pattern.Length - 1), StringComparison.Ordinal));
        static string Disabled(string line) => GUI.enabled ? line : line + " (disabled)";

        internal static void OnLabel(string text)
        {
            Record(text);
            foreach (var kind in new[] { "type", "slide" })
            {
                var r = s_active.FirstOrDefault(x => x.kind == kind && !x.done && !x.armed && x.target != "" && Matches(x.target, text));
                if (r != null) r.armed = true;
            }
        }
        internal static bool OnButton(string text, string line)
        {
            Record(Disabled(line));
            return TakeClick(text, line);
        }
        static bool TakeClick(string text, string line)
        {
            var r = s_active.FirstOrDefault(x => x.kind == "click" && !x.done && (Matches(x.target, text) || Matches(x.target, line)));
            if (r == null) return false;
            if (!GUI.enabled) { r.disabledHits++; return false; }
            r.done = true;
            return true;
        }
        internal static bool OnToggle(bool value, string text)
        {
            string Line(bool v) => (v ? "[x] " : "[ ] ") + text;
            if (TakeClick(text, Line(value))) value = !value;
            Record(Disabled(Line(value)));
            return value;
        }
        internal static string OnTextField(string value, int maxLength)
        {
            var r = s_active.FirstOrDefault(x => x.kind == "type" && !x.done && x.armed);
            if (r != null)
            {
                if (GUI.enabled) { r.done = true; value = r.text; if (maxLength > 0 && value.Length > maxLength) value = value.Substring(0, maxLength); }
                else { r.disabledHits++; r.armed = r.target == ""; }
            }
            Record(Disabled("{" + value + "}"));
            return value;
        }
        internal static float OnSlider(float value, float left, float right)
        {
            var r = s_active.FirstOrDefault(x => x.kind == "slide" && !x.done && x.armed);
            if (r != null)
            {
                if (GUI.enabled) { r.done = true; value = Mathf.Clamp(r.value, Math.Min(left, right), Math.Max(left, right)); }
                else { r.disabledHits++; r.armed = r.target == ""; }
            }
            Record(Disabled("<" + value.ToString("0.###", CultureInfo.InvariantCulture) + ">"));
            return value;
        }
    }

    public static class GUI
    {
        static GUISkin s_skin;
        static GUISkin s_default;
        public static GUISkin skin
        {
            get => s_skin != null ? s_skin : (s_skin = DefaultSkin);
            set => s_skin = value != null ? value : DefaultSkin;
        }
        static GUISkin DefaultSkin => s_default != null ? s_default : (s_default = ScriptableObject.CreateInstance<GUISkin>());
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        // The tooltip of the last control drawn under the pointer in this pass.
        public static string tooltip { get => GUIState.HoverTooltip; }

        static GUIContent C(string text) => new GUIContent(text);

        public static void Label(Rect position, string text, GUIStyle style) => Label(position, C(text), style);
        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            GUIState.NoteHover(position, content);
            GUIHost.OnLabel((style ?? skin.label).Visible(content?.text));
        }
        public static void Box(Rect position, string text, GUIStyle style) => Box(position, C(text), style);
        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            GUIState.NoteHover(position, content);
            GUIHost.Record("| " + (style ?? skin.box).Visible(content?.text) + " |");
        }
        /// <summary>
        /// Returns true only when a queued GUIHost.Click matches its text or its bracketed line,
        /// never from the mouse, unlike Unity's, which reacts to a press inside position.
        /// </summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            GUIState.TakeControlName(); GUIState.NoteHover(position, content);
            var text = (style ?? skin.button).Visible(content?.text);
            return GUIHost.OnButton(text, "[" + text + "]");
        }
        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
        {
            GUIState.TakeControlName(); GUIState.NoteHover(position, content);
            bool result = GUIHost.OnToggle(value, (style ?? skin.toggle).Visible(content?.text));
            if (result != value) changed = true;
            return result;
        }
        /// <summary>
        /// A matching type request replaces the whole value, cut to maxLength when that is
        /// positive, instead of keyboard edits at a caret as in Unity.
        /// </summary>
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            GUIState.TakeControlName();
            var result = GUIHost.OnTextField(text ?? "", maxLength);
            if (result != (text ?? "")) changed = true;
            return result;
        }
        /// <summary>
        /// Ignores position and the mouse, unlike Unity's slider, which is dragged: the value
        /// changes only through an armed slide request, clamped into the range.
        /// </summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            GUIState.TakeControlName();
            float result = GUIHost.OnSlider(value, leftValue, rightValue);
            if (result != value) changed = true;
            return result;
        }

        /// <summary>
        /// Both draw nothing and record no line, so textures leave no trace in GUIHost.Lines, while
        /// Unity draws the image into position.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }

        public delegate void WindowFunction(int id);

        /// <summary>
        /// Unity calls window functions after the OnGUI code returns, and its ModalWindow blocks
        /// input to other windows; here both run inline and differ only in the recorded header.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style) => DoWindow("window", id, clientRect, func, content, style);
        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style) => DoWindow("modal", id, clientRect, func, content, style);

        // The window function runs at once, with layout in the window's own coordinates (padding inside).
        static Rect DoWindow(string kind, int id, Rect rect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            style = style ?? skin.window;
            var title = style.Visible(content?.text);
            GUIHost.Record(string.IsNullOrEmpty(title) ? "== " + kind + " ==" : "== " + kind + ": " + title + " ==");
            var savedGroups = GUIState.Groups.Reverse().ToArray();
            var savedOrigin = GUIState.WindowOrigin;
            var pad = style.padding;
            GUIState.Reset(new Rect(pad.left, pad.top, Math.Max(0, rect.width - pad.horizontal), Math.Max(0, rect.height - pad.vertical)));
            GUIState.WindowOrigin = savedOrigin + rect.position;
            try { func?.Invoke(id); }
            finally
            {
                GUIState.Groups.Clear();
                foreach (var g in savedGroups) GUIState.Groups.Push(g);
                GUIState.WindowOrigin = savedOrigin;
            }
            return rect;
        }
        /// <summary>
        /// Empty, and DoWindow returns the rect it was given, so windows never move; in Unity,
        /// DragWindow lets the user drag the window and Window returns the moved rect.
        /// </summary>
        public static void DragWindow(Rect position) { }

        /// <summary>
        /// The next control's TakeControlName discards the name and FocusControl only stores a
        /// string, so neither decides which control gets typing, unlike Unity's keyboard focus.
        /// </summary>
        public static void SetNextControlName(string name) => GUIState.NextControlName = name;
        public static void FocusControl(string name) => GUIState.FocusedControl = name ?? "";
    }

    public static class GUILayout
    {
        static GUISkin Skin => GUI.skin;
        static GUIContent C(string text) => new GUIContent(text);

        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Kind.Width, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Kind.Height, height);
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption(GUILayoutOption.Kind.MinWidth, minWidth);
        public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption(GUILayoutOption.Kind.MaxWidth, maxWidth);
        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption(GUILayoutOption.Kind.MinHeight, minHeight);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Kind.ExpandWidth, expand ? 1 : 0);

        public static void Label(string text, params GUILayoutOption[] options) => Label(C(text), Skin.label, options);
        public static void Label(GUIContent content, params GUILayoutOption[] options) => Label(content, Skin.label, options);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Label(C(text), style, options);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            style = style ?? Skin.label;
            var r = GUIState.Place(new Vector2(style.CalcSize(content).x, 0), style.stretchWidth, options);
            if (!HasOption(options, GUILayoutOption.Kind.Height)) { r.height = style.wordWrap ? style.CalcHeight(content, r.width) : style.CalcSize(content).y; FixLast(r); }
            GUI.Label(r, content, style);
        }
        public static bool Button(string text, params GUILayoutOption[] options) => Button(C(text), Skin.button, options);
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => Button(content, Skin.button, options);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            style = style ?? Skin.button;
            return GUI.Button(GUIState.Place(style.CalcSize(content), style.stretchWidth, options), content, style);
        }
        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) => Toggle(value, content, Skin.toggle, options);
        public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            style = style ?? Skin.toggle;
            return GUI.Toggle(GUIState.Place(style.CalcSize(content), style.stretchWidth, options), value, content, style);
        }
        public static string TextField(string text, params GUILayoutOption[] options) => TextField(text, -1, Skin.textField, options);
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) => TextField(text, maxLength, Skin.textField, options);
        public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options)
        {
            style = style ?? Skin.textField;
            var r = GUIState.Place(style.CalcSize(C(text)), true, options);
            return GUI.TextField(r, text, maxLength, style);
        }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) =>
            HorizontalSlider(value, leftValue, rightValue, Skin.horizontalSlider, Skin.horizontalSliderThumb, options);
        public static float HorizontalSlider(float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb, params GUILayoutOption[] options)
        {
            var r = GUIState.Place(new Vector2(100, Math.Max(12, (slider ?? Skin.horizontalSlider).fixedHeight)), true, options);
            return GUI.HorizontalSlider(r, value, leftValue, rightValue);
        }

        public static void Space(float pixels)
        {
            var g = GUIState.Groups.Peek();
            g.cursor += pixels;
        }
        /// <summary>
        /// Empty here: later controls are not pushed toward the group's far edge as Unity's
        /// flexible space would do.
        /// </summary>
        public static void FlexibleSpace() { }

        public static void BeginHorizontal(params GUILayoutOption[] options) => GUIState.BeginGroup(true, false, null, options);
        public static void EndHorizontal() => GUIState.EndGroup(null);
        public static void BeginVertical(params GUILayoutOption[] options) => GUIState.BeginGroup(false, false, null, options);
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => GUIState.BeginGroup(false, false, style, options);
        public static void EndVertical() => GUIState.EndGroup(null);

        /// <summary>
        /// Returns the position it was given and neither clips nor scrolls: unless given a Height,
        /// the group grows with its content, unlike Unity's viewport.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
        { GUIState.BeginGroup(false, true, null, options); return scrollPosition; }
        public static void EndScrollView() => GUIState.EndGroup(null);

        static bool HasOption(GUILayoutOption[] options, GUILayoutOption.Kind kind) => options != null && options.Any(o => o != null && o.kind == kind);
        static void FixLast(Rect r)
        {
            // A word-wrapped label's height depends on its placed width: correct the group's advance.
            var g = GUIState.Groups.Peek();
            var old = GUIState.LastRect;
            if (!g.horizontal) g.cursor += r.height - old.height; else g.extent = Math.Max(g.extent, r.height);
            GUIState.LastRect = r;
        }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => GUIState.Place(new Vector2(width, height), false, options);
        public static Rect GetLastRect() => GUIState.LastRect;
    }

    public static class GUIUtility
    {
        // Non-zero while a control is being dragged.
        public static int hotControl { get; }
        /// <summary>
        /// The hotControl property above has no setter and is always 0 here, and keyboardControl is
        /// only stored; in Unity both change as controls are pressed or focused.
        /// </summary>
        public static int keyboardControl { get; set; }
        // An in-memory clipboard.
        public static string systemCopyBuffer { get; set; } = "";
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            var p = new Vector3(pivotPoint.x, pivotPoint.y, 0);
            GUI.matrix = Matrix4x4.Translate(p) * Matrix4x4.Rotate(Quaternion.Euler(0, 0, angle)) * Matrix4x4.Translate(-p) * GUI.matrix;
        }
    }
}
