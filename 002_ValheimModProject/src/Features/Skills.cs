/*
 * Harmony patches for the SKILLS keys, for the local player's skills only: no loss on death,
 * frozen experience, and a multiplier on the experience each raise earns.
 */
using HarmonyLib;
using ValheimModProject.Core;
using ValheimModProject.Patches;

namespace ValheimModProject.Features
{
[HarmonyPatch(typeof(Skills), "OnDeath")]
internal static class NoSkillLoss
{
    // The game marks the player dead before it lowers the skills, so this asks Gate.Loaded, not Active.
    private static bool Prefix(Skills __instance)
    {
        Player player = Reflect.Get<Player>(__instance, "m_player");
        return !(Gate.Loaded && player != null && player == Gate.P.Runtime.Player && Gate.P.Settings.On("NoSkillLoss"));
    }
}

[HarmonyPatch(typeof(Skills), "RaiseSkill")]
internal static class SkillGain
{
    private static bool Prefix(Skills __instance, ref float factor)
    {
        if (!Gate.Local(Reflect.Get<Player>(__instance, "m_player"))) return true;
        if (Gate.On("FreezeSkills")) return false;
        factor *= Gate.P.Settings.Get("SkillGain");
        return true;
    }
}
}
