// Stand-in for Unity's legacy input manager (UnityEngine.Input) under the stand-in host: the host holds keys
// with Input.SetKey and advances frames with Time.Step; GetKeyDown is true only in the frame of the change.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();      // what the host holds now
        static readonly HashSet<KeyCode> s_frameHeld = new HashSet<KeyCode>(); // held as seen in the current frame
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }
        public static string inputString { get; set; } = "";

        // Stand-in only: press (held=true) or release a key; takes effect from the next Time.Step frame.
        public static void SetKey(KeyCode key, bool held)
        {
            if (held) s_held.Add(key); else s_held.Remove(key);
        }
        // Stand-in only: release every key.
        public static void ReleaseAll() => s_held.Clear();

        internal static void NewFrame()
        {
            s_down.Clear(); s_up.Clear();
            foreach (var k in s_held) if (!s_frameHeld.Contains(k)) s_down.Add(k);
            foreach (var k in s_frameHeld) if (!s_held.Contains(k)) s_up.Add(k);
            s_frameHeld.Clear();
            s_frameHeld.UnionWith(s_held);
        }

        public static bool GetKey(KeyCode key) => s_frameHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
    }
}
