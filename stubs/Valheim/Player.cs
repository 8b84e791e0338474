// Stand-in for Valheim's assembly_valheim: the classes and members the mod calls, holding plain state.
// The player: Player (stats, modes, food, knowledge, building, guardian power), PlayerController, Skills, SEMan, StatusEffect.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Player : Humanoid
{
    public static Player m_localPlayer;
    static readonly List<Player> s_players = new List<Player>();

    public float m_maxCarryWeight = 300f, m_autoPickupRange = 2f;
    public float m_staminaRegen = 5f, m_staminaRegenDelay = 1f, m_eiterRegen = 5f, m_eitrRegenDelay = 1f;
    public float m_guardianPowerCooldown;
    public float m_baseHP = 25f, m_baseStamina = 50f;
    public float m_maxPlaceDistance = 5f, m_placeRotationDegrees = 22.5f;
    public partial class Food
    {
        public string m_name = "";
        public ItemDrop.ItemData m_item;
        public float m_time, m_health, m_stamina, m_eitr;
    }
    List<Food> m_foods = new List<Food>();
    float m_foodUpdateTimer;
    public enum RequirementMode { CanBuild, IsKnown, CanAlmostBuild }
    public enum PlacementStatus
    {
        Valid, Invalid, BlockedbyPlayer, NoBuildZone, PrivateZone, MoreSpace, NoTeleportArea, ExtensionMissingStation,
        WrongBiome, NeedCultivated, NeedDirt, NotInDungeon, NoRayHits
    }
    PlacementStatus m_placementStatus = PlacementStatus.Invalid;
    Vector3 m_placementPoint;
    CraftingStation m_currentStation;
    float m_stamina = 50f, m_maxStamina = 50f, m_eitr, m_maxEitr;
    float m_staminaRegenTimer, m_eitrRegenTimer;
    bool m_godMode, m_ghostMode, m_debugFly;
#pragma warning disable CS0649 // set by the host through reflection when it needs it
    bool m_teleporting, m_distantTeleport;
#pragma warning restore CS0649
    Vector3 m_teleportTargetPos;
    Quaternion m_teleportTargetRot = Quaternion.identity;
    Skills m_skills;
    PieceTable m_buildPieces;
    HashSet<string> m_knownRecipes = new HashSet<string>();
    HashSet<string> m_knownMaterial = new HashSet<string>();
    string m_guardianPower = "";
    int m_guardianPowerHash;
    StatusEffect m_guardianSE;

    protected override void Awake()
    {
        base.Awake();
        m_skills = GetComponent<Skills>() ?? gameObject.AddComponent<Skills>();
        m_knownRecipes = new HashSet<string>(m_knownRecipes);
        m_knownMaterial = new HashSet<string>(m_knownMaterial);
        m_foods = new List<Food>();
        s_players.Add(this);
    }
    void OnDestroy() { s_players.Remove(this); if (m_localPlayer == this) m_localPlayer = null; }
    protected override void Update()
    {
        base.Update();
        float dt = Time.deltaTime;
        if (GetSelectedPiece() != null) UpdatePlacementGhost(false);
        UpdateFood(dt, false);
        UpdateStats(dt);
        UpdateGuardianPower(dt);
    }
    protected override void OnDeath() { if (m_skills != null) m_skills.OnDeath(); m_foods.Clear(); }

    // Eating adds the food (or refreshes the same one) while fewer than three are active.
    public bool EatFood(ItemDrop.ItemData item)
    {
        if (item == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable || item.m_shared.m_foodBurnTime <= 0f) return false;
        Food food = m_foods.Find(f => f.m_name == item.m_shared.m_name);
        // A food already eaten is refreshed here at any time. The game allows eating the same food
        // again only once its timer has run down to half or less.
        if (food == null && m_foods.Count >= 3) return false;
        if (food == null) m_foods.Add(food = new Food { m_name = item.m_shared.m_name, m_item = item });
        food.m_time = item.m_shared.m_foodBurnTime;
        food.m_health = item.m_shared.m_food; food.m_stamina = item.m_shared.m_foodStamina; food.m_eitr = item.m_shared.m_foodEitr;
        UpdateFood(0f, true);
        return true;
    }
    public List<Food> GetFoods() => m_foods;
    // Food timers run down; every second (or when forced) max health, stamina and eitr follow the base values
    // plus the active foods, which count fully until their last third and then fade.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateFood(float dt, bool forceUpdate)
    {
        foreach (Food food in m_foods) food.m_time -= dt;
        m_foods.RemoveAll(f => f.m_time <= 0f);
        m_foodUpdateTimer += dt;
        if (m_foodUpdateTimer < 1f && !forceUpdate) return;
        m_foodUpdateTimer = 0f;
        GetTotalFoodValue(out float hp, out float stamina, out float eitr);
        SetMaxHealth(hp);
        SetMaxStamina(stamina, true);
        SetMaxEitr(eitr, true);
    }
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP; stamina = m_baseStamina; eitr = 0f;
        foreach (Food food in m_foods)
        {
            float burn = food.m_item != null && food.m_item.m_shared.m_foodBurnTime > 0f ? food.m_item.m_shared.m_foodBurnTime : 1f;
            float left = Mathf.Clamp01(food.m_time / burn * 3f);
            hp += food.m_health * left; stamina += food.m_stamina * left; eitr += food.m_eitr * left;
        }
    }
    public float GetMaxCarryWeight() => m_maxCarryWeight;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool IsEncumbered() => m_inventory.GetTotalWeight() > GetMaxCarryWeight();

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;
    public void SetCraftingStation(CraftingStation station) => m_currentStation = station;
    bool FreeBuild(GlobalKeys key) => ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(key);
    // A piece needs its station in build range and (unless building is free) the carried materials.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        if (piece == null) return false;
        if (piece.m_craftingStation != null && mode == RequirementMode.CanBuild &&
            CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, transform.position) == null) return false;
        if (FreeBuild(GlobalKeys.NoBuildCost)) return true;
        foreach (Piece.Requirement req in piece.m_resources)
        {
            if (req == null || req.m_resItem == null) continue;
            string name = req.m_resItem.m_itemData.m_shared.m_name;
            if (mode == RequirementMode.IsKnown && !m_knownMaterial.Contains(name)) return false;
            if (mode == RequirementMode.CanAlmostBuild && m_inventory.CountItems(name) == 0) return false;
            if (mode == RequirementMode.CanBuild && m_inventory.CountItems(name) < req.m_amount) return false;
        }
        return true;
    }
    // A recipe needs its station (and level) unless only discovering, and its materials for the quality level.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount = 1)
    {
        if (recipe == null) return false;
        if (discover) { if (recipe.m_craftingStation != null && !m_knownMaterial.Contains(recipe.m_craftingStation.m_name) && m_currentStation == null) return false; }
        else if (!RequiredCraftingStation(recipe, qualityLevel, true)) return false;
        return HaveRequirements(recipe.m_resources, discover, qualityLevel, amount);
    }
    bool HaveRequirements(Piece.Requirement[] resources, bool discover, int qualityLevel, int amount)
    {
        foreach (Piece.Requirement req in resources)
        {
            if (req == null || req.m_resItem == null) continue;
            string name = req.m_resItem.m_itemData.m_shared.m_name;
            if (discover) { if (req.m_amount > 0 && !m_knownMaterial.Contains(name)) return false; }
            else if (!FreeBuild(GlobalKeys.NoCraftCost) && m_inventory.CountItems(name) < req.GetAmount(qualityLevel) * amount) return false;
        }
        return true;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    bool RequiredCraftingStation(Recipe recipe, int qualityLevel, bool checkLevel)
    {
        CraftingStation required = recipe.GetRequiredStation(qualityLevel);
        if (required == null) return true;
        if (m_currentStation == null || m_currentStation.m_name != required.m_name) return false;
        return !checkLevel || m_currentStation.GetLevel() >= recipe.GetRequiredStationLevel(qualityLevel);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (Piece.Requirement req in requirements)
            if (req != null && req.m_resItem != null)
                m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.GetAmount(qualityLevel) * multiplier, itemQuality);
    }
    // The placement point is where the camera's aim meets the ground within reach; other pieces within
    // a metre of it leave no space.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdatePlacementGhost(bool flashGuardStone)
    {
        Camera camera = Camera.main;
        Vector3 origin = camera != null ? camera.transform.position : transform.position + Vector3.up * 1.6f;
        Vector3 direction = camera != null ? camera.transform.forward : transform.forward + Vector3.down;
        if (!Physics.Raycast(origin, direction, out RaycastHit hit, 50f) || Vector3.Distance(hit.point, transform.position) > m_maxPlaceDistance)
        { m_placementStatus = PlacementStatus.NoRayHits; return; }
        m_placementPoint = hit.point;
        bool crowded = FindObjectsOfType<Piece>().Any(p => Vector3.Distance(p.transform.position, hit.point) < 1f);
        m_placementStatus = crowded ? PlacementStatus.MoreSpace : PlacementStatus.Valid;
    }

    public void SetLocalPlayer() => m_localPlayer = this;
    public static List<Player> GetAllPlayers() => s_players;
    public void SetPlayerID(long playerID, string name)
    {
        m_nview.GetZDO()?.Set(ZDOVars.s_playerID, playerID);
        m_nview.GetZDO()?.Set(ZDOVars.s_playerName, name ?? "");
    }
    public long GetPlayerID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_playerID) : 0L;
    public string GetPlayerName() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetString(ZDOVars.s_playerName, "...") : "...";
    public override bool IsPlayer() => true;

    // Stamina and eitr regenerate after a short pause since they were last used.
    void UpdateStats(float dt)
    {
        if ((m_staminaRegenTimer -= dt) <= 0f) m_stamina = Mathf.Min(m_maxStamina, m_stamina + m_staminaRegen * dt);
        if ((m_eitrRegenTimer -= dt) <= 0f) m_eitr = Mathf.Min(m_maxEitr, m_eitr + m_eiterRegen * dt);
    }
    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public void SetMaxStamina(float stamina, bool flashBar) { m_maxStamina = Mathf.Max(0f, stamina); m_stamina = Mathf.Min(m_stamina, m_maxStamina); }
    public void AddStamina(float v) => m_stamina = Mathf.Clamp(m_stamina + v, 0f, m_maxStamina);
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UseStamina(float v, bool isHomingAttack = false)
    {
        if (v <= 0f || InGodMode()) return;
        m_stamina = Mathf.Max(0f, m_stamina - v);
        m_staminaRegenTimer = m_staminaRegenDelay;
    }
    public override bool HaveStamina(float amount = 0f) => InGodMode() || m_stamina > amount;
    public float GetEitr() => m_eitr;
    public float GetMaxEitr() => m_maxEitr;
    public void SetMaxEitr(float eitr, bool flashBar) { m_maxEitr = Mathf.Max(0f, eitr); m_eitr = Mathf.Min(m_eitr, m_maxEitr); }
    public void AddEitr(float v) => m_eitr = Mathf.Clamp(m_eitr + v, 0f, m_maxEitr);
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UseEitr(float v)
    {
        if (v <= 0f || InGodMode()) return;
        m_eitr = Mathf.Max(0f, m_eitr - v);
        m_eitrRegenTimer = m_eitrRegenDelay;
    }
    public override bool HaveEitr(float amount = 0f) => InGodMode() || m_eitr > amount;

    public override bool InGodMode() => m_godMode;
    public void SetGodMode(bool godMode) => m_godMode = godMode;
    public override bool InGhostMode() => m_ghostMode;
    public void SetGhostMode(bool ghostmode) => m_ghostMode = ghostmode;
    public bool InDebugFlyMode() => m_debugFly;
    public void ToggleDebugFly() => m_debugFly = !m_debugFly;

    // Moves the player at once; IsTeleporting is true only while a teleport is under way (the host may hold it).
    public override bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        // m_teleporting is never set by this stub's TeleportTo, so an immediate second call is not
        // refused. The game marks the player as teleporting and moves it only after a delay.
        if (IsDead() || IsTeleporting()) return false;
        m_teleportTargetPos = pos; m_teleportTargetRot = rot; m_distantTeleport = distantTeleport;
        transform.position = pos;
        transform.rotation = rot;
        return true;
    }
    public override bool IsTeleporting() => m_teleporting;
    public override Skills GetSkills() => m_skills;
    public Heightmap.Biome GetCurrentBiome() => WorldGenerator.instance != null ? WorldGenerator.instance.GetBiome(transform.position) : Heightmap.Biome.None;

    public void AddKnownRecipe(Recipe recipe)
    {
        if (recipe == null || recipe.m_item == null) return;
        m_knownRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name);
    }
    public void AddKnownPiece(Piece piece) { if (piece != null) m_knownRecipes.Add(piece.m_name); }
    // Learns every enabled recipe whose ingredients are all known materials.
    void UpdateKnownRecipesList()
    {
        if (ObjectDB.instance == null) return;
        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
            if (recipe != null && recipe.m_enabled && recipe.m_item != null &&
                recipe.m_resources.All(r => r == null || r.m_resItem == null || m_knownMaterial.Contains(r.m_resItem.m_itemData.m_shared.m_name)))
                AddKnownRecipe(recipe);
    }
    public void UpdateAvailablePiecesList() { if (m_buildPieces != null) m_buildPieces.UpdateAvailable(m_knownRecipes); }

    protected override void SetupEquipment()
    {
        PieceTable table = m_rightItem != null ? m_rightItem.m_shared.m_buildPieces : null;
        if (table == m_buildPieces) return;
        m_buildPieces = table;
        UpdateAvailablePiecesList();
    }
    public Piece GetSelectedPiece() => m_buildPieces != null ? m_buildPieces.GetSelectedPiece() : null;
    // Succeeds only while an equipped build tool's piece table holds the piece.
    public bool SetSelectedPiece(Piece p)
    {
        if (m_buildPieces == null || p == null || !m_buildPieces.m_pieces.Contains(p.gameObject)) return false;
        m_buildPieces.SetSelectedPiece(p);
        return true;
    }

    public void SetGuardianPower(string name)
    {
        m_guardianPower = name ?? "";
        m_guardianPowerHash = string.IsNullOrEmpty(m_guardianPower) ? 0 : m_guardianPower.GetStableHashCode();
        m_guardianSE = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(m_guardianPowerHash) : null;
    }
    public string GetGuardianPowerName() => m_guardianPower;
    // Applies the selected power's effect and starts its cooldown; fails without a power or while cooling down.
    public bool StartGuardianPower()
    {
        if (m_guardianSE == null || m_guardianPowerCooldown > 0f || IsDead()) return false;
        GetSEMan().AddStatusEffect(m_guardianSE.NameHash(), true);
        m_guardianPowerCooldown = m_guardianSE.m_cooldown;
        return true;
    }
    void UpdateGuardianPower(float dt) { m_guardianPowerCooldown = Mathf.Max(0f, m_guardianPowerCooldown - dt); }
}

// The player's controls: each frame, when TakeInput allows it, a press of the left mouse button starts an attack
// with the equipped weapon.
public partial class PlayerController : MonoBehaviour
{
    Player m_character;

    void Awake() { m_character = GetComponent<Player>(); }
    void Update()
    {
        if (m_character == null || !TakeInput()) return;
        if (ZInput.GetMouseButtonDown(0)) m_character.StartAttack(null, false);
    }
    /// <summary>
    /// Always true in this stub. The game refuses input while menus, chat, the console or text
    /// input are open.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    bool TakeInput() => true;
}

public partial class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8,
        ElementalMagic = 9, BloodMagic = 10, Unarmed = 11, Pickaxes = 12, WoodCutting = 13, Crossbows = 14,
        Jump = 100, Sneak = 101, Run = 102, Swim = 103, Fishing = 104, Cooking = 105, Farming = 106, Crafting = 107,
        Dodge = 108, Ride = 110, All = 999
    }
    [System.Serializable]
    public partial class SkillDef
    {
        public SkillType m_skill = SkillType.Swords;
        public Sprite m_icon;
        public string m_description = "";
        public float m_increseStep = 1f;
    }
    public partial class Skill
    {
        public SkillDef m_info;
        public float m_level, m_accumulator;
        public Skill(SkillDef info) { m_info = info; }
        public float GetNextLevelRequirement() => Mathf.Pow(Mathf.Floor(m_level + 1f), 1.5f) * 0.5f + 0.5f;
        // Adds experience and levels up (to at most 100) when the requirement is met.
        public bool Raise(float factor)
        {
            if (m_level >= 100f) return false;
            m_accumulator += (m_info != null ? m_info.m_increseStep : 1f) * factor;
            if (m_accumulator < GetNextLevelRequirement()) return false;
            m_level = Mathf.Clamp(m_level + 1f, 0f, 100f);
            m_accumulator = 0f;
            return true;
        }
    }

    public List<SkillDef> m_skills = new List<SkillDef>();
    public float m_DeathLowerFactor = 0.25f;
    Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();
    Player m_player;

    void Awake() { m_player = GetComponent<Player>(); m_skills = new List<SkillDef>(m_skills); m_skillData = new Dictionary<SkillType, Skill>(); }

    Skill GetSkill(SkillType skillType)
    {
        if (m_skillData.TryGetValue(skillType, out Skill skill)) return skill;
        skill = new Skill(m_skills.FirstOrDefault(x => x != null && x.m_skill == skillType));
        m_skillData.Add(skillType, skill);
        return skill;
    }
    public float GetSkillLevel(SkillType skillType) => GetSkill(skillType).m_level;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RaiseSkill(SkillType skillType, float factor = 1f) { if (skillType != SkillType.None) GetSkill(skillType).Raise(factor); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath() => LowerAllSkills(m_DeathLowerFactor);
    // Every skill loses the given share of its level and its progress toward the next one.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LowerAllSkills(float factor)
    {
        foreach (Skill skill in m_skillData.Values) { skill.m_level = Mathf.Max(0f, skill.m_level - skill.m_level * factor); skill.m_accumulator = 0f; }
    }
}

public partial class SEMan
{
    public static readonly int s_statusEffectRested = "Rested".GetStableHashCode();
    readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    readonly Character m_character;
    readonly ZNetView m_nview;

    public SEMan(Character character, ZNetView nview) { m_character = character; m_nview = nview; }

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;
    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.FirstOrDefault(x => x.NameHash() == nameHash);
    // Looks the effect up in ObjectDB by name hash; null when unknown.
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short variant = -1)
    {
        if (nameHash == 0 || ObjectDB.instance == null) return null;
        StatusEffect se = ObjectDB.instance.GetStatusEffect(nameHash);
        return se == null ? null : AddStatusEffect(se, resetTime, itemLevel, skillLevel, variant);
    }
    // A running copy of the effect is kept per name; adding it again only resets its time when asked.
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short variant = -1)
    {
        if (statusEffect == null || m_character == null || m_character.IsDead()) return null;
        StatusEffect existing = GetStatusEffect(statusEffect.NameHash());
        if (existing != null) { if (resetTime) existing.ResetTime(); return existing; }
        if (!statusEffect.CanAdd(m_character)) return null;
        StatusEffect clone = statusEffect.Clone();
        m_statusEffects.Add(clone);
        clone.Setup(m_character);
        return clone;
    }
    public bool RemoveStatusEffect(int nameHash, bool quiet = false) => RemoveStatusEffect(GetStatusEffect(nameHash), quiet);
    public bool RemoveStatusEffect(StatusEffect se, bool quiet = false)
    {
        if (se == null) return false;
        StatusEffect running = GetStatusEffect(se.NameHash());
        if (running == null) return false;
        running.Stop();
        return m_statusEffects.Remove(running);
    }
    public void RemoveAllStatusEffects(bool quiet = false)
    {
        foreach (StatusEffect se in m_statusEffects) se.Stop();
        m_statusEffects.Clear();
    }
    public void Update(ZDO zdo, float dt)
    {
        foreach (StatusEffect se in m_statusEffects.ToList()) se.UpdateStatusEffect(dt);
        m_statusEffects.RemoveAll(se => { if (!se.IsDone()) return false; se.Stop(); return true; });
    }
}

public partial class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_category = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    public float m_cooldown;
    protected Character m_character;
    protected float m_time;

    public int NameHash() => name.GetStableHashCode();
    public virtual void Setup(Character character) { m_character = character; }
    public virtual bool CanAdd(Character character) => true;
    public virtual void UpdateStatusEffect(float dt) { m_time += dt; }
    public virtual bool IsDone() => m_ttl > 0f && m_time > m_ttl;
    public virtual void Stop() { }
    public void ResetTime() => m_time = 0f;
    public float GetRemaningTime() => m_ttl - m_time;
    public StatusEffect Clone()
    {
        StatusEffect copy = Instantiate(this);
        copy.name = name;
        return copy;
    }
}
