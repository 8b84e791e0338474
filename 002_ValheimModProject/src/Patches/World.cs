/*
 * Harmony patches that change world rules for objects Gate reports as near: full structural
 * support, ships that take no damage, frozen creature AI, scaled taming and crop growth, plants
 * that stay healthy, and map-picked destinations. Each patch first checks its feature key through
 * Gate and, when that check fails, returns true or leaves the result alone, so the game's own
 * method runs unchanged. A prefix returning false skips the original method, and __result stands
 * in for its return value.
 */
using BepInEx;
using HarmonyLib;
using System;
using UnityEngine;
using ValheimModProject.Core;
using ValheimModProject.Models;
using ValheimModProject.Shared;

namespace ValheimModProject.Patches
{
[HarmonyPatch(typeof(WearNTear), "UpdateSupport")]
internal static class StructuralSupport
{
    private static bool Prefix(WearNTear __instance)
    {
        if (!Gate.On("Support") || !Gate.Near(__instance)) return true;
        // Run returns true only when the delegate finished, so the original UpdateSupport is
        // skipped on success and still runs if the reflection failed.
        return !Gate.P.Runtime.Run("Structural support", delegate
        {
            var maximum = (float)Reflect.Call(__instance, "GetMaxSupport");
            Reflect.Set(__instance, "m_support", maximum);
            // The maximum is also written to the object's ZDO under s_support, so the stored value
            // matches the field.
            __instance.GetComponent<ZNetView>().GetZDO().Set(global::ZDOVars.s_support, maximum);
        });
    }
}

[HarmonyPatch(typeof(WearNTear), "ApplyDamage")]
internal static class BoatProtection
{
    private static bool Prefix(WearNTear __instance, ref bool __result)
    {
        if (!Gate.On("BoatHealth") || !Gate.Near(__instance) || __instance.GetComponent<Ship>() == null) return true;
        __result = false;
        return false;
    }
}

[HarmonyPatch(typeof(MonsterAI), "UpdateAI")]
internal static class FreezeMonsterAI
{
    private static bool Prefix(MonsterAI __instance, ref bool __result)
    {
        if (!Gate.On("FreezeAI") || !Gate.Near(__instance)) return true;
        __result = false;
        return false;
    }
}
[HarmonyPatch(typeof(AnimalAI), "UpdateAI")]
internal static class FreezeAnimalAI
{
    private static bool Prefix(AnimalAI __instance, ref bool __result)
    {
        if (!Gate.On("FreezeAI") || !Gate.Near(__instance)) return true;
        __result = false;
        return false;
    }
}

[HarmonyPatch(typeof(Tameable), "DecreaseRemainingTime")]
internal static class TamingSpeed
{
    private static void Prefix(Tameable __instance, ref float time)
    {
        // There is no toggle here: the multiplier always applies near the player, and its default
        // of 1 leaves time unchanged. Example: 2 seconds with Taming 10 counts as 20, capped at
        // 100000000.
        if (Gate.Near(__instance)) time = SafeValues.Clamp(time * Gate.P.Settings.Get("Taming"), 0, 100000000f);
    }
}

[HarmonyPatch(typeof(Plant), "GetGrowTime")]
internal static class PlantGrowth
{
    private static void Postfix(Plant __instance, ref float __result)
    {
        // Example: a grow time of 4000 with Plants 4 becomes 1000; the 0.1 floor keeps the result
        // positive.
        if (Gate.Near(__instance)) __result = Math.Max(0.1f, __result / Gate.P.Settings.Get("Plants"));
    }
}

[HarmonyPatch(typeof(Plant), "UpdateHealth")]
internal static class PlantAnywhere
{
    private static void Postfix(Plant __instance)
    {
        if (!Gate.On("PlantAnywhere") || !Gate.Near(__instance)) return;
        Gate.Safe("Plant anywhere", delegate
        {
            Reflect.Set(__instance, "m_status", Plant.Status.Healthy);
        });
    }
}

[HarmonyPatch(typeof(Minimap), "OnMapMiddleClick")]
internal static class MapDestination
{
    private static bool Prefix(Minimap __instance)
    {
        if (!Gate.Active || !Gate.P.World.SelectMapDestination) return true;
        Gate.Safe("Map destination", delegate
        {
            Vector3 target = (Vector3)Reflect.Call(__instance, "ScreenToWorldPoint", GameApi.PointerPosition);
            if (WorldGenerator.instance != null) target.y = WorldGenerator.instance.GetHeight(target.x, target.z) + 3;
            Gate.P.World.PendingMapDestination = target;
            Gate.P.World.HasMapDestination = true;
            // Clearing the flag means the next middle click gets the game's normal handling.
            Gate.P.World.SelectMapDestination = false;
            __instance.SetMapMode(Minimap.MapMode.Small);
            Gate.P.Menu.Open();
            Gate.P.Runtime.Notify("Map destination selected. Review the coordinates and confirm teleport in Map / Teleport.");
        });
        // While selection mode is on, the middle click is always consumed, even if the delegate
        // above failed.
        return false;
    }
}
}
