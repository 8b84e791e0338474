/*
 * Creates, edits and reorganises the local player's inventory item instances, checking every
 * requested quality, stack, durability and variant before anything changes. Spawn validates a
 * SpawnItemRequest and splits the quantity into stacks. It then either places each clone in a free
 * inventory slot or drops it in the world, undoing every created instance if any step fails. Edit,
 * RepairAll, Duplicate, Consolidate and SortGrid change items in place and then call Changed so
 * the inventory picks up the new data. SetStat writes per-instance numeric overrides into the
 * item's custom data under StatPrefix, and TryStat reads them back using the same bounds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using ValheimModProject.Config;
using ValheimModProject.Core;
using ValheimModProject.Shared;

namespace ValheimModProject.Services
{
    public sealed class SpawnItemRequest
    {
        public string Prefab;
        /// <summary>
        /// Total units to create. Spawn requires a value from 1 to 10000.
        /// </summary>
        public int Quantity = 1;
        public int Variant;
        public int Quality = 1;
        /// <summary>
        /// -1 means full durability. Any other value must be finite and between 0 and 100000000,
        /// and it is capped at the item's maximum.
        /// </summary>
        public float Durability = -1f;
        /// <summary>Equips the first instance placed into the inventory, if it is equipable.</summary>
        public bool Equip;
        /// <summary>Creates a single stack above the vanilla limit. Requires expert mode.</summary>
        public bool OversizedStack;
        /// <summary>
        /// Inventory needs one empty slot per stack. Crosshair drops the stacks on the aimed
        /// surface, and any other value drops them just in front of the player.
        /// </summary>
        public ItemDestination Destination;
    }

    public sealed class ItemService
    {
        readonly RuntimeContext runtime;
        readonly MenuConfig settings;
        readonly LocalStateStore state;
        /// <summary>
        /// The last request that completed; it is set only after every stack was created.
        /// </summary>
        public SpawnItemRequest LastSpawn;

        /// <summary>
        /// Prefix for custom data keys holding per-instance stat overrides; the Damage override,
        /// for example, is stored under this prefix followed by Damage.
        /// </summary>
        public const string StatPrefix = "ValheimModProject.stat.";

        public static Sprite Icon(ItemDrop.ItemData item)
        {
            Sprite[] icons = item == null || item.m_shared == null ? null : item.m_shared.m_icons;
            // Returns the icon for the item's variant. It returns null when the item, its shared
            // data or its icons are missing, or when the variant is out of range.
            return icons != null && item.m_variant >= 0 && item.m_variant < icons.Length ? icons[item.m_variant] : null;
        }

        public ItemService(RuntimeContext runtime, MenuConfig settings, LocalStateStore state)
        { this.runtime = runtime; this.settings = settings; this.state = state; }

        /// <summary>Checks all arithmetic that the vanilla quality and per-level multipliers may produce before an instance is mutated or materialized.</summary>
        public static void ValidateItem(ItemDrop.ItemData item, int quality, int stack)
        {
            if (item == null || item.m_shared == null) throw new ArgumentException("Item data is unavailable.");
            // Quality and stack are both limited to 1 through 100000 before any derived value is
            // computed.
            if (quality < 1 || quality > SafeValues.HardQualityMaximum || stack < 1 || stack > SafeValues.MaximumStack) throw new ArgumentException("Item values exceed the supported safety limits.");
            ItemDrop.ItemData.SharedData shared = item.m_shared;
            // Each base value and its per-level increment go to SafeValues.LinearStat with the
            // quality. The damage loop does the same for every public float field of the damage
            // types.
            SafeValues.LinearStat(shared.m_maxDurability, shared.m_durabilityPerLevel, quality);
            SafeValues.LinearStat(shared.m_armor, shared.m_armorPerLevel, quality);
            SafeValues.LinearStat(shared.m_blockPower, shared.m_blockPowerPerLevel, quality);
            SafeValues.LinearStat(shared.m_deflectionForce, shared.m_deflectionForcePerLevel, quality);
            foreach (System.Reflection.FieldInfo field in typeof(HitData.DamageTypes).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                if (field.FieldType == typeof(float))
                    SafeValues.LinearStat((float)field.GetValue(shared.m_damages), (float)field.GetValue(shared.m_damagesPerLevel), quality);

            // Weight grows with the stack and, through the weight scale factor, with quality.
            // Example: weight 1, stack 100, quality 3 and factor 0.5 give 1 × 100 × (1 + 2 × 0.5)
            // = 200.
            double weight = shared.m_weight * stack * (1d + ((quality - 1d) * shared.m_scaleWeightByQuality));
            if (!SafeValues.Finite(weight) || weight < 0d || weight > SafeValues.MaximumStat) throw new ArgumentException("The requested stack and quality produce unsafe weight.");
            // Model scale follows the same linear rule. Quality 5 with a factor of 0.1 gives 1.4,
            // while results at or below zero or above 100 are refused.
            double scale = 1d + ((quality - 1d) * shared.m_scaleByQuality);
            if (!SafeValues.Finite(scale) || scale <= 0d || scale > 100d) throw new ArgumentException("This item's quality scaling would create an unsafe model size.");
            // The product is computed as a long so it cannot wrap first. A value of 30000 with a
            // stack of 100000 gives 3000000000, which exceeds int.MaxValue and is refused.
            if (Math.Abs((long)shared.m_value * stack) > int.MaxValue) throw new ArgumentException("The stack would overflow the item's sale value.");
        }

        public static Vector3 Aim(Player player, float distance)
        {
            Camera camera = Camera.main;
            // Without a main camera no ray is cast; the point is placed the given distance ahead
            // of the player and one metre up.
            if (camera == null) return player.transform.position + player.transform.forward * distance + Vector3.up;
            RaycastHit hit;
            // The UI, ignored and character layers are masked out, so the ray stops on terrain or
            // structures rather than on creatures or the player.
            int mask = ~LayerMask.GetMask("UI", "Ignore Raycast", "character", "character_net");
            if (!Physics.Raycast(camera.transform.position, camera.transform.forward, out hit, distance, mask, QueryTriggerInteraction.Ignore))
                throw new InvalidOperationException("Aim at a solid surface within " + distance.ToString("0") + " metres.");
            // The hit point is lifted 0.4 along the surface normal so a drop does not start inside
            // the surface.
            return hit.point + hit.normal * 0.4f;
        }

        public void Spawn(SpawnItemRequest request)
        {
            Player player = runtime.RequirePlayer();
            if (ObjectDB.instance == null || ZNetScene.instance == null) throw new InvalidOperationException("The game databases are not ready.");
            GameObject prefab = ObjectDB.instance.GetItemPrefab(request.Prefab);
            if (prefab == null) throw new ArgumentException("Item prefab is no longer registered.");
            ItemDrop drop = prefab.GetComponent<ItemDrop>();
            if (drop == null) throw new ArgumentException("Selected prefab is not an item.");
            ItemDrop.ItemData source = drop.m_itemData;
            // The quality actually used comes from SafeValues.Quality, which receives the item's
            // maximum quality and the expert settings.
            int quality = SafeValues.Quality(request.Quality, source.m_shared.m_maxQuality, settings.Expert.Value, settings.ExpertMaximum.Value);
            if (request.Quantity < 1 || request.Quantity > 10000) throw new ArgumentException("Spawn quantities must be between 1 and 10000.");

            int vanillaMax = Math.Max(1, source.m_shared.m_maxStackSize);
            // Without an oversized stack the quantity is split into vanilla-sized stacks. Example:
            // 250 units with a maximum stack of 100 need ceil(2.5) = 3 objects holding 100, 100
            // and 50.
            int objectCount = request.OversizedStack ? 1 : (int)Math.Ceiling(request.Quantity / (double)vanillaMax);
            if (objectCount > SafeValues.MaximumSpawnCount) throw new ArgumentException("This request needs more than 50 separate stacks. Reduce the quantity or use an expert custom stack.");
            if (request.OversizedStack && !settings.Expert.Value) throw new ArgumentException("Custom oversized stacks require Expert Mode.");
            if (request.Variant < 0 || request.Variant >= Math.Max(1, source.m_shared.m_icons.Length)) throw new ArgumentException("Variant is outside the item's available icon variants.");
            // Only the largest stack is validated, since no other stack is larger. For an
            // oversized stack that is the full quantity; otherwise it is at most one vanilla
            // stack.
            ValidateItem(source, quality, request.OversizedStack ? request.Quantity : Math.Min(request.Quantity, vanillaMax));
            if (request.Durability != -1f && (!SafeValues.Finite(request.Durability) || request.Durability < 0f || request.Durability > SafeValues.MaximumStat)) throw new ArgumentException("Durability is invalid.");

            Inventory inventory = player.GetInventory();
            // This is checked up front, so a request that cannot fit fails before any instance is
            // created.
            if (request.Destination == ItemDestination.Inventory && inventory.GetEmptySlots() < objectCount)
                throw new InvalidOperationException("This operation preserves item instances and needs " + objectCount.ToString() + " empty inventory slots.");
            Vector3 dropPoint = request.Destination == ItemDestination.Crosshair ? Aim(player, 100f) : player.transform.position + player.transform.forward + Vector3.up;
            int remaining = request.Quantity;
            var addedItems = new List<ItemDrop.ItemData>();
            var createdObjects = new List<GameObject>();
            // Everything created is recorded so that a failure part-way through can be undone.
            try
            {
                for (int index = 0; index < objectCount; index++)
                {
                    ItemDrop.ItemData item = source.Clone();
                    item.m_dropPrefab = prefab;
                    // An oversized stack takes the whole remaining quantity in one object;
                    // otherwise each stack takes at most the vanilla maximum.
                    item.m_stack = request.OversizedStack ? remaining : Math.Min(vanillaMax, remaining);
                    remaining -= item.m_stack;
                    item.m_quality = quality;
                    item.m_variant = request.Variant;
                    item.m_equipped = false;
                    item.m_worldLevel = Game.m_worldLevel;
                    // Quality is assigned above, so the durability cap here reflects the requested
                    // quality's maximum.
                    item.m_durability = request.Durability < 0f ? item.GetMaxDurability() : Mathf.Min(request.Durability, item.GetMaxDurability());

                    if (request.Destination == ItemDestination.Inventory)
                    {
                        // AddSeparate is used instead of a normal add, so each clone stays its own
                        // instance in its own slot.
                        AddSeparate(inventory, item);
                        addedItems.Add(item);
                    }
                    else
                    {
                        // Drops are spread along the x axis over five positions 0.3 apart, and the
                        // pattern repeats every five stacks.
                        ItemDrop dropped = ItemDrop.DropItem(item, item.m_stack, dropPoint + Vector3.right * (index % 5) * 0.3f, Quaternion.identity);
                        if (dropped == null) throw new InvalidOperationException("The game could not create the item drop.");
                        createdObjects.Add(dropped.gameObject);
                    }
                }
            }
            catch
            {
                // Removes the inventory items and destroys the world drops created so far, then
                // rethrows the original error.
                foreach (ItemDrop.ItemData item in addedItems) inventory.RemoveItem(item);
                foreach (GameObject item in createdObjects) if (item != null) ZNetScene.instance.Destroy(item);
                throw;
            }
            // Only the first stack placed in the inventory is equipped; world drops are never
            // equipped.
            if (request.Equip && addedItems.Count > 0 && addedItems[0].IsEquipable()) player.EquipItem(addedItems[0], false);
            LastSpawn = request; state.Recent(request.Prefab);
            runtime.Notify("Created " + request.Quantity.ToString() + " × " + DatabaseService.Localize(source.m_shared.m_name) + " at quality " + quality.ToString() + ".");
        }

        public static void Changed(Inventory inventory) { GameApi.InventoryChanged(inventory); }

        public static void AddSeparate(Inventory inventory, ItemDrop.ItemData item)
        {
            // Scans rows top to bottom and cells left to right and takes the first empty cell. The
            // item is appended to the item list directly, so it is never merged into an existing
            // stack.
            for (int y = 0; y < inventory.GetHeight(); y++)
                for (int x = 0; x < inventory.GetWidth(); x++)
                    if (inventory.GetItemAt(x, y) == null)
                    {
                        item.m_gridPos = new Vector2i(x, y); inventory.GetAllItems().Add(item);
                        try { Changed(inventory); }
                        catch { inventory.GetAllItems().Remove(item); try { Changed(inventory); } catch { } throw; }
                        return;
                    }
            throw new InvalidOperationException("No empty inventory slot is available.");
        }

        public void Edit(ItemDrop.ItemData item, int stack, int quality, float durability, int variant, bool oversized)
        {
            Inventory inventory = runtime.RequirePlayer().GetInventory();
            if (!inventory.ContainsItem(item)) throw new InvalidOperationException("That inventory item no longer exists.");
            SafeValues.Quality(quality, item.m_shared.m_maxQuality, settings.Expert.Value, settings.ExpertMaximum.Value);
            // A stack above the vanilla maximum needs both the oversized flag and Expert Mode.
            if (stack > item.m_shared.m_maxStackSize && (!oversized || !settings.Expert.Value)) throw new ArgumentException("An oversized stack requires Expert Mode and Custom Stack.");
            ValidateItem(item, quality, stack);
            if (!SafeValues.Finite(durability) || durability < 0f || durability > SafeValues.MaximumStat) throw new ArgumentException("Durability is invalid.");
            if (variant < 0 || variant >= Math.Max(1, item.m_shared.m_icons.Length)) throw new ArgumentException("Variant is unavailable.");
            // Quality is assigned before the durability cap is computed, so the cap uses the new
            // quality.
            item.m_stack = stack; item.m_quality = quality; item.m_variant = variant; item.m_durability = Mathf.Min(durability, item.GetMaxDurability());
            Changed(inventory);
            runtime.Notify("Item instance updated. Source prefab unchanged.");
        }

        public void RepairAll()
        {
            Inventory inventory = runtime.RequirePlayer().GetInventory();
            int count = 0;
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
                if (item.m_shared.m_useDurability) { item.m_durability = SafeValues.Clamp(item.GetMaxDurability(), 0f, SafeValues.MaximumStat); count++; }
            Changed(inventory);
            runtime.Notify("Repaired " + count.ToString() + " items.");
        }

        public void Duplicate(ItemDrop.ItemData item)
        {
            Inventory inventory = runtime.RequirePlayer().GetInventory();
            if (!inventory.ContainsItem(item)) throw new InvalidOperationException("Item is no longer in your inventory.");
            // The copy always starts unequipped, whatever the original's state.
            ItemDrop.ItemData copy = item.Clone(); copy.m_equipped = false;
            AddSeparate(inventory, copy);
            runtime.Notify("Duplicated one item instance.");
        }

        public void Delete(ItemDrop.ItemData item)
        {
            Player player = runtime.RequirePlayer();
            // An item that is already gone is ignored without an error, unlike in the other
            // operations. The item is unequipped before it is removed.
            if (!player.GetInventory().ContainsItem(item)) return;
            player.UnequipItem(item, false); player.GetInventory().RemoveItem(item);
            runtime.Notify("Item removed from inventory.");
        }

        public void Drop(ItemDrop.ItemData item)
        {
            Player player = runtime.RequirePlayer();
            if (!player.GetInventory().ContainsItem(item)) throw new InvalidOperationException("Item is no longer in inventory.");
            // The whole stack is dropped.
            if (!player.DropItem(player.GetInventory(), item, item.m_stack)) throw new InvalidOperationException("The game refused to drop that item.");
        }

        /// <summary>Exact-data consolidation only; never invents or mutates item instance values.</summary>
        static bool StackEquivalent(ItemDrop.ItemData a, ItemDrop.ItemData b)
        {
            // Exact data equality only. Identical displayed names are intentionally insufficient.
            return !a.m_equipped && !b.m_equipped &&
                a.m_dropPrefab == b.m_dropPrefab &&
                a.m_quality == b.m_quality && a.m_variant == b.m_variant &&
                a.m_worldLevel == b.m_worldLevel && a.m_durability == b.m_durability &&
                a.m_crafterID == b.m_crafterID && a.m_crafterName == b.m_crafterName &&
                a.m_customData.Count == b.m_customData.Count &&
                a.m_customData.All(x => b.m_customData.ContainsKey(x.Key) && b.m_customData[x.Key] == x.Value);
        }

        public void Consolidate()
        {
            Inventory inventory = runtime.RequirePlayer().GetInventory();
            // A snapshot is iterated because merging removes emptied stacks from the live list.
            // ContainsItem then skips those removed entries.
            List<ItemDrop.ItemData> items = inventory.GetAllItems().ToList();
            int moved = 0;
            for (int a = 0; a < items.Count; a++)
            {
                ItemDrop.ItemData target = items[a];
                // Items with a maximum stack of one are never merge targets.
                if (!inventory.ContainsItem(target) || target.m_shared.m_maxStackSize <= 1) continue;
                for (int b = a + 1; b < items.Count; b++)
                {
                    ItemDrop.ItemData source = items[b];
                    if (!inventory.ContainsItem(source) || !StackEquivalent(target, source)) continue;
                    // Example: a target of 80 with a maximum of 100 and a source of 50 moves 20
                    // units, leaving 100 and 30. A target already above its maximum has no room
                    // and is skipped.
                    int room = Math.Max(0, target.m_shared.m_maxStackSize - target.m_stack);
                    int change = Math.Min(room, source.m_stack);
                    if (change <= 0) continue;
                    target.m_stack += change; source.m_stack -= change;
                    if (source.m_stack == 0) inventory.RemoveItem(source);
                    moved += change;
                }
            }
            Changed(inventory);
            runtime.Notify("Consolidated " + moved.ToString() + " units with identical instance data.");
        }

        public void SortGrid()
        {
            Inventory inventory = runtime.RequirePlayer().GetInventory();
            // Items are sorted by localized name and then by quality, highest first.
            List<ItemDrop.ItemData> sorted = inventory.GetAllItems().OrderBy(x => DatabaseService.Localize(x.m_shared.m_name)).ThenByDescending(x => x.m_quality).ToList();
            if (sorted.Count > inventory.GetWidth() * inventory.GetHeight()) throw new InvalidOperationException("The inventory has an unsupported over-capacity layout.");
            // Slots are assigned row by row; with a width of 8, index 9 lands at (1, 1).
            for (int i = 0; i < sorted.Count; i++) sorted[i].m_gridPos = new Vector2i(i % inventory.GetWidth(), i / inventory.GetWidth());
            Changed(inventory);
            runtime.Notify("Inventory grid sorted by name and quality.");
        }

        public static bool TryStat(ItemDrop.ItemData item, string name, out float value)
        {
            value = 0f; string raw;
            // Succeeds only if the key exists, parses with invariant culture and lies in the
            // stat's range. Durability starts at 1 and other stats at 0; Damage goes up to 1000
            // and the others up to 100000000.
            return item != null && item.m_customData != null && item.m_customData.TryGetValue(StatPrefix + name, out raw) && float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && SafeValues.Finite(value) && value >= (name == "Durability" ? 1 : 0) && value <= (name == "Damage" ? 1000 : SafeValues.MaximumStat);
        }

        public void SetStat(ItemDrop.ItemData item, string stat, string text)
        {
            Inventory inventory = runtime.RequirePlayer().GetInventory();
            if (!inventory.ContainsItem(item)) throw new InvalidOperationException("Item is no longer in inventory.");
            // Blank text removes the override. Otherwise the text goes to SafeValues.Number with
            // the same bounds TryStat checks. The result is stored in round-trip invariant format,
            // so TryStat parses back the same value.
            if (string.IsNullOrWhiteSpace(text)) item.m_customData.Remove(StatPrefix + stat);
            else item.m_customData[StatPrefix + stat] = SafeValues.Number(text, stat == "Durability" ? 1 : 0, stat == "Damage" ? 1000 : SafeValues.MaximumStat).ToString("R", CultureInfo.InvariantCulture);
            Changed(inventory);
            runtime.Notify("Per-instance " + stat + " override updated.");
        }
    }
}
