/*
 * What every patch asks before it changes the game: Gate tells whether the plug-in is loaded with a
 * local player who may change the world, whether a feature key is on, and whether an object is near
 * that player and owned here. PatchInstaller applies every patch class of this assembly one by
 * one and records each result in RuntimeContext.PatchStatus, so one failing patch leaves the
 * others working and DEBUG can count them.
 */
using HarmonyLib;
using System;
using UnityEngine;
using ValheimModProject.Core;

namespace ValheimModProject.Patches
{
internal static class Gate
{
    public static Plugin P { get { return Plugin.Instance; } }
    /// <summary>
    /// The plug-in has finished Awake.
    /// </summary>
    public static bool Loaded { get { return P != null && P.Settings != null && P.World != null; } }
    /// <summary>
    /// Loaded, and the runtime allows game-changing actions.
    /// </summary>
    public static bool Active { get { return Loaded && P.Runtime.CanMutate; } }
    public static bool On(string key) { return Active && P.Settings.On(key); }
    /// <summary>
    /// Within the Radius setting of the local player, and owned by this process.
    /// </summary>
    public static bool Near(Component component)
    {
        return Active && component != null && RuntimeContext.Owned(component) && Vector3.Distance(component.transform.position, P.Runtime.Player.transform.position) <= P.Settings.Get("Radius");
    }
    /// <summary>
    /// The character is the local player.
    /// </summary>
    public static bool Local(Character character) { return Active && character != null && character == P.Runtime.Player; }
    public static void Safe(string feature, Action action) { if (P != null) P.Runtime.Run(feature, action); }
}

internal static class PatchInstaller
{
    public static void Install(Harmony harmony, RuntimeContext runtime)
    {
        foreach (Type type in AccessTools.GetTypesFromAssembly(typeof(PatchInstaller).Assembly))
        {
            if (type.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0) continue;
            try { harmony.CreateClassProcessor(type).Patch(); runtime.PatchStatus[type.Name] = "OK"; }
            catch (Exception ex) { runtime.PatchStatus[type.Name] = (ex.InnerException ?? ex).Message; }
        }
    }
}
}
