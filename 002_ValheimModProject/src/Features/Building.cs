/*
 * Harmony patches for the BUILDING and CRAFTING keys of the local player. Materials are free by
 * quality level, as the game passes it: 0 for a building piece, 1 for a new item and higher for
 * an upgrade. The station requirement of a piece is lifted while the game checks it, and put back
 * afterwards. The placement ghost gets the reach and rotation step overrides and, after the game
 * has judged it, a relaxed status; a private ward, a player in the way or a missing surface ray
 * still refuse the placement. Crafting can skip the station, its level or the timer, and repairs
 * can skip the station.
 */
using System;
using HarmonyLib;
using ValheimModProject.Core;
using ValheimModProject.Patches;

namespace ValheimModProject.Features
{
[HarmonyPatch(typeof(Player), "ConsumeResources")]
internal static class FreeResources
{
    private static bool Prefix(Player __instance, int qualityLevel) { return !Free(__instance, qualityLevel); }
    internal static bool Free(Player player, int qualityLevel) { return Gate.Local(player) && Gate.On(qualityLevel <= 0 ? "NoBuildCost" : qualityLevel == 1 ? "NoCraftCost" : "NoUpgradeCost"); }
}

[HarmonyPatch(typeof(Player), "HaveRequirements", typeof(Recipe), typeof(bool), typeof(int), typeof(int))]
internal static class CraftRequirements
{
    // Free materials waive the materials alone: the station and its level are still asked (through CraftingStations).
    private static void Postfix(Player __instance, Recipe recipe, bool discover, int qualityLevel, ref bool __result)
    {
        if (!__result && !discover && FreeResources.Free(__instance, qualityLevel)) __result = (bool)Reflect.Call(__instance, "RequiredCraftingStation", recipe, qualityLevel, true);
    }
}

[HarmonyPatch(typeof(Player), "HaveRequirements", typeof(Piece), typeof(Player.RequirementMode))]
internal static class BuildRequirements
{
    static Piece lifted;
    static CraftingStation station;
    private static bool Prefix(Player __instance, Piece piece, ref bool __result)
    {
        if (!Gate.Local(__instance)) return true;
        if (Gate.On("NoWorkbench") && piece.m_craftingStation != null) { lifted = piece; station = piece.m_craftingStation; piece.m_craftingStation = null; }
        if (!Gate.On("NoBuildCost")) return true;
        __result = piece.m_craftingStation == null || CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, __instance.transform.position) != null;
        return false;
    }
    private static void Finalizer() { if (lifted != null) lifted.m_craftingStation = station; lifted = null; station = null; }
}

[HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
internal static class Placement
{
    static readonly FieldOverrides reach = new FieldOverrides();
    private static void Prefix(Player __instance)
    {
        if (!Gate.Local(__instance)) return;
        float distance = Gate.P.Settings.Get("BuildDistance"), step = Gate.P.Settings.Get("Rotation");
        reach.Set(__instance, "m_maxPlaceDistance", distance, distance > 0f);
        reach.Set(__instance, "m_placeRotationDegrees", step, step != 22.5f);
    }
    private static void Postfix(Player __instance)
    {
        if (!Gate.Local(__instance)) return;
        object status = Reflect.Get<object>(__instance, "m_placementStatus");
        string name = status.ToString();
        bool kept = name == "Valid" || name == "PrivateZone" || name == "BlockedbyPlayer" || name == "NoRayHits";
        if (!kept && (Gate.On("Placement") || (Gate.On("Overlap") && name == "MoreSpace"))) Reflect.Set(__instance, "m_placementStatus", Enum.Parse(status.GetType(), "Valid"));
    }
}

[HarmonyPatch(typeof(Player), "RequiredCraftingStation")]
internal static class CraftingStations
{
    private static bool Prefix(Player __instance, ref bool checkLevel, ref bool __result)
    {
        if (!Gate.Local(__instance)) return true;
        if (Gate.On("CraftStation")) { __result = true; return false; }
        if (Gate.On("StationLevel")) checkLevel = false;
        return true;
    }
}

[HarmonyPatch(typeof(InventoryGui), "CanRepair")]
internal static class RepairWithoutStation
{
    private static void Postfix(ItemDrop.ItemData item, ref bool __result) { if (Gate.On("RepairStation") && item != null && item.m_shared.m_canBeReparied) __result = true; }
}

[HarmonyPatch(typeof(InventoryGui), "UpdateRecipe")]
internal static class InstantCraft
{
    // A running timer (0 or more) jumps to the end, so this update completes the recipe.
    private static void Prefix(InventoryGui __instance)
    {
        if (Gate.On("InstantCraft") && Reflect.Get<float>(__instance, "m_craftTimer") >= 0f) Reflect.Set(__instance, "m_craftTimer", Reflect.Get<float>(__instance, "m_craftDuration"));
    }
}
}
