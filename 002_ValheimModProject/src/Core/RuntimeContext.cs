/*
 * Holds the per-session context that patches and menu actions share: the local player, whether
 * game-changing actions are allowed, the on-screen notice and error reporting. Run wraps an action
 * so any exception becomes a notice, a throttled log warning and a false result.
 */
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValheimModProject.Core
{
public sealed class RuntimeContext
{
    private readonly ManualLogSource log;
    private readonly Dictionary<string, float> errorTimes = new Dictionary<string, float>();
    public readonly Dictionary<string, string> PatchStatus = new Dictionary<string, string>();
    private static string gameVersion;
    public static string GameVersion
    {
        get
        {
            // A failure is cached as Unavailable too, so the lookup runs at most once.
            if (gameVersion != null) return gameVersion;
            try
            {
                // Passing a Type makes Reflect.Call invoke the static GetVersionString.
                gameVersion = (string)Reflect.Call(
                    typeof(Player).Assembly.GetType("Version", true),
                    "GetVersionString",
                    false
                );
            }
            catch
            {
                gameVersion = "Unavailable";
            }
            return gameVersion;
        }
    }
    public string Notice = "Ready. Load a local world to use game actions.";
    public float NoticeUntil;

    public RuntimeContext(ManualLogSource log) { this.log = log; }
    public Player Player { get { return Player.m_localPlayer; } }
    public bool CanMutate
    {
        get
        {
            // Actions need a living local player who is not teleporting, in a world this process
            // runs as server.
            return Player != null && ZNet.instance != null && ZNet.instance.IsServer() && !Player.IsDead() && !Player.IsTeleporting();
        }
    }
    public Player RequirePlayer()
    {
        if (Player == null) throw new InvalidOperationException("Load a character into a world first.");
        if (!CanMutate) throw new InvalidOperationException("Game-changing actions require a living local player in a local or self-hosted world.");
        return Player;
    }
    public void Notify(string text) { Notice = text; NoticeUntil = Time.unscaledTime + 12; }
    public bool Run(string name, Action action)
    {
        try { action(); return true; }
        catch (Exception ex)
        {
            // Reflective calls wrap thrown errors in TargetInvocationException; the inner
            // exception carries the useful message.
            Exception source = ex is System.Reflection.TargetInvocationException && ex.InnerException != null
                ? ex.InnerException
                : ex;
            Error(name, source);
            return false;
        }
    }
    public void Error(string feature, Exception error)
    {
        Notify(feature + ": " + error.Message);
        float last;
        // The notice updates every time, but each feature logs at most once per 30 seconds; errors
        // at 0, 10 and 31 seconds log twice.
        if (!errorTimes.TryGetValue(feature, out last) || Time.unscaledTime - last > 30)
        {
            errorTimes[feature] = Time.unscaledTime;
            log.LogWarning(feature + ": " + error.GetType().Name + " — " + error.Message);
        }
    }
    public static bool Owned(Component component)
    {
        if (component == null) return false;
        ZNetView view = component.GetComponent<ZNetView>();
        return view != null && view.IsValid() && view.IsOwner();
    }
}
}
