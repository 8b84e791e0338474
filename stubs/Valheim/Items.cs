// Stand-in for Valheim's assembly_valheim: the classes and members the mod calls, holding plain state.
// Items and inventory: ItemDrop (ItemData, SharedData, ItemType), Inventory, Vector2i, ItemStand.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public partial struct Vector2i : IEquatable<Vector2i>
{
    public int x, y;
    public static readonly Vector2i zero = new Vector2i(0, 0);
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);
    public bool Equals(Vector2i other) => this == other;
    public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 8);
}

public partial class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();
    ZNetView m_nview;

    // Each instance owns its ItemData (sharing SharedData with the prefab); the drop prefab is the ObjectDB item of
    // this name, or the object itself when it is not a copy.
    void Awake()
    {
        m_nview = this.NetView();
        m_itemData = m_itemData != null ? m_itemData.Clone() : new ItemData();
        if (m_itemData.m_dropPrefab == null && ObjectDB.instance != null) m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(gameObject.name.Replace("(Clone)", "").Trim());
        if (m_itemData.m_dropPrefab == null && !gameObject.name.EndsWith("(Clone)")) m_itemData.m_dropPrefab = gameObject;
    }

    // Instantiates the item's drop prefab at the position and gives it a copy of the item with `amount` units.
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item == null || item.m_dropPrefab == null) return null;
        GameObject go = UnityEngine.Object.Instantiate(item.m_dropPrefab, position, rotation);
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop == null) { UnityEngine.Object.Destroy(go); return null; }
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_equipped = false;
        if (amount > 0) drop.m_itemData.m_stack = amount;
        return drop;
    }

    [Serializable]
    public partial class ItemData
    {
        public enum ItemType
        {
            None = 0, Material = 1, Consumable = 2, OneHandedWeapon = 3, Bow = 4, Shield = 5, Helmet = 6, Chest = 7,
            Ammo = 9, Customization = 10, Legs = 11, Hands = 12, Trophy = 13, TwoHandedWeapon = 14, Torch = 15,
            Misc = 16, Shoulder = 17, Utility = 18, Tool = 19, Attach_Atgeir = 20, Fish = 21, TwoHandedWeaponLeft = 22,
            AmmoNonEquipable = 23, Trinket = 24
        }

        [Serializable]
        public partial class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public PieceTable m_buildPieces;
            public float m_weight = 1f;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public int m_value;
            public bool m_useDurability, m_canBeReparied = true;
            public float m_maxDurability = 100f, m_durabilityPerLevel = 50f;
            public float m_armor = 10f, m_armorPerLevel = 1f;
            public float m_blockPower = 10f, m_blockPowerPerLevel;
            public float m_deflectionForce, m_deflectionForcePerLevel;
            public HitData.DamageTypes m_damages, m_damagesPerLevel;
            public float m_scaleByQuality, m_scaleWeightByQuality;
            public float m_attackForce = 30f, m_backstabBonus = 4f, m_timedBlockBonus = 1.5f;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public Attack m_attack = new Attack(), m_secondaryAttack = new Attack();
            public float m_food, m_foodStamina, m_foodEitr, m_foodBurnTime, m_foodRegen;
            public string m_ammoType = "";
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public bool m_equipped;
        public SharedData m_shared = new SharedData();
        public Vector2i m_gridPos = Vector2i.zero;
        public long m_crafterID;
        public string m_crafterName = "";
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        [NonSerialized] public GameObject m_dropPrefab;

        // Copies the instance values, with its own custom data; the SharedData stays shared.
        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData ?? new Dictionary<string, string>());
            return copy;
        }
        public float GetMaxDurability() => GetMaxDurability(m_quality);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetMaxDurability(int quality) => m_shared.m_maxDurability + Mathf.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;
        public HitData.DamageTypes GetDamage() => GetDamage(m_quality, m_worldLevel);
        // Base damage plus the per-level increase for each quality level above 1.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HitData.DamageTypes GetDamage(int quality, float worldLevel)
        {
            HitData.DamageTypes damage = m_shared.m_damages;
            // The worldLevel argument is ignored in this stub, so damage grows only with quality.
            // The game also raises gear damage with the world level.
            damage.Add(m_shared.m_damagesPerLevel, Mathf.Max(0, quality - 1));
            return damage;
        }
        public float GetArmor() => GetArmor(m_quality, m_worldLevel);
        /// <summary>
        /// worldLevel is ignored here, so armor depends only on quality. The game also adds armor
        /// per world level.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetArmor(int quality, float worldLevel) => m_shared.m_armor + Mathf.Max(0, quality - 1) * m_shared.m_armorPerLevel;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetBaseBlockPower(int quality) => m_shared.m_blockPower + Mathf.Max(0, quality - 1) * m_shared.m_blockPowerPerLevel;
        public float GetBlockPower(float skillFactor) { float power = GetBaseBlockPower(m_quality); return power + power * skillFactor * 0.5f; }
        public bool IsWeapon()
        {
            ItemType t = m_shared.m_itemType;
            return t == ItemType.OneHandedWeapon || t == ItemType.Bow || t == ItemType.TwoHandedWeapon || t == ItemType.TwoHandedWeaponLeft || t == ItemType.Torch;
        }
        // Stack weight, heavier by m_scaleWeightByQuality per quality level above 1.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetWeight(int stackOverride = -1)
        {
            float weight = m_shared.m_weight * (stackOverride >= 0 ? stackOverride : m_stack);
            return weight + weight * (m_quality - 1) * m_shared.m_scaleWeightByQuality;
        }
        public bool IsEquipable()
        {
            switch (m_shared.m_itemType)
            {
                case ItemType.Tool: case ItemType.OneHandedWeapon: case ItemType.TwoHandedWeapon: case ItemType.TwoHandedWeaponLeft:
                case ItemType.Bow: case ItemType.Shield: case ItemType.Helmet: case ItemType.Chest: case ItemType.Legs:
                case ItemType.Shoulder: case ItemType.Ammo: case ItemType.Torch: case ItemType.Utility:
                case ItemType.Attach_Atgeir: case ItemType.Trinket:
                    return true;
                default: return false;
            }
        }
    }
}

public partial class Inventory
{
    readonly string m_name;
    readonly Sprite m_bkg;
    readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    readonly int m_width, m_height;
    float m_totalWeight;
    public Action m_onChanged;

    public Inventory(string name, Sprite bkg, int w, int h) { m_name = name; m_bkg = bkg; m_width = w; m_height = h; }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    public int GetEmptySlots() => m_width * m_height - m_inventory.Count;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public float GetTotalWeight() => m_totalWeight;

    // Tops up matching stacks (same name, quality and world level) first, then takes the first empty slot.
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null) return false;
        if (item.m_shared.m_maxStackSize > 1)
            foreach (ItemDrop.ItemData other in m_inventory)
            {
                if (item.m_stack <= 0) break;
                if (other == item || other.m_shared.m_name != item.m_shared.m_name || other.m_quality != item.m_quality || other.m_worldLevel != item.m_worldLevel) continue;
                int moved = Mathf.Min(other.m_shared.m_maxStackSize - other.m_stack, item.m_stack);
                if (moved <= 0) continue;
                other.m_stack += moved; item.m_stack -= moved;
            }
        bool added = true;
        if (item.m_stack > 0)
        {
            Vector2i slot = FindEmptySlot();
            if (slot.x < 0) added = false;
            else { item.m_gridPos = slot; m_inventory.Add(item); }
        }
        Changed();
        return added;
    }
    /// <summary>
    /// matchWorldLevel is ignored in this stub, so stacks of every world level are summed. The game
    /// can restrict the count to the item's world level.
    /// </summary>
    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true) =>
        m_inventory.Where(i => i.m_shared.m_name == name && (quality < 0 || i.m_quality == quality)).Sum(i => i.m_stack);
    // Takes `amount` units of the named item, smallest stacks first.
    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        // worldLevelBased is ignored here, so matching stacks of any world level are taken. The
        // game can limit removal by world level.
        foreach (ItemDrop.ItemData item in m_inventory.Where(i => i.m_shared.m_name == name && (itemQuality < 0 || i.m_quality == itemQuality)).OrderBy(i => i.m_stack).ToList())
        {
            if (amount <= 0) break;
            int take = Mathf.Min(item.m_stack, amount);
            item.m_stack -= take; amount -= take;
            if (item.m_stack <= 0) m_inventory.Remove(item);
        }
        Changed();
    }
    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed();
        return true;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= Mathf.Min(amount, item.m_stack);
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }
    Vector2i FindEmptySlot()
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        return new Vector2i(-1, -1);
    }
    void Changed()
    {
        m_totalWeight = 0f;
        foreach (ItemDrop.ItemData item in m_inventory) m_totalWeight += item.GetWeight();
        m_onChanged?.Invoke();
    }
}

public partial class ItemStand : MonoBehaviour
{
    public string m_name = "";
    public StatusEffect m_guardianPower;
}
