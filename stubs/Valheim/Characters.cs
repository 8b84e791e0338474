// Stand-in for Valheim's assembly_valheim: the classes and members the mod calls, holding plain state.
// Characters: HitData, Character, Humanoid, Attack, BaseAI/MonsterAI/AnimalAI, Tameable, Procreation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class HitData
{
    [System.Serializable]
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;
        public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        public void Modify(float multiplier)
        {
            m_damage *= multiplier; m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier; m_chop *= multiplier;
            m_pickaxe *= multiplier; m_fire *= multiplier; m_frost *= multiplier; m_lightning *= multiplier; m_poison *= multiplier; m_spirit *= multiplier;
        }
        public void Add(DamageTypes other, int multiplier = 1)
        {
            m_damage += other.m_damage * multiplier; m_blunt += other.m_blunt * multiplier; m_slash += other.m_slash * multiplier;
            m_pierce += other.m_pierce * multiplier; m_chop += other.m_chop * multiplier; m_pickaxe += other.m_pickaxe * multiplier;
            m_fire += other.m_fire * multiplier; m_frost += other.m_frost * multiplier; m_lightning += other.m_lightning * multiplier;
            m_poison += other.m_poison * multiplier; m_spirit += other.m_spirit * multiplier;
        }
    }
    public DamageTypes m_damage;
    public Vector3 m_point, m_dir;
    public float m_pushForce, m_backstabBonus = 1f, m_staggerMultiplier = 1f;
    public bool m_ranged, m_blockable = true, m_dodgeable = true;
    public Skills.SkillType m_skill;
    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak }
    public enum HitType : byte
    {
        Undefined, EnemyHit, PlayerHit, Fall, Drowning, Burning, Freezing, Poisoned, Water, Smoke, EdgeOfWorld, Impact,
        Cart, Tree, Self, Structural, Turret, Boat, Stalagtite, Catapult, CinderFire, AshlandsOcean
    }
    public HitType m_hitType;
    Character m_attacker;
    public float GetTotalDamage() => m_damage.GetTotalDamage();
    public void SetAttacker(Character attacker) => m_attacker = attacker;
    public Character GetAttacker() => m_attacker != null ? m_attacker : null;
    // Blocking takes off up to blockPower of the damage, spread evenly over the damage types.
    public void BlockDamage(float damage)
    {
        float total = GetTotalDamage();
        if (total <= 0f) return;
        m_damage.Modify(Mathf.Max(0f, total - damage) / total);
    }
}

public partial class Character : MonoBehaviour
{
    public string m_name = "";
    public bool m_boss;
    public float m_health = 10f;
    public float m_walkSpeed = 5f, m_speed = 10f, m_runSpeed = 20f, m_swimSpeed = 2f, m_jumpForce = 10f;
    public float m_flySlowSpeed = 5f, m_flyFastSpeed = 12f;
    public float m_staggerDamageFactor;
    protected ZNetView m_nview;
    protected SEMan m_seman;
    protected Rigidbody m_body;
    protected Animator m_animator;
    protected int m_level = 1;
    protected bool m_blocking;
    protected float m_blockTimer = 9999f;
    float m_staggerDamage, m_staggerTimer;

    protected virtual void Awake()
    {
        m_nview = this.NetView();
        m_body = GetComponent<Rigidbody>() ?? gameObject.AddComponent<Rigidbody>();
        m_animator = GetComponentInChildren<Animator>() ?? gameObject.AddComponent<Animator>();
        m_seman = new SEMan(this, m_nview);
    }
    // Owned characters tick their status effects with scaled game time.
    protected virtual void Update()
    {
        m_blockTimer += Time.deltaTime;
        m_staggerTimer -= Time.deltaTime;
        if (m_nview != null && m_nview.IsOwner()) m_seman.Update(m_nview.GetZDO(), Time.deltaTime);
    }

    ZDO Zdo => m_nview != null ? m_nview.GetZDO() : null;
    public float GetHealth() => Zdo != null ? Zdo.GetFloat(ZDOVars.s_health, GetMaxHealth()) : 0f;
    public void SetHealth(float health)
    {
        if (Zdo == null) return;
        health = Mathf.Min(health, GetMaxHealth());
        Zdo.Set(ZDOVars.s_health, Mathf.Max(0f, health));
        if (health <= 0f && !IsDead()) { Zdo.Set(ZDOVars.s_dead, true); OnDeath(); }
    }
    protected virtual void OnDeath() { }
    public float GetMaxHealth() => Zdo != null ? Zdo.GetFloat(ZDOVars.s_maxHealth, m_health) : m_health;
    public virtual void SetMaxHealth(float health)
    {
        if (Zdo == null) return;
        Zdo.Set(ZDOVars.s_maxHealth, health);
        if (GetHealth() > health) SetHealth(health);
    }
    public void Heal(float hp, bool showText = true)
    {
        if (hp <= 0f || IsDead()) return;
        SetHealth(Mathf.Min(GetHealth() + hp, GetMaxHealth()));
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) { if (hit != null && m_nview != null && m_nview.IsValid()) RPC_Damage(0L, hit); }
    // The owner applies a hit: god mode and the dead ignore it, a block may absorb part of it, the push moves
    // the character, and the rest comes off its health.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void RPC_Damage(long sender, HitData hit)
    {
        if (IsDead() || InGodMode() || !m_nview.IsOwner()) return;
        Character attacker = hit.GetAttacker();
        if (hit.m_blockable && BlockAttack(hit, attacker) && hit.GetTotalDamage() <= 0f) return;
        if (hit.m_pushForce > 0f && m_body != null) m_body.velocity += hit.m_dir.normalized * hit.m_pushForce;
        // Valheim applies the character's damage resistances, and body armor for humanoids, before
        // dealing the rest. This stub passes the total left after blocking straight to
        // ApplyDamage, which ignores the modifier, text and effect arguments.
        ApplyDamage(hit, true, true);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects, HitData.DamageModifier mod = HitData.DamageModifier.Normal)
    {
        if (IsDead()) return;
        float damage = hit.GetTotalDamage();
        SetHealth(GetHealth() - damage);
        if (!IsDead()) AddStaggerDamage(damage * hit.m_staggerMultiplier, hit.m_dir);
    }
    // Damage builds up stagger; past m_staggerDamageFactor of max health the character staggers.
    protected void AddStaggerDamage(float damage, Vector3 forceDirection)
    {
        if (m_staggerDamageFactor <= 0f) return;
        m_staggerDamage += damage;
        if (m_staggerDamage < GetMaxHealth() * m_staggerDamageFactor) return;
        m_staggerDamage = 0f;
        Stagger(forceDirection);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Stagger(Vector3 forceDirection) { m_staggerTimer = 1f; if (m_animator != null) m_animator.SetTrigger("stagger"); }
    public bool IsStaggering() => m_staggerTimer > 0f;
    protected virtual bool BlockAttack(HitData hit, Character attacker) => false;
    public virtual bool IsBlocking() => m_blocking;
    public virtual bool IsEncumbered() => false;
    public virtual bool IsDead() => Zdo != null && Zdo.GetBool(ZDOVars.s_dead);
    public virtual bool IsPlayer() => false;
    public virtual bool InGodMode() => false;
    public virtual bool InGhostMode() => false;
    public virtual bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport) => false;
    public virtual bool IsTeleporting() => false;
    public virtual Skills GetSkills() => null;
    public SEMan GetSEMan() => m_seman;
    public bool IsBoss() => m_boss;
    public bool IsTamed() => Zdo != null && Zdo.GetBool(ZDOVars.s_tamed);
    public void SetTamed(bool tamed) { if (Zdo != null) Zdo.Set(ZDOVars.s_tamed, tamed); }
    public int GetLevel() => m_level;
    public void SetLevel(int level) { m_level = Mathf.Max(1, level); if (Zdo != null) Zdo.Set(ZDOVars.s_level, m_level); }
    public virtual void UseStamina(float stamina, bool isHomingAttack = false) { }
    public virtual bool HaveStamina(float amount = 0f) => true;
    public virtual void UseEitr(float eitr) { }
    public virtual bool HaveEitr(float amount = 0f) => true;
}

public partial class Humanoid : Character
{
    public float m_blockStaminaDrain = 10f;
    public ItemDrop m_unarmedWeapon;
    protected Inventory m_inventory = new Inventory("Inventory", null, 8, 4);
    protected ItemDrop.ItemData m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem, m_trinketItem, m_ammoItem;
    protected Attack m_currentAttack, m_previousAttack;
    protected bool m_currentAttackIsSecondary;
    protected float m_attackDrawTime;
    protected bool m_attackHold;
    float m_timeSinceLastAttack = 9999f;

    protected override void Awake() { base.Awake(); m_inventory = new Inventory("Inventory", null, 8, 4); m_currentAttack = m_previousAttack = null; }
    // A running attack advances each frame and is stopped once done.
    protected override void Update()
    {
        base.Update();
        m_timeSinceLastAttack += Time.deltaTime;
        m_attackDrawTime = m_attackHold && m_currentAttack == null ? m_attackDrawTime + Time.deltaTime : 0f;
        if (m_currentAttack == null) return;
        m_currentAttack.Update(Time.deltaTime);
        if (!m_currentAttack.IsDone()) return;
        m_currentAttack.Stop();
        m_previousAttack = m_currentAttack;
        m_currentAttack = null;
    }

    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null && m_rightItem.IsWeapon()) return m_rightItem;
        if (m_leftItem != null && m_leftItem.IsWeapon() && m_leftItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Torch) return m_leftItem;
        return m_unarmedWeapon != null ? m_unarmedWeapon.m_itemData : null;
    }
    ItemDrop.ItemData GetCurrentBlocker() => m_leftItem != null ? m_leftItem : GetCurrentWeapon();
    public ItemDrop.ItemData GetAmmoItem() => m_ammoItem;
    // Holding the attack draws a bow; StartAttack then shoots with the draw reached.
    public void SetAttackHold(bool hold) => m_attackHold = hold;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetAttackDrawPercentage()
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null || !weapon.m_shared.m_attack.m_bowDraw || m_attackDrawTime <= 0f) return 0f;
        Skills skills = GetSkills();
        float skillFactor = skills != null ? skills.GetSkillLevel(weapon.m_shared.m_skillType) / 100f : 0f;
        float duration = Mathf.Lerp(weapon.m_shared.m_attack.m_drawDurationMin, weapon.m_shared.m_attack.m_drawDurationMin * 0.2f, skillFactor);
        return duration <= 0f ? 1f : Mathf.Clamp01(m_attackDrawTime / duration);
    }
    public bool InAttack() => m_currentAttack != null;
    // Starts the current weapon's primary or secondary attack unless one is running or the attack cannot start.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (InAttack() || IsDead()) return false;
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        Attack template = weapon == null ? null : secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
        if (template == null) return false;
        Attack attack = template.Clone();
        if (!attack.Start(this, m_body, weapon, m_previousAttack, m_timeSinceLastAttack, GetAttackDrawPercentage())) return false;
        m_attackDrawTime = 0f;
        m_currentAttack = attack;
        m_currentAttackIsSecondary = secondaryAttack;
        m_timeSinceLastAttack = 0f;
        return true;
    }
    // A raised shield (or weapon) takes the hit: it costs stamina, and inside the timed-block window the block
    // power gets the item's parry bonus. Without stamina the guard breaks and nothing is blocked.
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override bool BlockAttack(HitData hit, Character attacker)
    {
        if (!IsBlocking()) return false;
        ItemDrop.ItemData blocker = GetCurrentBlocker();
        if (blocker == null) return false;
        bool parry = m_blockTimer < 0.25f && blocker.m_shared.m_timedBlockBonus > 1f;
        Skills skills = GetSkills();
        float blockPower = blocker.GetBlockPower(skills != null ? skills.GetSkillLevel(Skills.SkillType.Blocking) / 100f : 0f) * (parry ? blocker.m_shared.m_timedBlockBonus : 1f);
        float total = hit.GetTotalDamage();
        UseStamina(m_blockStaminaDrain * Mathf.Clamp01(total / Mathf.Max(1f, blockPower)));
        if (!HaveStamina()) return false;
        hit.BlockDamage(blockPower);
        return true;
    }

    public Inventory GetInventory() => m_inventory;
    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null &&
        (item == m_rightItem || item == m_leftItem || item == m_chestItem || item == m_legItem || item == m_helmetItem ||
         item == m_shoulderItem || item == m_utilityItem || item == m_trinketItem || item == m_ammoItem);

    // Puts the item in the slot its type uses, replacing what was there; it must be equipable and carried.
    public virtual bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !item.IsEquipable() || !m_inventory.ContainsItem(item)) return false;
        if (IsItemEquiped(item)) return true;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Helmet: UnequipItem(m_helmetItem, false); m_helmetItem = item; break;
            case ItemDrop.ItemData.ItemType.Chest: UnequipItem(m_chestItem, false); m_chestItem = item; break;
            case ItemDrop.ItemData.ItemType.Legs: UnequipItem(m_legItem, false); m_legItem = item; break;
            case ItemDrop.ItemData.ItemType.Shoulder: UnequipItem(m_shoulderItem, false); m_shoulderItem = item; break;
            case ItemDrop.ItemData.ItemType.Utility: UnequipItem(m_utilityItem, false); m_utilityItem = item; break;
            case ItemDrop.ItemData.ItemType.Trinket: UnequipItem(m_trinketItem, false); m_trinketItem = item; break;
            case ItemDrop.ItemData.ItemType.Ammo: UnequipItem(m_ammoItem, false); m_ammoItem = item; break;
            case ItemDrop.ItemData.ItemType.Shield:
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                if (m_rightItem != null && m_rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon) UnequipItem(m_rightItem, false);
                UnequipItem(m_leftItem, false); m_leftItem = item; break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                UnequipItem(m_leftItem, false); UnequipItem(m_rightItem, false); m_rightItem = item; break;
            default: UnequipItem(m_rightItem, false); m_rightItem = item; break;
        }
        item.m_equipped = true;
        SetupEquipment();
        return true;
    }
    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_helmetItem == item) m_helmetItem = null;
        if (m_shoulderItem == item) m_shoulderItem = null;
        if (m_utilityItem == item) m_utilityItem = null;
        if (m_trinketItem == item) m_trinketItem = null;
        if (m_ammoItem == item) m_ammoItem = null;
        item.m_equipped = false;
        SetupEquipment();
    }
    protected virtual void SetupEquipment() { }

    // Drops `amount` of the stack in front of the character as a new ItemDrop; the rest stays in the inventory.
    public bool DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        if (inventory == null || item == null || amount <= 0 || !inventory.ContainsItem(item)) return false;
        amount = Mathf.Min(amount, item.m_stack);
        if (amount == item.m_stack) UnequipItem(item, false);
        ItemDrop drop = ItemDrop.DropItem(item, amount, transform.position + transform.forward + Vector3.up, transform.rotation);
        if (drop == null) return false;
        inventory.RemoveItem(item, amount);
        return true;
    }
}

[System.Serializable]
public partial class Attack
{
    public float m_attackStamina = 20f, m_attackEitr, m_attackHealth;
    public float m_attackRange = 1.5f, m_attackAngle = 90f, m_attackDuration = 1f, m_hitTime = 0.5f;
    public enum AttackType { Horizontal, Vertical, Projectile, None, Area, TriggerProjectile }
    public AttackType m_attackType;
    public float m_damageMultiplier = 1f, m_forceMultiplier = 1f, m_staggerMultiplier = 1f;
    public bool m_bowDraw;
    public float m_drawDurationMin;
    public float m_projectileRange = 50f;
    Humanoid m_character;
    Rigidbody m_body;
    ItemDrop.ItemData m_weapon, m_ammoItem;
    Animator m_animator;
    float m_time, m_attackDrawPercentage;
    bool m_hitDone, m_stopped;

    public Attack Clone() => (Attack)MemberwiseClone();
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetAttackStamina() => m_attackStamina;
    public float GetAttackEitr() => m_attackEitr;
    // Pays the attack's stamina and eitr (and one unit of ammunition for weapons that use it) up front;
    // fails when the character cannot.
    public bool Start(Humanoid character, Rigidbody body, ItemDrop.ItemData weapon, Attack previousAttack, float timeSinceLastAttack, float attackDrawPercentage)
    {
        m_character = character; m_body = body; m_weapon = weapon; m_attackDrawPercentage = attackDrawPercentage;
        float stamina = GetAttackStamina(), eitr = GetAttackEitr();
        if (stamina > 0f && !character.HaveStamina(stamina)) return false;
        if (eitr > 0f && !character.HaveEitr(eitr)) return false;
        if (weapon != null && !string.IsNullOrEmpty(weapon.m_shared.m_ammoType) && !UseAmmo(out m_ammoItem)) return false;
        character.UseStamina(stamina);
        character.UseEitr(eitr);
        m_animator = character.GetComponentInChildren<Animator>();
        m_time = 0f; m_hitDone = m_stopped = false;
        return true;
    }
    // Time runs at the animator's speed; the hit lands at m_hitTime and the attack ends after m_attackDuration.
    public void Update(float dt)
    {
        if (m_stopped) return;
        m_time += dt * (m_animator != null ? m_animator.speed : 1f);
        if (!m_hitDone && m_time >= m_hitTime) { m_hitDone = true; DoMeleeAttack(); }
    }
    public bool IsDone() => m_stopped || m_time >= m_attackDuration;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Stop() { m_stopped = true; }
    // Takes one unit of the weapon's ammunition: the equipped ammo, else the first matching item carried.
    [MethodImpl(MethodImplOptions.NoInlining)]
    bool UseAmmo(out ItemDrop.ItemData ammoItem)
    {
        string type = m_weapon.m_shared.m_ammoType;
        ammoItem = m_character.GetAmmoItem();
        if (ammoItem == null || ammoItem.m_shared.m_ammoType != type || !m_character.GetInventory().ContainsItem(ammoItem))
            ammoItem = m_character.GetInventory().GetAllItems().FirstOrDefault(i => i.m_shared.m_ammoType == type &&
                (i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo || i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.AmmoNonEquipable));
        if (ammoItem == null) return false;
        m_character.GetInventory().RemoveItem(ammoItem, 1);
        return true;
    }
    // Hits the nearest other character in front of the attacker within reach (a projectile reaches further and
    // scales with the bow draw) with the weapon's, plus the ammunition's, damage.
    void DoMeleeAttack()
    {
        Transform self = m_character.transform;
        bool ranged = m_attackType == AttackType.Projectile;
        float reach = ranged ? m_projectileRange : m_attackRange + 0.5f;
        // Valheim launches a Projectile object for projectile attacks and finds melee targets with
        // physics overlap checks. This stub hits the nearest live character at once: within a 10
        // degree cone up to m_projectileRange for projectiles, or within half of m_attackAngle up
        // to m_attackRange plus 0.5 otherwise.
        Character target = UnityEngine.Object.FindObjectsOfType<Character>()
            .Where(c => c != m_character && !c.IsDead() && Vector3.Distance(c.transform.position, self.position) <= reach &&
                        Vector3.Angle(self.forward, c.transform.position - self.position) <= (ranged ? 10f : m_attackAngle * 0.5f))
            .OrderBy(c => Vector3.Distance(c.transform.position, self.position)).FirstOrDefault();
        if (target == null || m_weapon == null) return;
        HitData hit = new HitData { m_damage = m_weapon.GetDamage(), m_point = target.transform.position, m_dir = target.transform.position - self.position,
            m_pushForce = m_weapon.m_shared.m_attackForce * m_forceMultiplier, m_backstabBonus = m_weapon.m_shared.m_backstabBonus,
            m_staggerMultiplier = m_staggerMultiplier, m_skill = m_weapon.m_shared.m_skillType, m_ranged = ranged,
            m_hitType = m_character.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit };
        if (m_ammoItem != null) hit.m_damage.Add(m_ammoItem.GetDamage());
        hit.m_damage.Modify(m_damageMultiplier * (m_bowDraw ? Mathf.Lerp(0.2f, 1f, m_attackDrawPercentage) : 1f));
        hit.SetAttacker(m_character);
        target.Damage(hit);
        Skills skills = m_character.GetSkills();
        if (skills != null) skills.RaiseSkill(m_weapon.m_shared.m_skillType);
    }
}

public partial class BaseAI : MonoBehaviour
{
    public float m_viewRange = 50f;
    protected ZNetView m_nview;
    protected Character m_character;
    protected float m_timeSinceHurt = 99999f;

    protected virtual void Awake() { m_nview = this.NetView(); m_character = GetComponent<Character>(); }
    protected virtual void Update() { UpdateAI(Time.deltaTime); }

    // Only the owner runs the AI; the result tells derived classes whether to go on.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual bool UpdateAI(float dt)
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()) return false;
        m_timeSinceHurt += dt;
        return true;
    }
    // The local player when alive, visible (not ghost) and within view range, else null.
    protected Player VisiblePlayer()
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsDead() || player.InGhostMode()) return null;
        return Vector3.Distance(player.transform.position, transform.position) <= m_viewRange ? player : null;
    }
    /// <summary>
    /// This moves the transform directly toward the target, where Valheim steers the Character
    /// through its movement and pathfinding.
    /// </summary>
    protected void MoveTowards(Vector3 target, float speed, float dt, float stopDistance)
    {
        Vector3 delta = target - transform.position; delta.y = 0f;
        if (delta.magnitude <= stopDistance) return;
        transform.position += delta.normalized * Mathf.Min(speed * dt, delta.magnitude - stopDistance);
    }
}

public partial class MonsterAI : BaseAI
{
    // Hunts the visible local player, stopping at melee range.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool UpdateAI(float dt)
    {
        if (!base.UpdateAI(dt)) return false;
        Player target = VisiblePlayer();
        // Valheim's MonsterAI chooses among hostile characters and attacks them. This stub only
        // walks toward the local player, stops 2 units away and never attacks.
        if (target != null && !(m_character != null && m_character.IsTamed()))
            MoveTowards(target.transform.position, m_character != null ? m_character.m_runSpeed : 5f, dt, 2f);
        return true;
    }
}

public partial class AnimalAI : BaseAI
{
    // Flees from the visible local player when it comes within half the view range.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool UpdateAI(float dt)
    {
        if (!base.UpdateAI(dt)) return false;
        Player threat = VisiblePlayer();
        if (threat != null && Vector3.Distance(threat.transform.position, transform.position) < m_viewRange * 0.5f)
        {
            Vector3 away = transform.position - threat.transform.position; away.y = 0f;
            MoveTowards(transform.position + away.normalized * 10f, m_character != null ? m_character.m_runSpeed : 5f, dt, 0f);
        }
        return true;
    }
}

public partial class Tameable : MonoBehaviour
{
    public float m_tamingTime = 1800f;
    ZNetView m_nview;
    Character m_character;

    void Awake() { m_nview = this.NetView(); m_character = GetComponent<Character>(); }
    // Owned, untamed creatures count down their taming time and become tame at zero.
    void Update()
    {
        // Valheim counts taming time down only while the creature is fed and not alerted. This
        // stub counts it down every frame for any owned, untamed creature.
        if (m_nview == null || !m_nview.IsOwner() || IsTamed()) return;
        DecreaseRemainingTime(Time.deltaTime);
        if (GetRemainingTime() <= 0f) Tame();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void DecreaseRemainingTime(float time)
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        m_nview.GetZDO().Set(ZDOVars.s_tameTimeLeft, Mathf.Max(0f, GetRemainingTime() - time));
    }
    float GetRemainingTime() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_tameTimeLeft, m_tamingTime) : 0f;
    public bool IsTamed() => m_character != null && m_character.IsTamed();
    public void Tame()
    {
        if (m_nview == null || !m_nview.IsOwner() || m_character == null || IsTamed()) return;
        m_character.SetTamed(true);
    }
    public void SetText(string text) { if (m_nview != null && m_nview.IsOwner()) m_nview.GetZDO().Set(ZDOVars.s_tamedName, text ?? ""); }
    public string GetText() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetString(ZDOVars.s_tamedName) : "";
}

public partial class Procreation : MonoBehaviour
{
    public float m_pregnancyDuration = 10f;
    public float m_partnerCheckRange = 4f, m_totalCheckRange = 10f;
    public int m_maxCreatures = 4;
    public GameObject m_offspring;
    ZNetView m_nview;
    Character m_character;

    void Awake() { m_nview = this.NetView(); m_character = GetComponent<Character>(); }
    // A tamed creature with a tamed partner of its kind nearby becomes pregnant (while there is room
    // around it) and gives birth to its offspring once the pregnancy duration has passed.
    void Update()
    {
        if (m_nview == null || !m_nview.IsOwner() || m_character == null || !m_character.IsTamed() || ZNet.instance == null) return;
        ZDO zdo = m_nview.GetZDO();
        DateTime now = ZNet.instance.GetTime();
        long pregnant = zdo.GetLong(ZDOVars.s_pregnant);
        if (pregnant == 0L)
        {
            string kind = PrefabName(gameObject);
            Character[] near = FindObjectsOfType<Character>().Where(c => c != m_character && PrefabName(c.gameObject) == kind &&
                Vector3.Distance(c.transform.position, transform.position) <= m_totalCheckRange).ToArray();
            // Valheim checks only at intervals, requires the creature to be fed and rolls a
            // pregnancy chance. This stub makes the creature pregnant on the first frame a tamed
            // partner is within m_partnerCheckRange and fewer than m_maxCreatures of its kind,
            // itself included, are within m_totalCheckRange.
            if (near.Length + 1 < m_maxCreatures && near.Any(c => c.IsTamed() && Vector3.Distance(c.transform.position, transform.position) <= m_partnerCheckRange))
                zdo.Set(ZDOVars.s_pregnant, now.Ticks);
        }
        else if ((now - new DateTime(pregnant)).TotalSeconds > m_pregnancyDuration)
        {
            zdo.Set(ZDOVars.s_pregnant, 0L);
            if (m_offspring != null) Instantiate(m_offspring, transform.position + transform.forward * 2f, Quaternion.identity);
        }
    }
    static string PrefabName(GameObject go) => go.name.Replace("(Clone)", "").Trim();
}
