// Stand-in for Valheim's assembly_valheim: the classes and members the mod calls, holding plain state.
// World, environment and map: World, WorldGenerator, Heightmap, Game, EnvMan, EnvSetup, Minimap, ZoneSystem,
// RandEventSystem, RandomEvent, GlobalKeys, world modifiers, ServerOptionsGUI.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Splatform;
using UnityEngine;

public partial class World
{
    public string m_name = "";
    public string m_seedName = "";
    public int m_seed;
    public long m_uid;
    public List<string> m_startingGlobalKeys = new List<string>();

    public World(string name, string seed)
    {
        m_name = name; m_seedName = seed; m_seed = seed.GetStableHashCode();
        m_uid = ((long)name.GetStableHashCode() << 32) ^ (uint)DateTime.UtcNow.Ticks;
    }
}

public partial class Heightmap : MonoBehaviour
{
    public enum Biome
    {
        None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64,
        Ocean = 256, Mistlands = 512, All = 895
    }
}

public partial class WorldGenerator
{
    static WorldGenerator m_instance;
    public static WorldGenerator instance => m_instance;
    readonly World m_world;

    public WorldGenerator(World world) { m_world = world; }
    public static void Initialize(World world) => m_instance = new WorldGenerator(world);
    public static void Deitialize() => m_instance = null;

    // A flat island at the stand-in ground height (Physics.GroundHeight, what ray casts hit) 10 km across,
    // sloping 60 m down into the sea over its last 500 m.
    public float GetHeight(float wx, float wy)
    {
        // Valheim builds height from layered noise that varies by biome, but this stub uses only
        // the distance from the centre. Every point within 9500 m gets Physics.GroundHeight, and
        // at 9750 m the height is 30 m lower (clamp of 250/500 = 0.5, times 60).
        float distance = Mathf.Sqrt(wx * wx + wy * wy);
        return Physics.GroundHeight - Mathf.Clamp01((distance - 9500f) / 500f) * 60f;
    }
    // Biomes in rings by distance from the centre; the far north and south are DeepNorth and AshLands.
    public Heightmap.Biome GetBiome(Vector3 point) => GetBiome(point.x, point.z);
    public Heightmap.Biome GetBiome(float wx, float wy)
    {
        // Valheim draws biome borders from noise as well as distance, so they are irregular, while
        // this stub uses exact circles. For example, (0, 3500) lies 3500 m out, which is above
        // 3000 and not above 4000, so it gives Swamp.
        float distance = Mathf.Sqrt(wx * wx + wy * wy);
        if (distance > 9750f) return Heightmap.Biome.Ocean;
        if (distance > 8000f) return wy >= 0f ? Heightmap.Biome.DeepNorth : Heightmap.Biome.AshLands;
        if (distance > 6500f) return Heightmap.Biome.Mistlands;
        if (distance > 5000f) return Heightmap.Biome.Plains;
        if (distance > 4000f) return Heightmap.Biome.Mountain;
        if (distance > 3000f) return Heightmap.Biome.Swamp;
        if (distance > 1500f) return Heightmap.Biome.BlackForest;
        return Heightmap.Biome.Meadows;
    }
}

public partial class Game : MonoBehaviour
{
    static Game m_instance;
    public static int m_worldLevel;
    void Awake() { m_instance = this; }
    void OnDestroy() { if (m_instance == this) m_instance = null; }
}

[Serializable]
public partial class EnvSetup
{
    public string m_name = "";
    public bool m_default;
    public bool m_isWet, m_isFreezing, m_isFreezingAtNight, m_isCold, m_isColdAtNight, m_alwaysDark;
    public float m_windMin, m_windMax = 1f;
}

public partial class EnvMan : MonoBehaviour
{
    static EnvMan s_instance;
    public static EnvMan instance => s_instance;

    public List<EnvSetup> m_environments = new List<EnvSetup>();
    public long m_dayLengthSec = 1200L;
    public bool m_debugTimeOfDay;
    public float m_debugTime = 0.5f;
    public string m_debugEnv = "";
    public bool m_debugWind;
    public float m_debugWindAngle, m_debugWindIntensity = 1f;

    void Awake() { s_instance = this; }
    void OnDestroy() { if (s_instance == this) s_instance = null; }

    double Now() => ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : 0.0;
    public int GetDay() => GetDay(Now());
    public int GetDay(double time) => (int)(time / m_dayLengthSec);
    // The debug time of day wins; otherwise the fraction of the current day of world time.
    public float GetDayFraction() => m_debugTimeOfDay ? m_debugTime : (float)(Now() % m_dayLengthSec / m_dayLengthSec);
    public void SkipToMorning()
    {
        if (ZNet.instance == null) return;
        double morning = (GetDay(Now() - m_dayLengthSec * 0.15) + 1) * (double)m_dayLengthSec + m_dayLengthSec * 0.15;
        ZNet.instance.SetNetTime(morning);
    }

    public void SetDebugWind(float angle, float intensity) { m_debugWind = true; m_debugWindAngle = angle; m_debugWindIntensity = Mathf.Clamp01(intensity); }
    public void ResetDebugWind() => m_debugWind = false;
}

public partial class UIInputHandler : MonoBehaviour { }

public partial class Minimap : MonoBehaviour
{
    public enum MapMode { None, Small, Large }
    public enum PinType { Icon0, Icon1, Icon2, Icon3, Death, Bed, Icon4, Shout, None, Boss, Player, RandomEvent, Ping, EventArea, Hildir1, Hildir2, Hildir3 }

    public partial class PinData
    {
        public string m_name = "";
        public PinType m_type;
        public Vector3 m_pos;
        public bool m_save, m_checked;
        public long m_ownerID;
        public PlatformUserID m_author;
    }

    static Minimap m_instance;
    public static Minimap instance => m_instance;

    public MapMode m_mode = MapMode.None;
    public int m_textureSize = 256;
    public float m_pixelSize = 64f;
    public float m_largeZoom = 0.1f;
#pragma warning disable CS0649 // set by the host through reflection when it needs it
    Vector3 m_mapOffset;
#pragma warning restore CS0649
    bool[] m_explored = new bool[0];
    List<PinData> m_pins = new List<PinData>();

    void Awake() { m_instance = this; m_explored = new bool[m_textureSize * m_textureSize]; m_pins = new List<PinData>(); }
    void OnDestroy() { if (m_instance == this) m_instance = null; }
    // On the large map a press of the middle mouse button goes to the map's middle-click handler.
    void Update() { if (m_mode == MapMode.Large && ZInput.GetMouseButtonDown(2)) OnMapMiddleClick(null); }

    public void SetMapMode(MapMode mode) => m_mode = mode;
    public void ExploreAll() { for (int i = 0; i < m_explored.Length; i++) m_explored[i] = true; }
    public void Reset() { for (int i = 0; i < m_explored.Length; i++) m_explored[i] = false; }

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID = 0L, PlatformUserID author = default)
    {
        PinData pin = new PinData { m_type = type, m_name = name ?? "", m_pos = pos, m_save = save, m_checked = isChecked, m_ownerID = ownerID, m_author = author };
        m_pins.Add(pin);
        return pin;
    }

    // The large map shows the whole world around m_mapOffset; screen pixels scale with the zoom.
    Vector3 ScreenToWorldPoint(Vector3 mousePos)
    {
        float worldPerPixel = m_largeZoom * m_textureSize * m_pixelSize / Mathf.Max(1f, Screen.height);
        return new Vector3(m_mapOffset.x + (mousePos.x - Screen.width / 2f) * worldPerPixel, 0f, m_mapOffset.z + (mousePos.y - Screen.height / 2f) * worldPerPixel);
    }
    // A middle click pings the clicked point (an unsaved Ping pin).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnMapMiddleClick(UIInputHandler handler)
    {
        // In Valheim a map ping goes out as a chat message, and the pin appears when that message
        // is received. This stub adds the pin straight to the local list instead.
        AddPin(ScreenToWorldPoint(ZInput.pointerPosition), PinType.Ping, "", false, false);
    }
}

public enum GlobalKeys
{
    PlayerDamage, EnemyDamage, WorldLevel, EventRate, ResourceRate, StaminaRate, MoveStaminaRate, StaminaRegenRate,
    SkillGainRate, SkillReductionRate, EnemySpeedSize, EnemyLevelUpRate, PlayerEvents, Fire, DeathKeepEquip,
    DeathDeleteItems, DeathDeleteUnequipped, DeathSkillsReset, NoBuildCost, NoCraftCost, AllPiecesUnlocked, NoWorkbench,
    AllRecipesUnlocked, WorldLevelLockedTools, PassiveMobs, NoMap, NoPortals, NoBossPortals, DungeonBuild, TeleportAll,
    Preset, NonServerOption, defeated_bonemass, defeated_gdking, defeated_goblinking, defeated_dragon, defeated_eikthyr,
    defeated_queen, defeated_fader, defeated_serpent, KilledTroll, killed_surtling, KilledBat, Count
}
public enum WorldModifiers { Default, Combat, DeathPenalty, Resources, Raids, Portals }
public enum WorldModifierOption { Default, None, Less, MuchLess, More, MuchMore, Most, Casual, VeryEasy, Easy, Hard, VeryHard, Hardcore, Normal }

public partial class ServerOptionsGUI : MonoBehaviour
{
    public static ServerOptionsGUI m_instance;
    static readonly Dictionary<WorldModifiers, WorldModifierOption> m_modifierValues = new Dictionary<WorldModifiers, WorldModifierOption>();

    public void Awake() { m_instance = this; }
    void OnDestroy() { if (m_instance == this) m_instance = null; }

    // Records the modifier and writes the combined key "preset combat_default:deathpenalty_hard:..." (every
    // modifier, in enum order) to the running world, or to the world's starting keys when no ZoneSystem runs.
    public void SetPreset(World world, WorldModifiers preset, WorldModifierOption value)
    {
        if (world == null || preset == WorldModifiers.Default) return;
        m_modifierValues[preset] = value;
        string key = "preset " + string.Join(":", ((WorldModifiers[])Enum.GetValues(typeof(WorldModifiers))).Where(m => m != WorldModifiers.Default)
            .Select(m => (m + "_" + (m_modifierValues.TryGetValue(m, out var v) ? v : WorldModifierOption.Default)).ToLowerInvariant()));
        if (ZoneSystem.instance != null) ZoneSystem.instance.SetGlobalKey(key);
        else { world.m_startingGlobalKeys.RemoveAll(k => k.StartsWith("preset ", StringComparison.OrdinalIgnoreCase)); world.m_startingGlobalKeys.Add(key); }
    }
}

public partial class ZoneSystem : MonoBehaviour
{
    public struct LocationInstance
    {
        public ZoneLocation m_location;
        public Vector3 m_position;
        public bool m_placed;
    }
    [Serializable]
    public partial class ZoneLocation
    {
        public bool m_enable = true;
        public string m_prefabName = "";
        public Heightmap.Biome m_biome;
        public bool m_unique;
        public int m_quantity = 1;
    }

    static ZoneSystem m_instance;
    public static ZoneSystem instance => m_instance;
    public List<ZoneLocation> m_locations = new List<ZoneLocation>();
    Dictionary<Vector2i, LocationInstance> m_locationInstances = new Dictionary<Vector2i, LocationInstance>();
    List<string> m_globalKeys = new List<string>();

    void Awake() { m_instance = this; m_locations = new List<ZoneLocation>(m_locations); m_locationInstances = new Dictionary<Vector2i, LocationInstance>(); m_globalKeys = new List<string>(); }
    void OnDestroy() { if (m_instance == this) m_instance = null; }

    public static Vector2i GetZone(Vector3 point) => new Vector2i(Mathf.FloorToInt((point.x + 32f) / 64f), Mathf.FloorToInt((point.z + 32f) / 64f));
    public Dictionary<Vector2i, LocationInstance>.ValueCollection GetLocationList() => m_locationInstances.Values;
    // One generated location per 64 m zone, as in the game.
    public void RegisterLocation(ZoneLocation location, Vector3 pos, bool generated)
    {
        Vector2i zone = GetZone(pos);
        m_locationInstances[zone] = new LocationInstance { m_location = location, m_position = pos, m_placed = generated };
        if (location != null && !m_locations.Contains(location)) m_locations.Add(location);
    }

    // Keys are stored lower-case as "name" or "name value"; setting a name again replaces its value.
    static string KeyName(string key) { key = (key ?? "").Trim().ToLowerInvariant(); int i = key.IndexOf(' '); return i < 0 ? key : key.Substring(0, i); }
    public List<string> GetGlobalKeys() => new List<string>(m_globalKeys);
    public void SetGlobalKey(string name)
    {
        // In Valheim, setting a global key sends it to the server over a routed RPC. Clients only
        // see the key once the server shares it back. This stub changes the local list at once,
        // with no network step.
        string key = (name ?? "").Trim().ToLowerInvariant();
        if (key.Length == 0) return;
        m_globalKeys.RemoveAll(k => KeyName(k) == KeyName(key));
        m_globalKeys.Add(key);
    }
    public void RemoveGlobalKey(string name) { string n = KeyName(name); m_globalKeys.RemoveAll(k => KeyName(k) == n); }
    public bool GetGlobalKey(string name) => m_globalKeys.Any(k => KeyName(k) == KeyName(name));
    public bool GetGlobalKey(GlobalKeys key) => GetGlobalKey(key.ToString());
}

public partial class RandEventSystem : MonoBehaviour
{
    static RandEventSystem m_instance;
    public static RandEventSystem instance => m_instance;
    public List<RandomEvent> m_events = new List<RandomEvent>();
    RandomEvent m_randomEvent;

    void Awake() { m_instance = this; m_events = new List<RandomEvent>(m_events); }
    void OnDestroy() { if (m_instance == this) m_instance = null; }
    // The running event ends once its duration has passed.
    void Update()
    {
        if (m_randomEvent == null) return;
        m_randomEvent.m_time += Time.deltaTime;
        if (m_randomEvent.m_time > m_randomEvent.m_duration) m_randomEvent = null;
    }

    public void SetRandomEventByName(string name, Vector3 pos)
    {
        RandomEvent ev = m_events.FirstOrDefault(e => e != null && e.m_name == name);
        if (ev == null) return;
        m_randomEvent = ev.Clone();
        m_randomEvent.m_pos = pos;
        m_randomEvent.m_time = 0f;
    }
    public void ResetRandomEvent() => m_randomEvent = null;
    public RandomEvent GetCurrentRandomEvent() => m_randomEvent;
}

[Serializable]
public partial class RandomEvent
{
    public string m_name = "";
    public bool m_enabled = true;
    public bool m_random = true;
    public float m_duration = 60f;
    public Vector3 m_pos;
    public float m_time;
    public RandomEvent Clone() => (RandomEvent)MemberwiseClone();
}
