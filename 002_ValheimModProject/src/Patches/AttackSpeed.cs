/*
 * Scales the local player's attack animation while an attack runs. The StartAttack postfix keeps
 * the animator's rate from before the attack and multiplies it by the AttackSpeed setting; when
 * the attack stops, Restore puts that rate back. Plugin also calls Restore on scene changes and
 * shutdown, so a rate changed by the menu never outlives it.
 */
using HarmonyLib;
using UnityEngine;
using ValheimModProject.Core;

namespace ValheimModProject.Patches
{
[HarmonyPatch(typeof(Humanoid), "StartAttack")]
internal static class AttackSpeed
{
    static Animator animator;
    static float previous;
    private static void Postfix(Humanoid __instance, bool __result)
    {
        if (!__result || !Gate.Local(__instance)) return;
        float factor = Gate.P.Settings.Get("AttackSpeed");
        if (factor == 1f) return;
        Restore();
        Gate.Safe("Attack speed", delegate
        {
            animator = Reflect.Get<Animator>(__instance, "m_animator");
            previous = animator.speed;
            animator.speed = previous * factor;
        });
    }
    /// <summary>
    /// Puts the rate from before the attack back, once; a destroyed animator is skipped.
    /// </summary>
    public static void Restore()
    {
        if (animator != null) animator.speed = previous;
        animator = null;
    }
}

[HarmonyPatch(typeof(Attack), "Stop")]
internal static class AttackSpeedEnd
{
    private static void Postfix(Attack __instance)
    {
        if (Gate.Local(Reflect.Get<Humanoid>(__instance, "m_character"))) AttackSpeed.Restore();
    }
}
}
