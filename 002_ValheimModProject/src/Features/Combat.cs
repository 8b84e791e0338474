/*
 * Harmony patches for the COMBAT keys. Hits on the local player can be refused (Invulnerable),
 * spared when they come from a fall (NoFall) or scaled (Incoming); hits by the local player are
 * scaled by Damage and the category multiplier, where the attack's eitr cost makes it Magic and
 * the hit's ranged flag makes it Ranged, and by Knockback and Backstab, after the weapon's
 * per-instance overrides. OneHit makes a hit lethal for hostile, untamed creatures only. The other
 * patches skip stagger, attack stamina and ammunition use, speed up the bow draw and scale the
 * parry bonus while a block is resolved.
 */
using HarmonyLib;
using UnityEngine;
using ValheimModProject.Core;
using ValheimModProject.Patches;
using ValheimModProject.Services;

namespace ValheimModProject.Features
{
[HarmonyPatch(typeof(Character), "Damage")]
internal static class DamageRules
{
    private static bool Prefix(Character __instance, HitData hit)
    {
        if (!Gate.Active || hit == null) return true;
        var settings = Gate.P.Settings;
        if (Gate.Local(__instance))
        {
            if (settings.On("Invulnerable") || (settings.On("NoFall") && hit.m_hitType == HitData.HitType.Fall)) return false;
            hit.m_damage.Modify(settings.Get("Incoming"));
            return true;
        }
        Player player = Gate.P.Runtime.Player;
        if (hit.GetAttacker() != player) return true;
        Attack attack = Reflect.Get<Attack>(player, "m_currentAttack");
        string category = attack != null && attack.m_attackEitr > 0f ? "Magic" : hit.m_ranged ? "Ranged" : "Melee";
        hit.m_damage.Modify(settings.Get("Damage") * settings.Get(category));
        ItemDrop.ItemData weapon = player.GetCurrentWeapon(); float value;
        if (ItemService.TryStat(weapon, "Knockback", out value)) hit.m_pushForce = value;
        if (ItemService.TryStat(weapon, "Backstab", out value)) hit.m_backstabBonus = value;
        hit.m_pushForce *= settings.Get("Knockback");
        hit.m_backstabBonus *= settings.Get("Backstab");
        if (settings.On("OneHit") && WorldService.Hostile(__instance)) hit.m_damage.m_damage = 1E+10f;
        return true;
    }
}

[HarmonyPatch(typeof(Character), "Stagger")]
internal static class NoStagger
{
    private static bool Prefix(Character __instance) { return !(Gate.On("NoStagger") && Gate.Local(__instance)); }
}

[HarmonyPatch(typeof(Attack), "GetAttackStamina")]
internal static class NoAttackStamina
{
    private static void Postfix(Attack __instance, ref float __result) { if (Gate.On("NoAttackStamina") && Gate.Local(Reflect.Get<Humanoid>(__instance, "m_character"))) __result = 0f; }
}

/// <summary>
/// While the local player's attack takes its ammunition, the removal from the inventory is
/// skipped; the game still needs one unit to find.
/// </summary>
[HarmonyPatch(typeof(Attack), "UseAmmo")]
internal static class UnlimitedAmmo
{
    internal static bool Keeping;
    private static void Prefix(Attack __instance) { Keeping = Gate.On("Ammo") && Gate.Local(Reflect.Get<Humanoid>(__instance, "m_character")); }
    private static void Finalizer() { Keeping = false; }
}
[HarmonyPatch(typeof(Inventory), "RemoveItem", typeof(ItemDrop.ItemData), typeof(int))]
internal static class KeepAmmo
{
    private static bool Prefix(ref bool __result) { if (!UnlimitedAmmo.Keeping) return true; __result = true; return false; }
}

[HarmonyPatch(typeof(Humanoid), "GetAttackDrawPercentage")]
internal static class BowDraw
{
    // Example: half drawn with BowDraw 4 counts as fully drawn.
    private static void Postfix(Humanoid __instance, ref float __result) { if (Gate.Local(__instance)) __result = Mathf.Min(1f, __result * Gate.P.Settings.Get("BowDraw")); }
}

/// <summary>
/// While the local player's block is resolved, the blocker's parry bonus is its per-instance
/// override, if any, times Parry; the shared value is put back when the block ends. Blocking also
/// tells UnlimitedStamina that NoBlockStamina applies.
/// </summary>
[HarmonyPatch(typeof(Humanoid), "BlockAttack")]
internal static class BlockBonuses
{
    internal static bool Blocking;
    static ItemDrop.ItemData blocker;
    static float original;
    private static void Prefix(Humanoid __instance)
    {
        if (!Gate.Local(__instance)) return;
        Blocking = true;
        blocker = (ItemDrop.ItemData)Reflect.Call(__instance, "GetCurrentBlocker");
        if (blocker == null) return;
        original = blocker.m_shared.m_timedBlockBonus; float value;
        blocker.m_shared.m_timedBlockBonus = (ItemService.TryStat(blocker, "Parry", out value) ? value : original) * Gate.P.Settings.Get("Parry");
    }
    private static void Finalizer()
    {
        if (blocker != null) blocker.m_shared.m_timedBlockBonus = original;
        blocker = null; Blocking = false;
    }
}
}
