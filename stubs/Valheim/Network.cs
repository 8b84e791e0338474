// Stand-in for Valheim's assembly_valheim: the classes and members the mod calls, holding plain state.
// Networking and databases: ZNet, ZNetView, ZDO, ZDOVars, ZDOMan, ZNetScene, ObjectDB, string hashing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class StringExtensionMethods
{
    // Deterministic string hash (the game keys prefabs, ZDO values and status effects by it).
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int a = 5381, b = a;
            for (int i = 0; i < str.Length && str[i] != '\0'; i += 2)
            {
                a = ((a << 5) + a) ^ str[i];
                if (i == str.Length - 1 || str[i + 1] == '\0') break;
                b = ((b << 5) + b) ^ str[i + 1];
            }
            return a + b * 1566083941;
        }
    }
}

internal static class NetViewExtensions
{
    // Networked components always sit next to a ZNetView; one is added when the host left it out.
    internal static ZNetView NetView(this Component component)
    {
        ZNetView view = component.GetComponent<ZNetView>();
        return view != null ? view : component.gameObject.AddComponent<ZNetView>();
    }
}

public partial class ZDOMan
{
    static readonly long s_sessionID = new System.Random().Next(1, int.MaxValue) * 1000L + 7;
    public static long GetSessionID() => s_sessionID;
}

public partial class ZDO
{
    readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();
    readonly Dictionary<int, Vector3> m_vec3 = new Dictionary<int, Vector3>();
    readonly Dictionary<int, Quaternion> m_quats = new Dictionary<int, Quaternion>();
    long m_owner;

    public void SetOwner(long uid) => m_owner = uid;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();

    public void Set(int hash, float value) => m_floats[hash] = value;
    public void Set(int hash, int value) => m_ints[hash] = value;
    public void Set(int hash, bool value) => m_ints[hash] = value ? 1 : 0;
    public void Set(int hash, long value) => m_longs[hash] = value;
    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, string value) => m_strings[hash] = value ?? "";

    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out var v) ? v : defaultValue;
    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out var v) ? v : defaultValue;
    public bool GetBool(int hash, bool defaultValue = false) => m_ints.TryGetValue(hash, out var v) ? v != 0 : defaultValue;
    public long GetLong(int hash, long defaultValue = 0L) => m_longs.TryGetValue(hash, out var v) ? v : defaultValue;
    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
    public string GetString(int hash, string defaultValue = "") => m_strings.TryGetValue(hash, out var v) ? v : defaultValue;
}

public static partial class ZDOVars
{
    public static readonly int s_health = "health".GetStableHashCode();
    public static readonly int s_maxHealth = "max_health".GetStableHashCode();
    public static readonly int s_dead = "dead".GetStableHashCode();
    public static readonly int s_tamed = "tamed".GetStableHashCode();
    public static readonly int s_level = "level".GetStableHashCode();
    public static readonly int s_support = "support".GetStableHashCode();
    public static readonly int s_creator = "creator".GetStableHashCode();
    public static readonly int s_tameTimeLeft = "TameTimeLeft".GetStableHashCode();
    public static readonly int s_plantTime = "plantTime".GetStableHashCode();
    public static readonly int s_queued = "queued".GetStableHashCode();
    public static readonly int s_item0 = "item0".GetStableHashCode();
    public static readonly int s_fuel = "fuel".GetStableHashCode();
    public static readonly int s_bakeTimer = "bakeTimer".GetStableHashCode();
    public static readonly int s_playerID = "playerID".GetStableHashCode();
    public static readonly int s_playerName = "playerName".GetStableHashCode();
    public static readonly int s_tamedName = "TamedName".GetStableHashCode();
    public static readonly int s_tag = "tag".GetStableHashCode();
    public static readonly int s_picked = "picked".GetStableHashCode();
    public static readonly int s_pregnant = "pregnant".GetStableHashCode();
    public static readonly int s_content = "Content".GetStableHashCode();
    public static readonly int s_startTime = "StartTime".GetStableHashCode();
}

public partial class ZNetView : MonoBehaviour
{
    public bool m_persistent = true;
    ZDO m_zdo;

    // Every instance (also every Instantiate copy) gets its own ZDO, owned by this session.
    void Awake() { m_zdo = new ZDO(); m_zdo.SetOwner(ZDOMan.GetSessionID()); }
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();
    public ZDO GetZDO() => m_zdo;
    public void ResetZDO() => m_zdo = null;
    public void Destroy() { if (ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject); else UnityEngine.Object.Destroy(gameObject); }
}

public partial class ZNet : MonoBehaviour
{
    static ZNet m_instance;
    static bool m_isServer = true;
    static World m_world;
    double m_netTime = 2040.0;
    float m_saveStartTime;

    public static ZNet instance => m_instance;
    public static World World => m_world;

    void Awake() { m_instance = this; }
    void OnDestroy() { if (m_instance == this) m_instance = null; }
    // The server owns the world clock; it advances with scaled game time.
    void Update() { if (m_isServer) m_netTime += Time.deltaTime; }

    public static void SetServer(bool server, bool openServer, bool publicServer, string serverName, string password, World world)
    {
        // openServer, publicServer, serverName and password are ignored in this stub. Only the
        // server flag and the world are kept, while the game uses them to set up and advertise the
        // server.
        m_isServer = server; m_world = world;
    }
    public bool IsServer() => m_isServer;
    public double GetTimeSeconds() => m_netTime;
    public DateTime GetTime() => new DateTime((long)(m_netTime * 10000000.0));
    public void SetNetTime(double time) => m_netTime = time;
    /// <summary>
    /// This stub only records when the save started and writes nothing to disk, unlike the game,
    /// which saves the world.
    /// </summary>
    public void Save(bool sync, bool saveOtherPlayerProfiles = false, bool waitForNextFrame = false) => m_saveStartTime = Time.time;
    public void ConsoleSave() { if (IsServer()) Save(false); }
}

public partial class ZNetScene : MonoBehaviour
{
    static ZNetScene s_instance;
    public static ZNetScene instance => s_instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();
    Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    void Awake() { s_instance = this; m_namedPrefabs = new Dictionary<int, GameObject>(); UpdateNamedPrefabs(); }
    void OnDestroy() { if (s_instance == this) s_instance = null; }

    // Registers every listed prefab by name hash (called again on lookups, so prefabs added later are found).
    void UpdateNamedPrefabs()
    {
        foreach (GameObject prefab in m_prefabs.Concat(m_nonNetViewPrefabs))
            if (prefab != null) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }
    // Loaded networked objects (live ZNetViews that hold a ZDO).
    public int NrOfInstances() => UnityEngine.Object.FindObjectsOfType<ZNetView>().Count(v => v.IsValid());
    public void Destroy(GameObject go)
    {
        if (go == null) return;
        ZNetView view = go.GetComponent<ZNetView>();
        if (view != null) view.ResetZDO();
        UnityEngine.Object.Destroy(go);
    }
}

public partial class ObjectDB : MonoBehaviour
{
    static ObjectDB m_instance;
    public static ObjectDB instance => m_instance;

    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    void Awake() { m_instance = this; }
    void OnDestroy() { if (m_instance == this) m_instance = null; }

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(x => x != null && x.name == name);
    public Recipe GetRecipe(ItemDrop.ItemData item) => item == null ? null :
        m_recipes.FirstOrDefault(r => r != null && r.m_item != null && r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.FirstOrDefault(x => x != null && x.NameHash() == nameHash);
}
