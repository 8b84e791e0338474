/*
 * The per-instance stat overrides that ItemService.SetStat stores in an item's custom data take
 * effect here: the item's own getters return the override (Damage as a multiplier of the normal
 * damage, Weight per unit). A missing or out-of-range override (ItemService.TryStat) leaves the
 * game's value. Parry, Knockback and Backstab apply where a hit or block uses them (Combat.cs).
 */
using HarmonyLib;
using ValheimModProject.Services;

namespace ValheimModProject.Features
{
[HarmonyPatch(typeof(ItemDrop.ItemData), "GetDamage", typeof(int), typeof(float))]
internal static class DamageOverride
{
    private static void Postfix(ItemDrop.ItemData __instance, ref HitData.DamageTypes __result) { float value; if (ItemService.TryStat(__instance, "Damage", out value)) __result.Modify(value); }
}

[HarmonyPatch(typeof(ItemDrop.ItemData), "GetArmor", typeof(int), typeof(float))]
internal static class ArmorOverride
{
    private static void Postfix(ItemDrop.ItemData __instance, ref float __result) { float value; if (ItemService.TryStat(__instance, "Armor", out value)) __result = value; }
}

[HarmonyPatch(typeof(ItemDrop.ItemData), "GetBaseBlockPower", typeof(int))]
internal static class BlockOverride
{
    private static void Postfix(ItemDrop.ItemData __instance, ref float __result) { float value; if (ItemService.TryStat(__instance, "Block", out value)) __result = value; }
}

[HarmonyPatch(typeof(ItemDrop.ItemData), "GetWeight")]
internal static class WeightOverride
{
    private static void Postfix(ItemDrop.ItemData __instance, int stackOverride, ref float __result) { float value; if (ItemService.TryStat(__instance, "Weight", out value)) __result = value * (stackOverride >= 0 ? stackOverride : __instance.m_stack); }
}

[HarmonyPatch(typeof(ItemDrop.ItemData), "GetMaxDurability", typeof(int))]
internal static class DurabilityOverride
{
    private static void Postfix(ItemDrop.ItemData __instance, ref float __result) { float value; if (ItemService.TryStat(__instance, "Durability", out value)) __result = value; }
}
}
