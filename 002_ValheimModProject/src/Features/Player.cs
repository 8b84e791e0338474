/*
 * Harmony patches for the PLAYER keys that change a game rule rather than a value PlayerService
 * sets each tick: hits that never land, fall damage, stamina and eitr that are not spent, weight
 * that does not slow, and food timers that do not run down. Each patch acts only for the local
 * player and only while Gate reports its key on; otherwise the game's method runs unchanged.
 */
using HarmonyLib;
using ValheimModProject.Patches;

namespace ValheimModProject.Features
{
[HarmonyPatch(typeof(Player), "UseStamina")]
internal static class UnlimitedStamina
{
    // Blocking spends stamina through the same method, so NoBlockStamina is answered here too.
    private static bool Prefix(Player __instance)
    {
        return !(Gate.Local(__instance) && (Gate.On("Stamina") || BlockBonuses.Blocking && Gate.On("NoBlockStamina")));
    }
}

[HarmonyPatch(typeof(Player), "UseEitr")]
internal static class UnlimitedEitr
{
    private static bool Prefix(Player __instance) { return !(Gate.On("Eitr") && Gate.Local(__instance)); }
}

[HarmonyPatch(typeof(Player), "IsEncumbered")]
internal static class IgnoreEncumbrance
{
    private static void Postfix(Player __instance, ref bool __result) { if (Gate.On("Encumbrance") && Gate.Local(__instance)) __result = false; }
}

[HarmonyPatch(typeof(Player), "UpdateFood")]
internal static class FreezeFood
{
    // No time passes for the eaten foods; the rest of the food update still runs.
    private static void Prefix(Player __instance, ref float dt) { if (Gate.On("Food") && Gate.Local(__instance)) dt = 0f; }
}
}
