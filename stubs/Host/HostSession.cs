// Stand-in host (the game's part): one running game with the mod loaded, for the console host and the mod's tests.
// It builds the world from a world file, loads the plug-in as BepInEx does, drives frames, presses keys, clicks,
// types and slides through the IMGUI stand-in, shows the screen as text, and tears everything down again so a
// fresh session can start in the same process (one session at a time: the engine and the game keep statics).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class HostSession : IDisposable
{
    // Real time per frame.
    public const float FrameSeconds = 0.05f;
    readonly GameObject manager;
    string lastLogSeen;
    int errorsSeen;
    bool disposed;

    public ValheimModProject.Plugin Plugin { get; }
    public Player Player { get; }
    // Why the last Click/Type/Slide found no enabled control (empty when it matched).
    public IReadOnlyList<string> LastUnmatched { get; private set; } = new string[0];
    // Exceptions thrown by Unity messages (Awake, Update, OnGUI...) during this session.
    public IReadOnlyList<string> Errors => EngineHost.Errors;

    public HostSession(string worldPath, string dataFolder)
    {
        EngineHost.ClearErrors();
        BepInEx.Paths.ConfigPath = dataFolder;
        lastLogSeen = BepInEx.Logging.Logger.RecentLines.LastOrDefault();
        Player = WorldFile.Load(worldPath);
        manager = new GameObject("BepInEx_Manager");
        Plugin = manager.AddComponent<ValheimModProject.Plugin>();
        Frames(1);
    }

    public void Frames(int n) { for (int i = 0; i < n; i++) EngineHost.Frame(FrameSeconds); }

    // Held for one frame, released the next, then one more frame so the screen shows the settled state.
    public void Press(KeyCode key)
    {
        Input.SetKey(key, true); Frames(1);
        Input.SetKey(key, false); Frames(2);
    }

    // Each request is taken by the next GUI pass; two more frames let a queued menu action run and be drawn.
    public bool Click(string text) { GUIHost.Click(text); return Settle(); }
    public bool Type(string label, string text) { GUIHost.Type(label, text); return Settle(); }
    public bool Slide(string label, float value) { GUIHost.Slide(label, value); return Settle(); }
    bool Settle()
    {
        Frames(1);
        LastUnmatched = GUIHost.Unmatched.ToArray();
        Frames(2);
        return LastUnmatched.Count == 0;
    }

    // The last GUI pass, one line of the local player's state, then log lines and errors new since the last call.
    public string Screen()
    {
        var lines = new List<string>(GUIHost.Lines);
        Player p = Player.m_localPlayer;
        lines.Add(p == null ? "player: none" : string.Format(CultureInfo.InvariantCulture,
            "player: {0}  pos ({1:0.0}, {2:0.0}, {3:0.0})  health {4:0.#}/{5:0.#}  stamina {6:0.#}/{7:0.#}  eitr {8:0.#}/{9:0.#}  god {10}  ghost {11}  fly {12}",
            p.GetPlayerName(), p.transform.position.x, p.transform.position.y, p.transform.position.z, p.GetHealth(), p.GetMaxHealth(),
            p.GetStamina(), p.GetMaxStamina(), p.GetEitr(), p.GetMaxEitr(), OnOff(p.InGodMode()), OnOff(p.InGhostMode()), OnOff(p.InDebugFlyMode())));
        lines.AddRange(NewLog().Select(l => "log: " + l));
        lines.AddRange(Errors.Skip(errorsSeen).Select(e => "error: " + e));
        errorsSeen = Errors.Count;
        return string.Join("\n", lines);
    }
    static string OnOff(bool on) => on ? "on" : "off";
    IEnumerable<string> NewLog()
    {
        var all = BepInEx.Logging.Logger.RecentLines.ToList();
        int seen = lastLogSeen == null ? -1 : all.FindLastIndex(l => ReferenceEquals(l, lastLogSeen));
        lastLogSeen = all.LastOrDefault() ?? lastLogSeen;
        return all.Skip(seen + 1);
    }

    // The game switching scenes (the plug-in closes the menu and restores what it changed).
    public void Scene(string name = "main") { SceneManager.LoadScene(name); Frames(1); }

    public void Quit() => Dispose();

    // Unity destroys the plug-in object (its OnDestroy saves and unpatches), then the whole world goes;
    // the game's and engine's statics go back to their start values.
    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        Quietly(() => UnityEngine.Object.DestroyImmediate(manager));
        foreach (var o in Resources.FindObjectsOfTypeAll<UnityEngine.Object>()) Quietly(() => UnityEngine.Object.DestroyImmediate(o));
        const BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        Player.m_localPlayer = null;
        Game.m_worldLevel = 0;
        WorldGenerator.Deitialize();
        ZNet.SetServer(true, false, false, "", "", null);
        typeof(Localization).GetField("m_instance", statics)?.SetValue(null, null);
        (typeof(ServerOptionsGUI).GetField("m_modifierValues", statics)?.GetValue(null) as System.Collections.IDictionary)?.Clear();
        ((Splatform.LocalDistributionPlatform)Splatform.PlatformManager.DistributionPlatform).LocalUser = null;
        GUIHost.ClearRequests(); GUI.skin = null; Input.ReleaseAll(); Input.mousePosition = Vector3.zero;
        Time.timeScale = 1f; Physics.GroundHeight = 0f; Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
    }
    static void Quietly(Action action) { try { action(); } catch (Exception e) { Debug.LogException(e); } }
}
