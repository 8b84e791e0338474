// Stand-in for Valheim's assembly_valheim: the classes and members the mod calls, holding plain state.
// Building and production: Piece, PieceTable, Recipe, CraftingStation, WearNTear, Ship, Plant, Smelter and
// the marker components the catalogue classifies prefabs by (Projectile, TreeBase, Destructible).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Splatform;
using UnityEngine;

public partial class Piece : MonoBehaviour
{
    [Serializable]
    public partial class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    ZNetView m_nview;
    long m_creator;
    PlatformUserID m_creatorPlatformUserID;

    void Awake() { m_nview = this.NetView(); m_creator = 0L; }

    // Records the builder once, on the owner, like the game does.
    public void SetCreator(long uid, PlatformUserID platformUserID)
    {
        if (m_nview == null || !m_nview.IsOwner() || GetCreator() != 0L) return;
        m_creator = uid;
        m_creatorPlatformUserID = platformUserID;
        m_nview.GetZDO().Set(ZDOVars.s_creator, uid);
    }
    public long GetCreator() => m_creator;
}

public partial class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    List<Piece> m_availablePieces = new List<Piece>();
    Piece m_selectedPiece;

    void Awake() { m_pieces = new List<GameObject>(m_pieces); m_availablePieces = new List<Piece>(); }
    // The pieces whose names the player knows become available.
    public void UpdateAvailable(HashSet<string> knownRecipes)
    {
        m_availablePieces = m_pieces.Where(p => p != null).Select(p => p.GetComponent<Piece>())
            .Where(p => p != null && knownRecipes.Contains(p.m_name)).ToList();
    }
    public Piece GetSelectedPiece() => m_selectedPiece;
    public void SetSelectedPiece(Piece piece) => m_selectedPiece = piece;
}

public partial class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
    public CraftingStation GetRequiredStation(int quality) => m_craftingStation != null ? m_craftingStation : quality > 1 ? m_repairStation : null;
    public int GetRequiredStationLevel(int quality) => Mathf.Max(1, m_minStationLevel) + (quality - 1);
}

public partial class CraftingStation : MonoBehaviour
{
    static readonly List<CraftingStation> s_allStations = new List<CraftingStation>();
    public string m_name = "";
    public float m_rangeBuild = 10f;

    void Awake() { s_allStations.Add(this); }
    void OnDestroy() { s_allStations.Remove(this); }
    // One level plus one for each of its extensions standing within their reach.
    public int GetLevel() => 1 + FindObjectsOfType<StationExtension>().Count(e => e.m_craftingStation != null && e.m_craftingStation.m_name == m_name &&
        Vector3.Distance(e.transform.position, transform.position) <= e.m_maxStationDistance);
    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point) =>
        s_allStations.FirstOrDefault(s => s != null && s.m_name == name && s.gameObject.activeInHierarchy && Vector3.Distance(s.transform.position, point) <= s.m_rangeBuild);
}

public partial class StationExtension : MonoBehaviour
{
    public CraftingStation m_craftingStation;
    public float m_maxStationDistance = 5f;
}

public partial class InventoryGui : MonoBehaviour
{
    static InventoryGui m_instance;
    public static InventoryGui instance => m_instance;
    public float m_craftDuration = 2f;
    float m_craftTimer = -1f;
    KeyValuePair<Recipe, ItemDrop.ItemData> m_selectedRecipe;

    void Awake() { m_instance = this; m_craftTimer = -1f; }
    void OnDestroy() { if (m_instance == this) m_instance = null; }
    void Update() { if (Player.m_localPlayer != null) UpdateRecipe(Player.m_localPlayer, Time.deltaTime); }

    // Chooses what the craft button makes: a new item (upgradeItem null) or an upgrade of a carried item.
    public void SelectRecipe(Recipe recipe, ItemDrop.ItemData upgradeItem) => m_selectedRecipe = new KeyValuePair<Recipe, ItemDrop.ItemData>(recipe, upgradeItem);
    public void OnCraftPressed() { if (m_selectedRecipe.Key != null) m_craftTimer = 0f; }
    // The craft timer runs to m_craftDuration, then the recipe is crafted once.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateRecipe(Player player, float dt)
    {
        if (m_craftTimer < 0f) return;
        m_craftTimer += dt;
        if (m_craftTimer < m_craftDuration) return;
        m_craftTimer = -1f;
        DoCrafting(player);
    }
    void DoCrafting(Player player)
    {
        Recipe recipe = m_selectedRecipe.Key;
        ItemDrop.ItemData upgrade = m_selectedRecipe.Value;
        int quality = upgrade != null ? upgrade.m_quality + 1 : 1;
        if (recipe == null || recipe.m_item == null || !player.HaveRequirements(recipe, false, quality)) return;
        if (upgrade != null)
        {
            if (!player.GetInventory().ContainsItem(upgrade)) return;
            upgrade.m_quality = quality;
            upgrade.m_durability = upgrade.GetMaxDurability();
        }
        else
        {
            ItemDrop.ItemData item = recipe.m_item.m_itemData.Clone();
            item.m_stack = recipe.m_amount; item.m_quality = 1; item.m_durability = item.GetMaxDurability();
            item.m_dropPrefab = recipe.m_item.gameObject; item.m_crafterID = player.GetPlayerID(); item.m_crafterName = player.GetPlayerName();
            item.m_worldLevel = Game.m_worldLevel;
            if (!player.GetInventory().AddItem(item)) return;
        }
        player.ConsumeResources(recipe.m_resources, quality);
    }
    // Repairs need the item's crafting or repair station (at the item's quality level).
    [MethodImpl(MethodImplOptions.NoInlining)]
    bool CanRepair(ItemDrop.ItemData item)
    {
        Player player = Player.m_localPlayer;
        if (player == null || item == null || !item.m_shared.m_canBeReparied) return false;
        CraftingStation station = player.GetCurrentCraftingStation();
        Recipe recipe = ObjectDB.instance != null ? ObjectDB.instance.GetRecipe(item) : null;
        if (station == null || recipe == null) return false;
        bool matches = (recipe.m_craftingStation != null && recipe.m_craftingStation.m_name == station.m_name) ||
                       (recipe.m_repairStation != null && recipe.m_repairStation.m_name == station.m_name);
        return matches && Mathf.Min(station.GetLevel(), 4) >= item.m_quality;
    }
}

public partial class WearNTear : MonoBehaviour
{
    public enum MaterialType { Wood, Stone, Iron, HardWood, Marble, Ashstone, Ancient }

    public float m_health = 100f;
    public MaterialType m_materialType;
    ZNetView m_nview;
    float m_support = 1f;

    void Awake() { m_nview = this.NetView(); }
    // Owned pieces recompute their support each frame and wear down while they lack it.
    void Update()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        UpdateSupport();
        if (!HaveSupport()) ApplyDamage(m_health * 0.2f * Time.deltaTime);
    }

    // Support is full on the ground and drops with height above it by the material's vertical loss.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateSupport()
    {
        GetMaterialProperties(out float maxSupport, out _, out _, out float verticalLoss);
        Vector3 p = transform.position;
        float ground = WorldGenerator.instance != null ? WorldGenerator.instance.GetHeight(p.x, p.z) : 0f;
        float above = Mathf.Max(0f, p.y - ground - 0.5f);
        // Support here comes only from height above the terrain, falling with the material's
        // vertical loss; the game instead derives a piece's support from the supporting pieces it
        // rests on or joins to, so a tall stack of pieces on the ground behaves differently in
        // this stub.
        m_support = Mathf.Max(0f, maxSupport * (1f - verticalLoss * above));
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_support, m_support);
    }
    float GetMaxSupport() { GetMaterialProperties(out float maxSupport, out _, out _, out _); return maxSupport; }
    public bool HaveSupport() { GetMaterialProperties(out _, out float minSupport, out _, out _); return m_support >= minSupport; }
    void GetMaterialProperties(out float maxSupport, out float minSupport, out float horizontalLoss, out float verticalLoss)
    {
        switch (m_materialType)
        {
            case MaterialType.Stone: maxSupport = 1000f; minSupport = 100f; horizontalLoss = 1f; verticalLoss = 0.125f; break;
            case MaterialType.Iron: maxSupport = 1500f; minSupport = 20f; horizontalLoss = 0.07692308f; verticalLoss = 0.07692308f; break;
            case MaterialType.HardWood: maxSupport = 140f; minSupport = 10f; horizontalLoss = 1f / 7f; verticalLoss = 0.1f; break;
            case MaterialType.Marble: maxSupport = 1500f; minSupport = 100f; horizontalLoss = 0.5f; verticalLoss = 0.0625f; break;
            case MaterialType.Ashstone: maxSupport = 2000f; minSupport = 100f; horizontalLoss = 0.5f; verticalLoss = 0.05f; break;
            case MaterialType.Ancient: maxSupport = 5000f; minSupport = 50f; horizontalLoss = 0.1f; verticalLoss = 0.02f; break;
            default: maxSupport = 100f; minSupport = 10f; horizontalLoss = 0.15f; verticalLoss = 0.1f; break;
        }
    }

    public float GetHealth() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) : m_health;
    // Lowers the stored health; at zero the piece is destroyed. False when it was already broken.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ApplyDamage(float damage, HitData hitData = null)
    {
        if (m_nview == null || !m_nview.IsValid()) return false;
        float health = GetHealth();
        if (health <= 0f) return false;
        health -= damage;
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (health <= 0f) Destroy(hitData);
        return true;
    }
    public bool Repair()
    {
        if (m_nview == null || !m_nview.IsValid() || GetHealth() >= m_health) return false;
        m_nview.GetZDO().Set(ZDOVars.s_health, m_health);
        return true;
    }
    void Destroy(HitData hitData = null, bool blockDrop = false)
    {
        if (ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject); else UnityEngine.Object.Destroy(gameObject);
    }
}

public partial class Ship : MonoBehaviour
{
    static readonly List<Ship> s_currentShips = new List<Ship>();
    public float m_sailForceFactor = 0.1f;
    readonly List<Player> m_players = new List<Player>();

    void Awake() { s_currentShips.Add(this); }
    void OnDestroy() { s_currentShips.Remove(this); }
    // Players standing on the deck (within 6 m across and 3 m up or down) are on board.
    void Update()
    {
        m_players.Clear();
        foreach (Player player in Player.GetAllPlayers())
        {
            if (player == null) continue;
            Vector3 d = player.transform.position - transform.position;
            // On board here means standing within 6 m across and 3 m up or down of the ship's
            // origin, recomputed every frame; the game instead tracks players through the ship's
            // trigger collider as they enter and leave it.
            if (new Vector2(d.x, d.z).magnitude <= 6f && Mathf.Abs(d.y) <= 3f) m_players.Add(player);
        }
    }
    public bool IsPlayerInBoat(Player player) => m_players.Contains(player);
    public static Ship GetLocalShip() => Player.m_localPlayer == null ? null : s_currentShips.FirstOrDefault(s => s != null && s.IsPlayerInBoat(Player.m_localPlayer));
}
public partial class Projectile : MonoBehaviour { }
public partial class TreeBase : MonoBehaviour { }
public partial class Destructible : MonoBehaviour { }
public partial class MineRock : MonoBehaviour { public string m_name = ""; public float m_health = 2f; }
public partial class OfferingBowl : MonoBehaviour { public string m_name = "Ancient bowl"; }
public partial class RuneStone : MonoBehaviour { public string m_name = "Rune stone"; }

public partial class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    ZNetView m_nview;
    void Awake() { m_nview = this.NetView(); }
}

public partial class Container : MonoBehaviour
{
    public string m_name = "Container";
    public int m_width = 3, m_height = 2;
    Inventory m_inventory;
    void Awake() { this.NetView(); m_inventory = new Inventory(m_name, null, m_width, m_height); }
}

public partial class TeleportWorld : MonoBehaviour
{
    ZNetView m_nview;
    void Awake() { m_nview = this.NetView(); }
    public string GetText() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetString(ZDOVars.s_tag) : "";
    public void SetText(string text) { if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_tag, text ?? ""); }
}

public partial class Fireplace : MonoBehaviour
{
    public string m_name = "Fire";
    public float m_startFuel = 3f, m_maxFuel = 10f, m_secPerFuel = 3f;
    ZNetView m_nview;
    void Awake() { m_nview = this.NetView(); }
    // Owned fires burn one unit of fuel every m_secPerFuel seconds of game time.
    void Update()
    {
        if (m_nview == null || !m_nview.IsOwner() || m_secPerFuel <= 0f) return;
        m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Max(0f, GetFuel() - Time.deltaTime / m_secPerFuel));
    }
    public float GetFuel() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, m_startFuel) : 0f;
}

public partial class Fermenter : MonoBehaviour
{
    public enum Status { Empty, Fermenting, Exposed, Ready }
    public string m_name = "Fermentation barrel";
    public float m_fermentationDuration = 2400f;
    ZNetView m_nview;
    void Awake() { m_nview = this.NetView(); }
    // Fermenting runs on world time from the moment content was added.
    public void AddItem(string name)
    {
        if (m_nview == null || !m_nview.IsOwner() || ZNet.instance == null || GetStatus() != Status.Empty) return;
        m_nview.GetZDO().Set(ZDOVars.s_content, name ?? "");
        m_nview.GetZDO().Set(ZDOVars.s_startTime, ZNet.instance.GetTime().Ticks);
    }
    public Status GetStatus()
    {
        if (m_nview == null || !m_nview.IsValid() || string.IsNullOrEmpty(m_nview.GetZDO().GetString(ZDOVars.s_content))) return Status.Empty;
        if (ZNet.instance == null) return Status.Fermenting;
        double elapsed = (ZNet.instance.GetTime() - new DateTime(m_nview.GetZDO().GetLong(ZDOVars.s_startTime))).TotalSeconds;
        // This stub never reports Exposed; the game reports it when the barrel has no cover over
        // it.
        return elapsed > m_fermentationDuration ? Status.Ready : Status.Fermenting;
    }
}

public partial class Plant : MonoBehaviour
{
    public enum Status { Healthy, NoSun, NotEnoughSpace, WrongBiome, NoAttachPiece, TooHot, TooCold }

    public string m_name = "Plant";
    public float m_growTime = 10f, m_growTimeMax = 2000f;
    public GameObject[] m_grownPrefabs = new GameObject[0];
    public Heightmap.Biome m_biome;
    ZNetView m_nview;
    Status m_status;

    void Awake() { m_nview = this.NetView(); m_status = Status.Healthy; }
    // Owned plants check their health and grow into their grown prefab once the grow time has passed.
    void Update()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || ZNet.instance == null) return;
        double time = TimeSincePlanted();
        UpdateHealth(time);
        if (m_status == Status.Healthy && time > GetGrowTime()) Grow();
    }

    double TimeSincePlanted()
    {
        ZDO zdo = m_nview.GetZDO();
        DateTime now = ZNet.instance.GetTime();
        if (zdo.GetLong(ZDOVars.s_plantTime) == 0L) zdo.Set(ZDOVars.s_plantTime, now.Ticks);
        return (now - new DateTime(zdo.GetLong(ZDOVars.s_plantTime))).TotalSeconds;
    }
    // Between the minimum and maximum grow time, fixed per plant by its position.
    [MethodImpl(MethodImplOptions.NoInlining)]
    float GetGrowTime()
    {
        Vector3 p = transform.position;
        // The mix between minimum and maximum grow time is seeded here from the plant's position;
        // the game seeds it from the plant's network object ID, so two plants at one spot can
        // differ there.
        float t = Mathf.Abs(Mathf.Sin(p.x * 12.9898f + p.z * 78.233f) * 43758.547f) % 1f;
        return Mathf.Lerp(m_growTime, m_growTimeMax, t);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateHealth(double timeSincePlanted)
    {
        if (timeSincePlanted < 10.0) { m_status = Status.Healthy; return; }
        WorldGenerator generator = WorldGenerator.instance;
        // This stub only ever sets Healthy or WrongBiome; the game also checks for sun, growing
        // space and temperature and can report NoSun, NotEnoughSpace, TooHot or TooCold.
        m_status = generator != null && m_biome != Heightmap.Biome.None && (generator.GetBiome(transform.position) & m_biome) == Heightmap.Biome.None
            ? Status.WrongBiome : Status.Healthy;
    }
    void Grow()
    {
        if (m_grownPrefabs.Length == 0 || m_grownPrefabs[0] == null) return;
        UnityEngine.Object.Instantiate(m_grownPrefabs[0], transform.position, transform.rotation);
        m_nview.Destroy();
    }
}

public partial class Smelter : MonoBehaviour
{
    [Serializable]
    public partial class ItemConversion { public ItemDrop m_from; public ItemDrop m_to; }

    public string m_name = "Smelter";
    public ItemDrop m_fuelItem;
    public int m_maxOre = 10, m_maxFuel = 3, m_fuelPerProduct = 4;
    public float m_secPerProduct = 10f;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    ZNetView m_nview;

    void Awake() { m_nview = this.NetView(); }
    // Owned smelters bake the first queued ore (using fuel when they need it) and drop the product beside them.
    void Update()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || GetQueueSize() == 0) return;
        if (m_fuelItem != null && GetFuel() <= 0f) return;
        float timer = GetBakeTimer() + Time.deltaTime;
        if (timer < m_secPerProduct) { SetBakeTimer(timer); return; }
        SetBakeTimer(0f);
        string ore = GetQueuedOre();
        RemoveOneOre();
        if (m_fuelItem != null) SetFuel(Mathf.Max(0f, GetFuel() - 1f / m_fuelPerProduct));
        ItemConversion conversion = m_conversion.FirstOrDefault(c => c != null && c.m_from != null && c.m_from.gameObject.name == ore);
        if (conversion != null && conversion.m_to != null)
            UnityEngine.Object.Instantiate(conversion.m_to.gameObject, transform.position + transform.forward * 1.5f + Vector3.up, Quaternion.identity);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void QueueOre(string name, bool cheated)
    {
        int size = GetQueueSize();
        m_nview.GetZDO().Set("item" + size, name);
        m_nview.GetZDO().Set(ZDOVars.s_queued, size + 1);
    }
    int GetQueueSize() => m_nview.GetZDO().GetInt(ZDOVars.s_queued);
    string GetQueuedOre() => GetQueueSize() == 0 ? "" : m_nview.GetZDO().GetString(ZDOVars.s_item0);
    void RemoveOneOre()
    {
        int size = GetQueueSize();
        for (int i = 0; i < size - 1; i++) m_nview.GetZDO().Set("item" + i, m_nview.GetZDO().GetString("item" + (i + 1)));
        if (size > 0) m_nview.GetZDO().Set("item" + (size - 1), "");
        m_nview.GetZDO().Set(ZDOVars.s_queued, Mathf.Max(0, size - 1));
    }
    float GetFuel() => m_nview.GetZDO().GetFloat(ZDOVars.s_fuel);
    void SetFuel(float fuel) => m_nview.GetZDO().Set(ZDOVars.s_fuel, fuel);
    float GetBakeTimer() => m_nview.GetZDO().GetFloat(ZDOVars.s_bakeTimer);
    void SetBakeTimer(float t) => m_nview.GetZDO().Set(ZDOVars.s_bakeTimer, t);
}
