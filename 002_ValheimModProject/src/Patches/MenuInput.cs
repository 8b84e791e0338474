/*
 * Keeps the menu's clicks and key presses from the game. The game asks TakeInput before it acts on
 * the local player's input; while the menu blocks gameplay input (open, or the frames of the press
 * that closed it) the answer is false. Otherwise the game's own answer stands.
 */
using HarmonyLib;

namespace ValheimModProject.Patches
{
[HarmonyPatch(typeof(PlayerController), "TakeInput")]
internal static class MenuInput
{
    private static void Postfix(ref bool __result) { if (Gate.P != null && Gate.P.Menu != null && Gate.P.Menu.BlocksGameplayInput) __result = false; }
}
}
