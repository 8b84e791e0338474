// Stand-in host (the game's part): WorldFile.Load reads a small JSON world file (see world.json) and builds the
// running game the way Valheim's scenes do: prefab templates under an inactive "Prefabs" root, the managers
// (ZNet, ZNetScene, ObjectDB, Game, EnvMan, ZoneSystem, RandEventSystem, Minimap, InventoryGui, Hud,
// ServerOptionsGUI) on one object, a main camera, the databases, the local player and objects placed near it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Splatform;
using UnityEngine;

public static class WorldFile
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // Builds the world described by the file; returns the local player.
    public static Player Load(string path)
    {
        using var doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
        JsonElement root = doc.RootElement, info = Get(root, "world");

        // The world: name, seed and the uid the game keeps in its world file (bookmarks are keyed by it).
        var world = new World(Str(info, "name", "Midgard"), Str(info, "seed", "seed"));
        world.m_uid = Has(info, "uid") ? info.GetProperty("uid").GetInt64() : ((long)world.m_name.GetStableHashCode() << 32) ^ (uint)world.m_seed;
        Physics.GroundHeight = Num(info, "groundHeight", 30f);
        ZNet.SetServer(true, false, false, world.m_name, "", world);
        WorldGenerator.Initialize(world);
        foreach (var word in Props(root, "localization")) Localization.instance.AddWord(word.Name, word.Value.GetString());
        ((LocalDistributionPlatform)PlatformManager.DistributionPlatform).LocalUser = new LocalUser(new PlatformUserID(Platform.Steam, "1"), "Host");

        // Status effects (guardian powers are status effects too).
        var effects = new Dictionary<string, StatusEffect>();
        foreach (var e in Arr(root, "statusEffects"))
        {
            var se = ScriptableObject.CreateInstance<StatusEffect>();
            se.name = Str(e, "id"); se.m_name = Str(e, "name", se.name); se.m_category = Str(e, "category");
            se.m_ttl = Num(e, "ttl"); se.m_cooldown = Num(e, "cooldown");
            effects[se.name] = se;
        }

        // Prefab templates: one inactive root; every template first, then its components (they refer to each other).
        var prefabRoot = new GameObject("Prefabs"); prefabRoot.SetActive(false);
        var specs = Arr(root, "items").Concat(Arr(root, "creatures")).Concat(Arr(root, "prefabs")).ToList();
        var prefabs = new Dictionary<string, GameObject>();
        foreach (var s in specs) { var go = new GameObject(Str(s, "id")); go.transform.SetParent(prefabRoot.transform, false); prefabs[go.name] = go; }
        GameObject P(string id) => prefabs.TryGetValue(id, out var go) ? go : throw new InvalidDataException("Unknown prefab: " + id);
        ItemDrop I(string id) => P(id).GetComponent<ItemDrop>() ?? throw new InvalidDataException("Not an item: " + id);
        foreach (var s in specs)
        {
            GameObject go = P(Str(s, "id")); string name = Str(s, "name", go.name);
            if (Bool(s, "network", true)) go.AddComponent<ZNetView>();
            if (Has(s, "item"))
            {
                JsonElement it = s.GetProperty("item");
                var shared = new ItemDrop.ItemData.SharedData
                {
                    m_name = name, m_itemType = Enum.Parse<ItemDrop.ItemData.ItemType>(Str(it, "type", "Misc")), m_maxStackSize = (int)Num(it, "stack", 1),
                    m_weight = Num(it, "weight", 1), m_maxQuality = (int)Num(it, "maxQuality", 1), m_value = (int)Num(it, "value"),
                    m_useDurability = Has(it, "durability"), m_maxDurability = Num(it, "durability", 100), m_durabilityPerLevel = Num(it, "durabilityPerLevel"),
                    m_armor = Num(it, "armor"), m_armorPerLevel = Num(it, "armorPerLevel"), m_blockPower = Num(it, "block"), m_blockPowerPerLevel = Num(it, "blockPerLevel"),
                    m_damages = Damage(it, "damage"), m_damagesPerLevel = Damage(it, "damagePerLevel"), m_ammoType = Str(it, "ammoType"),
                    m_skillType = Enum.Parse<Skills.SkillType>(Str(it, "skill", "Swords")),
                };
                if (Has(it, "food")) { var f = it.GetProperty("food"); shared.m_food = Num(f, "health"); shared.m_foodStamina = Num(f, "stamina"); shared.m_foodEitr = Num(f, "eitr"); shared.m_foodBurnTime = Num(f, "burn"); }
                if (Has(it, "attack"))
                {
                    var a = it.GetProperty("attack");
                    shared.m_attack = new Attack { m_attackType = Enum.Parse<Attack.AttackType>(Str(a, "type", "Horizontal")), m_attackStamina = Num(a, "stamina", 20), m_bowDraw = Bool(a, "bowDraw"), m_drawDurationMin = Num(a, "drawMin") };
                }
                if (Has(it, "pieces"))
                {
                    // The build tool's piece table is a prefab of its own, as in the game.
                    var table = new GameObject("_" + go.name + "PieceTable").AddComponent<PieceTable>();
                    table.transform.SetParent(prefabRoot.transform, false);
                    table.m_pieces = Arr(it, "pieces").Select(x => P(x.GetString())).ToList();
                    shared.m_buildPieces = table;
                }
                var drop = go.AddComponent<ItemDrop>();
                drop.m_itemData = new ItemDrop.ItemData { m_shared = shared, m_durability = shared.m_maxDurability, m_dropPrefab = go };
            }
            if (Has(s, "creature"))
            {
                JsonElement c = s.GetProperty("creature");
                var ch = go.AddComponent<Character>();
                ch.m_name = name; ch.m_health = Num(c, "health", 10); ch.m_boss = Bool(c, "boss"); ch.m_runSpeed = Num(c, "runSpeed", ch.m_runSpeed);
                string ai = Str(c, "ai");
                if (ai == "animal") go.AddComponent<AnimalAI>(); else if (ai == "monster") go.AddComponent<MonsterAI>();
                if (Bool(c, "tameable")) go.AddComponent<Tameable>().m_tamingTime = Num(c, "tamingTime", 1800);
            }
            if (Has(s, "station")) { var st = go.AddComponent<CraftingStation>(); st.m_name = name; st.m_rangeBuild = Num(s.GetProperty("station"), "range", 20); }
            if (Has(s, "wear")) { var w = s.GetProperty("wear"); var wnt = go.AddComponent<WearNTear>(); wnt.m_health = Num(w, "health", 100); wnt.m_materialType = Enum.Parse<WearNTear.MaterialType>(Str(w, "material", "Wood")); }
            if (Has(s, "container")) { var c = s.GetProperty("container"); var box = go.AddComponent<Container>(); box.m_name = name; box.m_width = (int)Num(c, "width", 3); box.m_height = (int)Num(c, "height", 2); }
            if (Bool(s, "portal")) go.AddComponent<TeleportWorld>();
            if (Has(s, "fireplace")) { var f = s.GetProperty("fireplace"); var fire = go.AddComponent<Fireplace>(); fire.m_name = name; fire.m_startFuel = Num(f, "startFuel", 3); fire.m_maxFuel = Num(f, "maxFuel", 10); fire.m_secPerFuel = Num(f, "secPerFuel", 3); }
            if (Has(s, "fermenter")) { var fe = go.AddComponent<Fermenter>(); fe.m_name = name; fe.m_fermentationDuration = Num(s.GetProperty("fermenter"), "duration", 2400); }
            if (Has(s, "ship")) go.AddComponent<Ship>().m_sailForceFactor = Num(s.GetProperty("ship"), "sailForce", 0.1f);
            if (Has(s, "pickable")) { var pk = s.GetProperty("pickable"); var pick = go.AddComponent<Pickable>(); pick.m_itemPrefab = P(Str(pk, "item")); pick.m_amount = (int)Num(pk, "amount", 1); }
            if (Has(s, "stand")) { var stand = go.AddComponent<ItemStand>(); stand.m_name = name; stand.m_guardianPower = effects[Str(s.GetProperty("stand"), "power")]; }
            switch (Str(s, "marker"))
            {
                case "tree": go.AddComponent<TreeBase>(); break;
                case "rock": go.AddComponent<MineRock>().m_name = name; break;
                case "projectile": go.AddComponent<Projectile>(); break;
                case "effect": go.AddComponent<ParticleSystem>(); break;
            }
        }
        // Second pass for components that point at other templates' components.
        foreach (var s in specs)
        {
            GameObject go = P(Str(s, "id")); string name = Str(s, "name", go.name);
            if (Has(s, "piece"))
            {
                JsonElement pc = s.GetProperty("piece");
                var piece = go.AddComponent<Piece>();
                piece.m_name = name; piece.m_resources = Requirements(pc, I);
                if (Has(pc, "station")) piece.m_craftingStation = P(Str(pc, "station")).GetComponent<CraftingStation>();
            }
            if (Has(s, "smelter"))
            {
                JsonElement sm = s.GetProperty("smelter");
                var smelter = go.AddComponent<Smelter>();
                smelter.m_name = name; smelter.m_fuelItem = Has(sm, "fuel") ? I(Str(sm, "fuel")) : null;
                smelter.m_maxOre = (int)Num(sm, "maxOre", 10); smelter.m_maxFuel = (int)Num(sm, "maxFuel", 3); smelter.m_secPerProduct = Num(sm, "secPerProduct", 10);
                smelter.m_conversion = Props(sm, "convert").Select(x => new Smelter.ItemConversion { m_from = I(x.Name), m_to = I(x.Value.GetString()) }).ToList();
            }
            if (Has(s, "plant"))
            {
                JsonElement pl = s.GetProperty("plant");
                var plant = go.AddComponent<Plant>();
                plant.m_name = name; plant.m_grownPrefabs = new[] { P(Str(pl, "grows")) };
                plant.m_growTime = Num(pl, "growTime", 10); plant.m_growTimeMax = Num(pl, "growTimeMax", 2000);
                plant.m_biome = Enum.Parse<Heightmap.Biome>(Str(pl, "biome", "None"));
            }
        }

        // Managers on one object, filled while inactive so their Awake sees the lists (ZNetScene names its prefabs).
        var managers = new GameObject("_GameMain"); managers.SetActive(false);
        var znet = managers.AddComponent<ZNet>();
        var scene = managers.AddComponent<ZNetScene>();
        var db = managers.AddComponent<ObjectDB>();
        managers.AddComponent<Game>();
        var env = managers.AddComponent<EnvMan>();
        var zones = managers.AddComponent<ZoneSystem>();
        var events = managers.AddComponent<RandEventSystem>();
        managers.AddComponent<Minimap>(); managers.AddComponent<InventoryGui>(); managers.AddComponent<Hud>(); managers.AddComponent<ServerOptionsGUI>();
        db.m_StatusEffects = effects.Values.ToList();
        db.m_items = Arr(root, "items").Select(x => P(Str(x, "id"))).ToList();
        db.m_recipes = Arr(root, "recipes").Select(r =>
        {
            var recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.m_item = I(Str(r, "item")); recipe.name = "Recipe_" + recipe.m_item.name; recipe.m_amount = (int)Num(r, "amount", 1);
            recipe.m_craftingStation = Has(r, "station") ? P(Str(r, "station")).GetComponent<CraftingStation>() : null;
            recipe.m_minStationLevel = (int)Num(r, "level", 1); recipe.m_resources = Requirements(r, I);
            return recipe;
        }).ToList();
        scene.m_prefabs = specs.Where(s => Bool(s, "network", true)).Select(s => P(Str(s, "id"))).ToList();
        scene.m_nonNetViewPrefabs = specs.Where(s => !Bool(s, "network", true)).Select(s => P(Str(s, "id"))).ToList();
        env.m_environments = Arr(root, "environments").Select(e => new EnvSetup
        {
            m_name = Str(e, "name"), m_default = Bool(e, "default"), m_isWet = Bool(e, "wet"), m_isFreezing = Bool(e, "freezing"),
            m_isFreezingAtNight = Bool(e, "freezingAtNight"), m_isCold = Bool(e, "cold"), m_windMin = Num(e, "windMin"), m_windMax = Num(e, "windMax", 1),
        }).ToList();
        events.m_events = Arr(root, "events").Select(e => new RandomEvent { m_name = Str(e, "name"), m_duration = Num(e, "duration", 60) }).ToList();
        managers.SetActive(true);
        if (Has(info, "netTime")) znet.SetNetTime(Num(info, "netTime"));
        foreach (var l in Arr(root, "locations"))
        {
            var location = zones.m_locations.FirstOrDefault(x => x.m_prefabName == Str(l, "prefab")) ??
                new ZoneSystem.ZoneLocation { m_prefabName = Str(l, "prefab"), m_biome = Enum.Parse<Heightmap.Biome>(Str(l, "biome", "Meadows")), m_unique = Bool(l, "unique") };
            zones.RegisterLocation(location, Vec(l, "pos"), true);
        }
        foreach (var k in Arr(root, "globalKeys")) zones.SetGlobalKey(k.GetString());

        // The local player, with skills, stats and inventory.
        JsonElement pj = Get(root, "player");
        var player = new GameObject("Player").AddComponent<Player>();
        player.gameObject.AddComponent<PlayerController>();
        player.transform.position = Vec(pj, "pos"); player.transform.rotation = Quaternion.Euler(0, Num(pj, "yaw"), 0);
        player.SetLocalPlayer();
        player.SetPlayerID(pj.GetProperty("id").GetInt64(), Str(pj, "name", "Player"));
        player.m_baseHP = Num(pj, "baseHealth", 25); player.m_baseStamina = Num(pj, "baseStamina", 50);
        player.SetMaxHealth(player.m_baseHP); player.SetHealth(Num(pj, "health", player.m_baseHP));
        player.SetMaxStamina(player.m_baseStamina, false); player.AddStamina(player.m_baseStamina);
        player.SetMaxEitr(Num(pj, "maxEitr"), false); player.AddEitr(player.GetMaxEitr());
        var getSkill = typeof(Skills).GetMethod("GetSkill", Any);
        foreach (var sk in Props(root, "skills"))
        {
            var type = Enum.Parse<Skills.SkillType>(sk.Name);
            player.GetSkills().m_skills.Add(new Skills.SkillDef { m_skill = type, m_description = "$skill_" + sk.Name.ToLowerInvariant() });
            ((Skills.Skill)getSkill.Invoke(player.GetSkills(), new object[] { type })).m_level = (float)sk.Value.GetDouble();
        }
        var known = (HashSet<string>)typeof(Player).GetField("m_knownMaterial", Any).GetValue(player);
        foreach (var m in Arr(pj, "knownMaterials")) known.Add(I(m.GetString()).m_itemData.m_shared.m_name);
        foreach (var slot in Arr(pj, "inventory"))
        {
            ItemDrop template = I(Str(slot, "item"));
            var item = template.m_itemData.Clone();
            item.m_dropPrefab = template.gameObject; item.m_stack = (int)Num(slot, "stack", 1); item.m_quality = (int)Num(slot, "quality", 1);
            item.m_durability = Has(slot, "durability") ? Num(slot, "durability") : item.GetMaxDurability();
            player.GetInventory().AddItem(item);
            if (Bool(slot, "equip")) player.EquipItem(item);
        }
        if (Has(pj, "guardianPower")) player.SetGuardianPower(Str(pj, "guardianPower"));

        // A camera that follows the player, looking down at the ground in front of it.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>(); camera.AddComponent<GameCamera>().m_pitch = Num(info, "cameraPitch");

        // Objects placed in the world, with the state a saved world would give them.
        foreach (var o in Arr(root, "objects"))
        {
            GameObject go = UnityEngine.Object.Instantiate(P(Str(o, "prefab")), Vec(o, "pos"), Quaternion.Euler(0, Num(o, "yaw"), 0));
            ZDO zdo = go.GetComponent<ZNetView>()?.GetZDO();
            if (Has(o, "fuel")) zdo.Set(ZDOVars.s_fuel, Num(o, "fuel"));
            if (Has(o, "health")) zdo.Set(ZDOVars.s_health, Num(o, "health"));
            if (Has(o, "tag")) go.GetComponent<TeleportWorld>().SetText(Str(o, "tag"));
            if (Has(o, "content")) go.GetComponent<Fermenter>().AddItem(Str(o, "content"));
            if (Has(o, "stack")) go.GetComponent<ItemDrop>().m_itemData.m_stack = (int)Num(o, "stack");
            var ore = Arr(o, "ore").Select(x => x.GetString()).ToList();
            for (int i = 0; i < ore.Count; i++) zdo.Set("item" + i, ore[i]);
            if (ore.Count > 0) zdo.Set(ZDOVars.s_queued, ore.Count);
            var character = go.GetComponent<Character>();
            if (Has(o, "level")) character.SetLevel((int)Num(o, "level"));
            if (Bool(o, "tamed")) character.SetTamed(true);
            if (Has(o, "petName")) go.GetComponent<Tameable>().SetText(Str(o, "petName"));
        }
        return player;
    }

    static Piece.Requirement[] Requirements(JsonElement e, Func<string, ItemDrop> item) =>
        Props(e, "requires").Select(x => new Piece.Requirement { m_resItem = item(x.Name), m_amount = x.Value.GetInt32(), m_amountPerLevel = Math.Max(1, x.Value.GetInt32() / 2) }).ToArray();
    // {"slash": 55} sets HitData.DamageTypes.m_slash.
    static HitData.DamageTypes Damage(JsonElement e, string name)
    {
        object damage = new HitData.DamageTypes();
        foreach (var p in Props(e, name)) typeof(HitData.DamageTypes).GetField("m_" + p.Name).SetValue(damage, (float)p.Value.GetDouble());
        return (HitData.DamageTypes)damage;
    }

    static bool Has(JsonElement e, string name) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind != JsonValueKind.Null;
    static JsonElement Get(JsonElement e, string name) => Has(e, name) ? e.GetProperty(name) : default;
    static string Str(JsonElement e, string name, string fallback = "") => Has(e, name) ? e.GetProperty(name).GetString() : fallback;
    static float Num(JsonElement e, string name, float fallback = 0f) => Has(e, name) ? (float)e.GetProperty(name).GetDouble() : fallback;
    static bool Bool(JsonElement e, string name, bool fallback = false) => Has(e, name) ? e.GetProperty(name).GetBoolean() : fallback;
    static IEnumerable<JsonElement> Arr(JsonElement e, string name) => Has(e, name) ? e.GetProperty(name).EnumerateArray() : Enumerable.Empty<JsonElement>();
    static IEnumerable<JsonProperty> Props(JsonElement e, string name) => Has(e, name) ? e.GetProperty(name).EnumerateObject() : Enumerable.Empty<JsonProperty>();
    static Vector3 Vec(JsonElement e, string name)
    {
        var a = Arr(e, name).Select(x => (float)x.GetDouble()).ToArray();
        return a.Length == 3 ? new Vector3(a[0], a[1], a[2]) : new Vector3(0, Physics.GroundHeight, 0);
    }
}
