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
    private static bool Prefix(Skills __instance) { return !(Gate.On("NoSkillLoss") && Gate.Local(Reflect.Get<Player>(__instance, "m_player"))); }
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
