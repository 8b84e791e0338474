/*
 * Builds and caches sorted catalogues of the game's items, prefabs, creatures, build pieces,
 * status effects and guardian powers from ObjectDB and ZNetScene. Tick decides when Refresh must
 * run: when either game database instance changes, or every 30 seconds of unscaled time. Refresh
 * gathers everything into local collections keyed by prefab name and classifies each prefab. It
 * then swaps the public lists and bumps Revision so readers can tell the catalogue changed. Clear
 * drops the cached instances and contents so the next Tick rebuilds at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValheimModProject.Core;
using ValheimModProject.Models;

namespace ValheimModProject.Services
{
    public sealed class DatabaseService
    {
        readonly RuntimeContext runtime;
        /// <summary>
        /// The database instances seen by the last Refresh. Tick compares them by reference to
        /// notice a world load or unload.
        /// </summary>
        ObjectDB objectDb;
        ZNetScene scene;
        /// <summary>
        /// Unscaled time at which the catalogue is rebuilt again even if nothing else changed.
        /// </summary>
        float refreshAt;
        /// <summary>
        /// Incremented by every Clear and Refresh, so a reader holding an older value knows its
        /// view of the lists is stale.
        /// </summary>
        public int Revision;
        public List<CatalogEntry> Items = new List<CatalogEntry>();
        public List<CatalogEntry> Creatures = new List<CatalogEntry>();
        public List<CatalogEntry> Prefabs = new List<CatalogEntry>();
        public List<CatalogEntry> Pieces = new List<CatalogEntry>();
        public List<StatusEffect> Effects = new List<StatusEffect>();
        public List<StatusEffect> Powers = new List<StatusEffect>();

        public DatabaseService(RuntimeContext runtime) { this.runtime = runtime; }
        /// <summary>
        /// Null text becomes an empty string, and without a localization instance the raw text is
        /// returned unchanged.
        /// </summary>
        public static string Localize(string text) { return Localization.instance != null ? Localization.instance.Localize(text ?? "") : (text ?? ""); }

        public void Clear()
        {
            // Resetting refreshAt to zero makes the next Tick refresh immediately, since unscaled
            // time is never below zero.
            objectDb = null; scene = null; refreshAt = 0f;
            Items.Clear(); Creatures.Clear(); Prefabs.Clear(); Pieces.Clear(); Effects.Clear(); Powers.Clear();
            Revision++;
        }

        public void Tick()
        {
            if (ObjectDB.instance != objectDb || ZNetScene.instance != scene || UnityEngine.Time.unscaledTime >= refreshAt)
                Refresh();
        }

        public void Refresh()
        {
            objectDb = ObjectDB.instance; scene = ZNetScene.instance;
            refreshAt = UnityEngine.Time.unscaledTime + 30f;

            var items = new List<CatalogEntry>();
            var prefabs = new List<CatalogEntry>();
            var creatures = new List<CatalogEntry>();
            // Pieces are keyed by prefab name, so a prefab reached through several sources yields
            // one entry.
            var pieceMap = new Dictionary<string, CatalogEntry>(StringComparer.Ordinal);
            // Every prefab found, keyed by name. Later sources overwrite earlier ones, in this
            // order: item prefabs, their build pieces, scene prefabs, non-networked prefabs, then
            // the named-prefab table.
            var objects = new Dictionary<string, UnityEngine.GameObject>(StringComparer.Ordinal);

            if (objectDb != null)
            {
                foreach (UnityEngine.GameObject prefab in objectDb.m_items)
                {
                    if (prefab == null) continue;
                    ItemDrop drop = prefab.GetComponent<ItemDrop>();
                    if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) continue;
                    ItemDrop.ItemData data = drop.m_itemData;
                    var entry = new CatalogEntry { Id = prefab.name, Name = Localize(data.m_shared.m_name), Kind = data.m_shared.m_itemType.ToString(), Prefab = prefab, Item = data, Icon = data.m_shared.m_icons.Length > 0 ? data.m_shared.m_icons[0] : null };
                    items.Add(entry); objects[prefab.name] = prefab;
                    if (data.m_shared.m_buildPieces != null)
                        foreach (UnityEngine.GameObject piece in data.m_shared.m_buildPieces.m_pieces)
                            if (piece != null) objects[piece.name] = piece;
                }
                // Effects is replaced by a new sorted list rather than filled in place.
                Effects = objectDb.m_StatusEffects.Where(x => x != null).OrderBy(x => Localize(x.m_name)).ToList();
            }
            else Effects.Clear();

            if (scene != null)
            {
                foreach (UnityEngine.GameObject prefab in scene.m_prefabs.Concat(scene.m_nonNetViewPrefabs))
                    if (prefab != null) objects[prefab.name] = prefab;
                runtime.Run("Registered prefab lookup", () =>
                {
                    // The named-prefab table is read by reflection through Reflect.Get, inside a
                    // labelled runtime.Run call.
                    var named = Reflect.Get<System.Collections.Generic.Dictionary<int, UnityEngine.GameObject>>(scene, "m_namedPrefabs");
                    foreach (UnityEngine.GameObject prefab in named.Values)
                        if (prefab != null) objects[prefab.name] = prefab;
                });
            }

            foreach (KeyValuePair<string, UnityEngine.GameObject> kvp in objects)
            {
                var prefab = kvp.Value;
                var c = prefab.GetComponent<Character>();
                var p = prefab.GetComponent<Piece>();
                var i = prefab.GetComponent<ItemDrop>();
                // The first matching component decides the kind, so a prefab with both ItemDrop
                // and Character counts as Item.
                string kind = i != null ? "Item" : c != null ? "Creature" : p != null ? "Structure" : prefab.GetComponent<Projectile>() != null ? "Projectile" : prefab.GetComponent<TreeBase>() != null || prefab.GetComponent<Destructible>() != null ? "Vegetation / resource" : prefab.GetComponent<UnityEngine.ParticleSystem>() != null ? "Effect" : "Other";
                var entry = new CatalogEntry { Id = prefab.name, Name = i != null ? Localize(i.m_itemData.m_shared.m_name) : c != null ? Localize(c.m_name) : p != null ? Localize(p.m_name) : prefab.name, Kind = kind, Prefab = prefab, Creature = c, Piece = p, Icon = p != null ? p.m_icon : null };
                prefabs.Add(entry);
                // Player prefabs never enter the creature list. m_boss wins over any AI component.
                // For example, a prefab with AnimalAI and Tameable but no boss flag becomes
                // "Passive Tameable".
                if (c != null && prefab.GetComponent<Player>() == null)
                {
                    entry.Kind = c.m_boss ? "Boss" : prefab.GetComponent<AnimalAI>() != null ? "Passive" : prefab.GetComponent<MonsterAI>() != null ? "Hostile" : "NPC";
                    if (prefab.GetComponent<Tameable>() != null) entry.Kind += " Tameable";
                    creatures.Add(entry);
                }
                if (p != null) pieceMap[entry.Id] = entry;
            }

            var powers = new Dictionary<string, StatusEffect>(StringComparer.Ordinal);
            foreach (UnityEngine.GameObject prefab in objects.Values)
                foreach (ItemStand stand in prefab.GetComponentsInChildren<ItemStand>(true))
                    if (stand.m_guardianPower != null) powers[stand.m_guardianPower.name] = stand.m_guardianPower;
            // Stands already loaded in the scene are scanned as well, and keying by power name
            // collapses duplicates found in both passes.
            foreach (ItemStand stand in UnityEngine.Resources.FindObjectsOfTypeAll<ItemStand>())
                if (stand != null && stand.m_guardianPower != null) powers[stand.m_guardianPower.name] = stand.m_guardianPower;

            Powers = powers.Values.OrderBy(x => Localize(x.m_name)).ToList();
            // Items sort by localized name and then by ID, so items sharing a display name keep a
            // stable order.
            Items = items.OrderBy(x => x.Name).ThenBy(x => x.Id).ToList();
            Prefabs = prefabs.OrderBy(x => x.Id).ToList();
            Creatures = creatures.OrderBy(x => x.Name).ToList();
            Pieces = pieceMap.Values.OrderBy(x => x.Name).ToList();
            Revision++;
        }

        public IEnumerable<Skills.SkillDef> Skills()
        {
            Player player = runtime.Player;
            if (player == null || player.GetSkills() == null) return Enumerable.Empty<Skills.SkillDef>();
            // Entries of the same skill type collapse to the first one, and the result is ordered
            // by enum name rather than localized name. Without a player or skill set the sequence
            // is empty.
            return player.GetSkills().m_skills.Where(x => x != null).GroupBy(x => x.m_skill).Select(x => x.First()).OrderBy(x => x.m_skill.ToString());
        }
    }
}
