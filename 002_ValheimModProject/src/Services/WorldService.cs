/*
 * Acts on the loaded world around the local player: teleports, bookmarks and pins, time, weather and
 * wind, events and world keys, nearby creature, plant, fire, production and repair tools, creature
 * and prefab spawning with an undo history, local database dumps and the ESP scan. Tick runs every
 * 0.2 seconds: it rescans ESP labels every two seconds and keeps the production, boat and camera
 * multipliers on nearby owned objects, restoring each original value (FieldOverrides) when an
 * object leaves range or its feature returns to default. Actions that change the world start with
 * RequirePlayer and end with a notice, as ItemService's do.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using ValheimModProject.Config;
using ValheimModProject.Core;
using ValheimModProject.Models;
using ValheimModProject.Shared;

namespace ValheimModProject.Services
{
    /// <summary>
    /// WorldService keeps its own FieldOverrides, separate from PlayerService's, so each service
    /// restores only the fields it changed. The bool flags record which global game settings this
    /// instance has forced, so that Restore and the reset actions undo only those.
    /// </summary>
    public sealed class WorldService
    {
        readonly RuntimeContext runtime;
        readonly DatabaseService databases;
        readonly LocalStateStore state;
        /// <summary>
        /// Keeps the first value seen for each object and field. Every override is computed from
        /// that value, and every restore goes back to it.
        /// </summary>
        readonly FieldOverrides fields = new FieldOverrides();
        /// <summary>
        /// Every field this service has overridden, so fields whose object left range can be
        /// restored on the next tick.
        /// </summary>
        readonly List<KeyValuePair<object, string>> overridden = new List<KeyValuePair<object, string>>();
        /// <summary>
        /// Scan rebuilds this list wholesale. Tick clears it when there is no local player, and
        /// Restore clears it too.
        /// </summary>
        public readonly List<EspEntry> Esp = new List<EspEntry>();
        /// <summary>
        /// Batches are kept in spawn order. Undo takes from the end, and the 5000-object cap trims
        /// from the start.
        /// </summary>
        public readonly List<SpawnBatch> History = new List<SpawnBatch>();
        /// <summary>
        /// Set by Scan from ZNetScene's instance count, or 0 without a scene, so it changes only
        /// every two seconds.
        /// </summary>
        public int EntityCount;
        public bool SelectMapDestination, HasMapDestination;
        public Vector3 PendingMapDestination;
        /// <summary>
        /// nextScan is compared with unscaled time, so the two-second ESP rescan keeps running even
        /// when TimeScale has paused the world at 0. previousTimeScale is overwritten by the first
        /// TimeScale call.
        /// </summary>
        float nextScan, previousTimeScale = 1f;
        /// <summary>
        /// steering marks wind forced by the FavorableWind helper, not by SetWind. Tick therefore
        /// resets only the helper's wind when the helper is switched off, and leaves a manually set
        /// wind in place.
        /// </summary>
        bool timeForced, scaleChanged, weatherForced, windForced, steering, freecam, hudHidden;

        /// <summary>
        /// The shared LocalStateStore supplies the bookmark list and the folder that dumps are
        /// written to.
        /// </summary>
        public WorldService(RuntimeContext runtime, DatabaseService databases, LocalStateStore state)
        { this.runtime = runtime; this.databases = databases; this.state = state; }

        /// <summary>
        /// Loaded components of type T within radius of the local player and owned here. A list is
        /// returned, so callers may destroy objects while looping.
        /// </summary>
        List<T> Nearby<T>(float radius) where T : Component
        {
            // Without a local player, every caller gets an empty list, so the radius actions
            // report 0.
            Player player = runtime.Player;
            if (player == null) return new List<T>();
            Vector3 center = player.transform.position;
            // FindObjectsOfType walks every loaded object of T on each call, and Tick calls this
            // three times per tick. The distance is a 3D sphere around the player, and x != null
            // drops objects Unity has already destroyed.
            return UnityEngine.Object.FindObjectsOfType<T>().Where(x => x != null && RuntimeContext.Owned(x) && Vector3.Distance(x.transform.position, center) <= radius).ToList();
        }
        /// <summary>
        /// Unity appends "(Clone)" to instantiated objects, so "Rock(Clone)" is labelled "Rock".
        /// </summary>
        static string PrefabName(Component component) { return component.gameObject.name.Replace("(Clone)", "").Trim(); }

        /// <summary>
        /// The order inside matters. Cleanup without a player comes first, then the ESP scan, which
        /// needs no mutation rights. Only after the CanMutate check does anything write game state.
        /// </summary>
        public void Tick(MenuConfig settings)
        {
            // With no player the tracked objects may be gone, so every override is restored at
            // once. The Count check skips the restore when nothing was changed.
            if (runtime.Player == null) { if (overridden.Count > 0) { fields.RestoreAll(); overridden.Clear(); } Esp.Clear(); return; }
            // nextScan starts at 0, so the first tick with a player scans immediately. After that
            // it scans every two seconds.
            if (Time.unscaledTime >= nextScan) { nextScan = Time.unscaledTime + 2f; Scan(settings); }
            if (!runtime.CanMutate) return;
            // Collects every object handled this tick. Any tracked field whose object is not in
            // this set is restored further down.
            var live = new HashSet<object>();
            float radius = settings.Get("Radius");
            // Durations are divided and forces multiplied, always from the recorded original: a
            // fermentation time of 2400 with Fermenter 4 becomes 600.
            foreach (Procreation x in Nearby<Procreation>(radius)) Scale(x, "m_pregnancyDuration", 1f / settings.Get("Breeding"), live);
            // With the setting at 1 the factor is 1, so Scale passes enabled false and the
            // original duration comes back.
            foreach (Fermenter x in Nearby<Fermenter>(radius)) Scale(x, "m_fermentationDuration", 1f / settings.Get("Fermenter"), live);
            // Seconds per product is a duration, so it is divided: Smelter 2 turns 30 seconds into
            // 15.
            foreach (Smelter x in Nearby<Smelter>(radius)) Scale(x, "m_secPerProduct", 1f / settings.Get("Smelter"), live);
            // When there is no ship, or the ship is owned elsewhere, it never enters live, and any
            // earlier sail override on it is restored by the cleanup loop.
            Ship ship = Ship.GetLocalShip();
            // A force, so it is multiplied: BoatSpeed 2 doubles the recorded original.
            if (ship != null && RuntimeContext.Owned(ship)) Scale(ship, "m_sailForceFactor", settings.Get("BoatSpeed"), live);
            GameCamera camera = GameCamera.instance;
            if (camera != null)
            {
                // The camera is always added to live, so the cleanup loop never touches it. Each
                // camera field is restored through its own enabled flag instead.
                live.Add(camera);
                // Always enabled, so FreecamSpeed is written directly every tick rather than
                // scaled from an original.
                Override(camera, "m_freeFlySpeed", settings.Get("FreecamSpeed"), true);
                // An Fov of 0 means the game's own value, because enabled false restores the
                // recorded original.
                Override(camera, "m_fov", settings.Get("Fov"), settings.Get("Fov") > 0f);
                Override(camera, "m_distance", settings.Get("CameraDistance"), settings.Get("CameraDistance") > 0f);
                // Distance and maximum distance get the same value, so a CameraDistance of 8 sets
                // both to 8.
                Override(camera, "m_maxDistance", settings.Get("CameraDistance"), settings.Get("CameraDistance") > 0f);
            }
            // ToList copies the list, because Override edits overridden during the loop. Passing
            // enabled false restores the original and drops the entry; for example, a smelter the
            // player walked away from gets its own time back.
            foreach (var entry in overridden.ToList()) if (!live.Contains(entry.Key)) Override(entry.Key, entry.Value, 0f, false);
            // The wind follows the controlled boat's heading while the helper is on, and returns to
            // the game's wind once it is switched off.
            if (EnvMan.instance == null) return;
            // SetDebugWind is called on every tick so the wind follows the ship's yaw. While the
            // helper is on but no ship is found, neither branch runs and the last forced wind
            // stays.
            if (settings.On("FavorableWind") && ship != null) { EnvMan.instance.SetDebugWind(ship.transform.eulerAngles.y, 1f); windForced = steering = true; }
            else if (steering && !settings.On("FavorableWind")) { EnvMan.instance.ResetDebugWind(); windForced = steering = false; }
        }
        /// <summary>
        /// Every call starts from OriginalFloat, so repeated ticks never compound: an original of
        /// 2400 with a factor of 0.25 gives 600 every time.
        /// </summary>
        void Scale(object target, string field, float factor, HashSet<object> live)
        {
            live.Add(target);
            Override(target, field, fields.OriginalFloat(target, field) * factor, factor != 1f);
        }
        /// <summary>
        /// RemoveAll followed by a conditional Add keeps at most one entry per object and field.
        /// Keys are compared by reference. A disabled override leaves no entry, so cleanup won't
        /// restore it twice.
        /// </summary>
        void Override(object target, string field, float value, bool enabled)
        {
            fields.Set(target, field, value, enabled);
            overridden.RemoveAll(x => x.Key == target && x.Value == field);
            if (enabled) overridden.Add(new KeyValuePair<object, string>(target, field));
        }

        /// <summary>
        /// Rebuilds the ESP list from the loaded scene, nearest first, for the kinds switched on.
        /// </summary>
        void Scan(MenuConfig settings)
        {
            Esp.Clear();
            // NrOfInstances counts every networked instance in the scene, not only the marked
            // ones.
            EntityCount = ZNetScene.instance == null ? 0 : ZNetScene.instance.NrOfInstances();
            // Labels read as the localized name plus the stack size, such as "Wood ×20".
            Mark<ItemDrop>(settings.On("EspItems"), x => DatabaseService.Localize(x.m_itemData.m_shared.m_name) + " ×" + x.m_itemData.m_stack);
            // Players are always skipped. With only EspBosses on, non-bosses return null and are
            // left out; with EspCreatures on, bosses are included too. Creature labels sit 2 units
            // up.
            Mark<Character>(settings.On("EspCreatures") || settings.On("EspBosses"), x => x.IsPlayer() || (!settings.On("EspCreatures") && !x.IsBoss()) ? null : DatabaseService.Localize(x.m_name), 2f);
            Mark<Pickable>(settings.On("EspResources"), PrefabName);
            Mark<TreeBase>(settings.On("EspResources"), PrefabName);
            Mark<MineRock>(settings.On("EspResources"), PrefabName);
            Mark<Container>(settings.On("EspContainers"), x => DatabaseService.Localize(x.m_name));
            // The portal's own text is shown after the word "Portal".
            Mark<TeleportWorld>(settings.On("EspPortals"), x => "Portal " + x.GetText());
            Mark<CraftingStation>(settings.On("EspStations"), x => DatabaseService.Localize(x.m_name));
            Mark<Smelter>(settings.On("EspStations"), x => DatabaseService.Localize(x.m_name));
            Mark<Fermenter>(settings.On("EspStations"), x => DatabaseService.Localize(x.m_name));
            // A null label drops the entry, so only item stands with a guardian power are marked.
            Mark<ItemStand>(settings.On("EspObjects"), x => x.m_guardianPower == null ? null : DatabaseService.Localize(x.m_name));
            Mark<OfferingBowl>(settings.On("EspObjects"), x => DatabaseService.Localize(x.m_name));
            Mark<RuneStone>(settings.On("EspObjects"), x => DatabaseService.Localize(x.m_name));
            // Scan runs only after Tick's player check, so the player is present here.
            Vector3 center = runtime.Player.transform.position;
            // The comparison recomputes both distances on every compare, so the list ends up
            // sorted nearest first.
            Esp.Sort((a, b) => Vector3.Distance(a.Target.position, center).CompareTo(Vector3.Distance(b.Target.position, center)));
        }
        /// <summary>
        /// When on is false, the scan is skipped entirely. A label function returning null excludes
        /// that object. LocalAnchor puts the label height units above the target's origin.
        /// </summary>
        void Mark<T>(bool on, Func<T, string> label, float height = 1f) where T : Component
        {
            if (!on) return;
            foreach (T item in UnityEngine.Object.FindObjectsOfType<T>())
            {
                // Objects destroyed since the scan started compare equal to null and get no label.
                string text = item == null ? null : label(item);
                if (text != null) Esp.Add(new EspEntry { Target = item.transform, Label = text, LocalAnchor = Vector3.up * height });
            }
        }

        /// <summary>
        /// Puts back every overridden field, the forced time, time scale, weather and wind, the
        /// free camera and the HUD.
        /// </summary>
        public void Restore()
        {
            // Overrides are restored first, then the global settings, each only if its flag shows
            // this service changed it.
            fields.RestoreAll(); overridden.Clear(); Esp.Clear(); SelectMapDestination = false;
            if (EnvMan.instance != null)
            {
                if (timeForced) EnvMan.instance.m_debugTimeOfDay = false;
                // An empty environment name hands the weather back to the game, as ResetWeather
                // does.
                if (weatherForced) EnvMan.instance.m_debugEnv = "";
                if (windForced) EnvMan.instance.ResetDebugWind();
            }
            // Puts back the scale captured before the first TimeScale call.
            if (scaleChanged) Time.timeScale = previousTimeScale;
            // Toggles only while free fly is still on, so a free camera the user already closed is
            // not reopened.
            if (freecam && GameCamera.instance != null && GameCamera.InFreeFly()) GameCamera.instance.ToggleFreeFly();
            if (hudHidden && Hud.instance != null) Hud.instance.m_rootObject.SetActive(true);
            // All flags are cleared, so a second Restore leaves the game's globals alone.
            timeForced = scaleChanged = weatherForced = windForced = steering = freecam = hudHidden = false;
        }

        public void Teleport(Vector3 target)
        {
            Player player = runtime.RequirePlayer();
            // Rejects NaN and infinite coordinates before any move is attempted.
            if (!SafeValues.Finite(target.x) || !SafeValues.Finite(target.y) || !SafeValues.Finite(target.z)) throw new ArgumentException("Teleport coordinates must be finite.");
            player.TeleportTo(target, player.transform.rotation, true);
            // Coordinates are shown with at most one decimal, such as "12.5, 30, -7.1".
            runtime.Notify("Teleporting to " + target.x.ToString("0.#") + ", " + target.y.ToString("0.#") + ", " + target.z.ToString("0.#") + ".");
        }
        /// <summary>
        /// Bookmarks go through the same finite check and notice as typed coordinates.
        /// </summary>
        public void Teleport(Bookmark bookmark) { Teleport(new Vector3(bookmark.X, bookmark.Y, bookmark.Z)); }

        /// <summary>
        /// Names are trimmed and cut to 120 characters, as RENAME does.
        /// </summary>
        public void Bookmark(string name)
        {
            Player player = runtime.RequirePlayer();
            // The blank check runs before Trim, so a name of only spaces is refused.
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Enter a bookmark name.");
            name = name.Trim(); Vector3 at = player.transform.position;
            // The stored name is cut to 120 characters. The world id is 0 when no world is set.
            state.Data.Bookmarks.Add(new Bookmark { Name = name.Substring(0, Math.Min(name.Length, 120)), X = at.x, Y = at.y, Z = at.z, Biome = player.GetCurrentBiome().ToString(), World = ZNet.World == null ? 0L : ZNet.World.m_uid });
            // The bookmark is saved to disk immediately, so it is kept even if the game closes
            // without a clean shutdown.
            state.Save();
            // The notice shows the trimmed name before the 120-character cut.
            runtime.Notify("Bookmark “" + name + "” saved.");
        }

        public void AddPin(string name)
        {
            Player player = runtime.RequirePlayer();
            if (Minimap.instance == null) throw new InvalidOperationException("Map is unavailable.");
            // The pin is placed at the player's position; a null name becomes an empty label.
            Minimap.instance.AddPin(player.transform.position, Minimap.PinType.Icon3, name ?? "", true, false);
            runtime.Notify("Map pin added.");
        }

        /// <summary>
        /// Writes one line per entry of the named database to dump-name.txt in the menu data
        /// folder, replacing an earlier dump of the same kind.
        /// </summary>
        public void Dump(string kind)
        {
            // Catalog kinds produce tab-separated Id, Name and Kind columns.
            Func<IEnumerable<CatalogEntry>, IEnumerable<string>> catalog = entries => entries.Select(x => x.Id + "\t" + x.Name + "\t" + x.Kind);
            IEnumerable<string> lines;
            switch (kind)
            {
                case "Items": lines = catalog(databases.Items); break;
                case "Creatures": lines = catalog(databases.Creatures); break;
                case "Prefabs": lines = catalog(databases.Prefabs); break;
                case "Build Pieces": lines = catalog(databases.Pieces); break;
                case "Skills": lines = databases.Skills().Select(x => x.m_skill.ToString()); break;
                case "Status Effects": lines = databases.Effects.Select(x => x.name + "\t" + DatabaseService.Localize(x.m_name) + "\t" + x.m_ttl.ToString(CultureInfo.InvariantCulture)); break;
                // Require throws if the system is not present. Null entries are skipped.
                case "Environments": lines = Require(EnvMan.instance, "Environments").m_environments.Where(x => x != null).Select(x => x.m_name); break;
                case "Events": lines = Require(RandEventSystem.instance, "Events").m_events.Where(x => x != null).Select(x => x.m_name); break;
                // InvariantCulture keeps a point as the decimal separator, whatever the system
                // locale.
                case "Locations": lines = Require(ZoneSystem.instance, "Locations").GetLocationList().Where(x => x.m_location != null).Select(x => x.m_location.m_prefabName + "\t" + x.m_position.x.ToString(CultureInfo.InvariantCulture) + "\t" + x.m_position.y.ToString(CultureInfo.InvariantCulture) + "\t" + x.m_position.z.ToString(CultureInfo.InvariantCulture)); break;
                default: throw new ArgumentException("Unknown database dump: " + kind);
            }
            // The Select queries are lazy, so ToList runs them before the folder is created or any
            // file is written, and provides the row count for the notice.
            List<string> rows = lines.ToList();
            Directory.CreateDirectory(state.DirectoryPath);
            // Spaces are removed and the name lowercased: "Build Pieces" becomes
            // dump-buildpieces.txt.
            string path = Path.Combine(state.DirectoryPath, "dump-" + kind.Replace(" ", "").ToLowerInvariant() + ".txt");
            File.WriteAllLines(path, rows);
            runtime.Notify("Saved " + rows.Count + " " + kind.ToLowerInvariant() + " to " + path + ".");
        }
        /// <summary>
        /// The message uses the plural name given, such as "Events are available once a world is
        /// loaded."
        /// </summary>
        static T Require<T>(T instance, string name) where T : class { if (instance == null) throw new InvalidOperationException(name + " are available once a world is loaded."); return instance; }

        public void Event(string name)
        {
            Player player = runtime.RequirePlayer();
            if (RandEventSystem.instance == null) throw new InvalidOperationException("The event system is unavailable.");
            // The event is started at the player's position.
            RandEventSystem.instance.SetRandomEventByName(name, player.transform.position);
            runtime.Notify("Started event " + name + ".");
        }

        public void Freecam()
        {
            runtime.RequirePlayer();
            if (GameCamera.instance == null) throw new InvalidOperationException("The game camera is unavailable.");
            // The flag follows the real state after the toggle, so switching free fly off here
            // also clears freecam.
            GameCamera.instance.ToggleFreeFly(); freecam = GameCamera.InFreeFly();
            runtime.Notify(freecam ? "Freecam on." : "Freecam off.");
        }

        public void HudToggle()
        {
            runtime.RequirePlayer();
            if (Hud.instance == null) throw new InvalidOperationException("The HUD is unavailable.");
            // hudHidden mirrors the root object's actual active state after the flip.
            GameObject root = Hud.instance.m_rootObject; root.SetActive(!root.activeSelf); hudHidden = !root.activeSelf;
            runtime.Notify(hudHidden ? "HUD hidden." : "HUD shown.");
        }

        public void GrowCrops(float radius)
        {
            runtime.RequirePlayer();
            // Plants without grown prefabs are left out, so they are not counted.
            List<Plant> plants = Nearby<Plant>(radius).Where(x => x.m_grownPrefabs != null && x.m_grownPrefabs.Length > 0).ToList();
            foreach (Plant plant in plants) Reflect.Call(plant, "Grow");
            runtime.Notify("Grew " + plants.Count + " nearby plants.");
        }

        public void HealTamed(float radius)
        {
            runtime.RequirePlayer();
            // Players are excluded. Each creature is healed by its missing amount, so one at full
            // health gets 0.
            List<Character> tamed = Nearby<Character>(radius).Where(x => !x.IsPlayer() && x.IsTamed()).ToList();
            foreach (Character creature in tamed) creature.Heal(creature.GetMaxHealth() - creature.GetHealth(), true);
            runtime.Notify("Healed " + tamed.Count + " tamed creatures.");
        }

        /// <summary>
        /// A creature with monster AI that is neither a player nor tamed; the rule behind KILL
        /// NEARBY HOSTILES and One Hit Kill.
        /// </summary>
        public static bool Hostile(Character character) { return !character.IsPlayer() && !character.IsTamed() && character.GetComponent<MonsterAI>() != null; }

        public void KillHostiles(float radius)
        {
            runtime.RequirePlayer();
            // Dead creatures are filtered out first, so the count covers only the ones hit now.
            List<Character> hostile = Nearby<Character>(radius).Where(x => Hostile(x) && !x.IsDead()).ToList();
            foreach (Character creature in hostile)
            {
                // Each creature gets one hit carrying this damage at its own position; the other
                // HitData fields keep their defaults.
                var hit = new HitData(); hit.m_damage.m_damage = 1E+10f; hit.m_point = creature.transform.position;
                creature.Damage(hit);
            }
            runtime.Notify("Killed " + hostile.Count + " nearby hostile creatures.");
        }

        public void Tame(float radius)
        {
            runtime.RequirePlayer();
            // Tameables without a Character, and characters already tamed, are skipped and not
            // counted.
            List<Tameable> wild = Nearby<Tameable>(radius).Where(x => x.GetComponent<Character>() != null && !x.GetComponent<Character>().IsTamed()).ToList();
            foreach (Tameable tameable in wild) Reflect.Call(tameable, "Tame");
            runtime.Notify("Tamed " + wild.Count + " nearby creatures.");
        }

        public void RefillFires(float radius)
        {
            runtime.RequirePlayer();
            List<Fireplace> fires = Nearby<Fireplace>(radius);
            // Fuel is written straight into the fire's networked data. Nearby has already limited
            // the list to fires owned here.
            foreach (Fireplace fire in fires) fire.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_fuel, fire.m_maxFuel);
            runtime.Notify("Refilled " + fires.Count + " fires and torches.");
        }

        /// <summary>
        /// Without queues, fuel is filled to the maximum; with queues, the ore already queued is
        /// queued again until the machine's ore capacity is reached. Empty queues stay empty.
        /// </summary>
        public void RefillSmelters(float radius, bool queues)
        {
            runtime.RequirePlayer();
            int count = 0;
            foreach (Smelter smelter in Nearby<Smelter>(radius))
            {
                if (!queues)
                {
                    // Machines without a fuel item are skipped and not counted.
                    if (smelter.m_fuelItem == null) continue;
                    smelter.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_fuel, (float)smelter.m_maxFuel); count++;
                    continue;
                }
                // The ore already queued decides what is added; an empty queue yields nothing to
                // repeat.
                string ore = (string)Reflect.Call(smelter, "GetQueuedOre");
                if (string.IsNullOrEmpty(ore)) continue;
                while ((int)Reflect.Call(smelter, "GetQueueSize") < smelter.m_maxOre) GameApi.QueueOre(smelter, ore);
                count++;
            }
            runtime.Notify((queues ? "Refilled production queues of " : "Refilled fuel in ") + count + " machines.");
        }

        public void Repair(float radius, bool boats)
        {
            runtime.RequirePlayer();
            // The boats flag picks either pieces with a Ship component or pieces without one,
            // never both kinds.
            List<WearNTear> pieces = Nearby<WearNTear>(radius).Where(x => (x.GetComponent<Ship>() != null) == boats).ToList();
            // Only pieces whose Repair call returns true are counted.
            int repaired = pieces.Count(x => x.Repair());
            runtime.Notify("Repaired " + repaired + (boats ? " boats." : " building pieces."));
        }

        /// <summary>
        /// Only loose drops: item drops that are also placed pieces are left.
        /// </summary>
        public void RemoveDrops(float radius)
        {
            runtime.RequirePlayer();
            List<ItemDrop> drops = Nearby<ItemDrop>(radius).Where(x => x.GetComponent<Piece>() == null).ToList();
            // The drops are destroyed through ZNetScene, and Nearby has already required
            // ownership.
            foreach (ItemDrop drop in drops) ZNetScene.instance.Destroy(drop.gameObject);
            runtime.Notify("Removed " + drops.Count + " nearby item drops.");
        }

        public void NextDay()
        {
            runtime.RequirePlayer();
            if (EnvMan.instance == null) throw new InvalidOperationException("The environment system is unavailable.");
            EnvMan.instance.SkipToMorning();
            runtime.Notify("Skipped to the next morning.");
        }

        public void SaveWorld()
        {
            runtime.RequirePlayer();
            ZNet.instance.ConsoleSave();
            runtime.Notify("World save requested.");
        }

        public void SetTime(float fraction)
        {
            runtime.RequirePlayer();
            if (EnvMan.instance == null) throw new InvalidOperationException("The environment system is unavailable.");
            // The fraction is clamped to 0–1, and the notice shows it in hours: 0.5 reads "12.0
            // h".
            EnvMan.instance.m_debugTimeOfDay = true; EnvMan.instance.m_debugTime = SafeValues.Clamp(fraction, 0f, 1f); timeForced = true;
            runtime.Notify("Time of day set to " + (EnvMan.instance.m_debugTime * 24f).ToString("0.0") + " h.");
        }

        /// <summary>
        /// The scale before the first change is kept, so RESET TIME returns to it.
        /// </summary>
        public void TimeScale(float scale)
        {
            runtime.RequirePlayer();
            // Only the first change records the old scale: going 1 → 2 → 3 and then resetting
            // returns to 1.
            if (!scaleChanged) { previousTimeScale = Time.timeScale; scaleChanged = true; }
            // Clamped to 0–5: an input of -1 gives 0, and the notice then reads "set to 0" rather
            // than "paused", because it tests the raw input.
            Time.timeScale = SafeValues.Clamp(scale, 0f, 5f);
            runtime.Notify(scale == 0f ? "World paused." : "World time scale set to " + Time.timeScale.ToString("0.##") + ".");
        }

        public void ResetTime()
        {
            runtime.RequirePlayer();
            // The flags are cleared even without an environment system, and the scale is restored
            // either way.
            if (EnvMan.instance != null) EnvMan.instance.m_debugTimeOfDay = false;
            if (scaleChanged) Time.timeScale = previousTimeScale;
            timeForced = scaleChanged = false;
            runtime.Notify("Automatic time of day and time scale " + Time.timeScale.ToString("0.##") + " restored.");
        }

        public void SetWeather(string name)
        {
            runtime.RequirePlayer();
            if (EnvMan.instance == null) throw new InvalidOperationException("The environment system is unavailable.");
            // The name is passed as given. The flag lets Restore hand the weather back later.
            EnvMan.instance.m_debugEnv = name; weatherForced = true;
            runtime.Notify("Environment forced to " + name + ".");
        }

        public void ResetWeather()
        {
            runtime.RequirePlayer();
            if (EnvMan.instance == null) throw new InvalidOperationException("The environment system is unavailable.");
            EnvMan.instance.m_debugEnv = ""; weatherForced = false;
            runtime.Notify("Weather follows the game again.");
        }

        public void SetWind(float angle, float strength)
        {
            runtime.RequirePlayer();
            if (EnvMan.instance == null) throw new InvalidOperationException("The environment system is unavailable.");
            EnvMan.instance.SetDebugWind(angle, SafeValues.Clamp(strength, 0f, 1f)); windForced = true;
            runtime.Notify("Wind set to " + angle.ToString("0") + "° at strength " + strength.ToString("0.##") + ".");
        }

        public void ResetWind()
        {
            runtime.RequirePlayer();
            if (EnvMan.instance == null) throw new InvalidOperationException("The environment system is unavailable.");
            // Clearing steering stops Tick's reset branch, but if FavorableWind is still on, the
            // next tick forces the wind again.
            EnvMan.instance.ResetDebugWind(); windForced = steering = false;
            runtime.Notify("Wind follows the game again.");
        }

        /// <summary>
        /// Creatures and expert prefabs: at most 50 per action and level 1000, never game managers
        /// or player prefabs. Without an exact position or crosshair the objects stand on a circle
        /// of the given distance around the player, the first one straight ahead. Each action
        /// becomes one history batch; the oldest batches drop out past 5000 tracked objects.
        /// </summary>
        public void Spawn(CatalogEntry entry, int count, int level, float distance, bool crosshair, bool tame, string name, Vector3 rotation = default(Vector3), Vector3? position = null)
        {
            Player player = runtime.RequirePlayer();
            if (entry == null || entry.Prefab == null) throw new ArgumentException("Select a registered prefab first.");
            // Counts outside 1 to SafeValues.MaximumSpawnCount are refused before anything is
            // created.
            if (count < 1 || count > SafeValues.MaximumSpawnCount) throw new ArgumentException("Spawn from 1 to " + SafeValues.MaximumSpawnCount + " objects per action.");
            if (level < 1 || level > 1000) throw new ArgumentException("Creature levels range from 1 to 1000.");
            GameObject prefab = entry.Prefab;
            // Any prefab carrying one of these components is refused.
            if (prefab.GetComponent<Player>() != null || prefab.GetComponent<ZNet>() != null || prefab.GetComponent<ZNetScene>() != null || prefab.GetComponent<ObjectDB>() != null || prefab.GetComponent<Game>() != null || prefab.GetComponent<EnvMan>() != null || prefab.GetComponent<ZoneSystem>() != null)
                throw new InvalidOperationException("Game managers and player prefabs cannot be spawned.");
            // The centre is picked in order: the exact position first, then the crosshair aim
            // within 100, then the player's feet.
            Vector3 center = position ?? (crosshair ? ItemService.Aim(player, 100f) : player.transform.position);
            // The batch name includes the requested count, such as "Boar ×3".
            var batch = new SpawnBatch { Name = entry.Name + " ×" + count, Time = DateTime.Now };
            try
            {
                for (int i = 0; i < count; i++)
                {
                    // Exact and crosshair spawns form rows of five, one unit apart: i = 7 goes to
                    // offset (2, 0, 1). Otherwise they go on a circle: count 4 puts them at the
                    // player's yaw plus 0, 90, 180 and 270 degrees, each distance away.
                    Vector3 point = position.HasValue || crosshair ? center + new Vector3(i % 5, 0f, i / 5) : center + Quaternion.Euler(0f, player.transform.eulerAngles.y + i * 360f / count, 0f) * Vector3.forward * distance;
                    GameObject created = UnityEngine.Object.Instantiate(prefab, point, Quaternion.Euler(rotation));
                    batch.Objects.Add(created);
                    Character character = created.GetComponent<Character>();
                    // Level 1 is the default, so SetLevel is called only above it.
                    if (character != null && level > 1) character.SetLevel(level);
                    Tameable tameable = created.GetComponent<Tameable>();
                    // A name is applied only when it is not blank, and it is trimmed first.
                    if (tame && tameable != null) { Reflect.Call(tameable, "Tame"); if (!string.IsNullOrWhiteSpace(name)) tameable.SetText(name.Trim()); }
                }
            }
            finally
            {
                // Objects created before a failure stay tracked, so undo can still remove them.
                if (batch.Objects.Count > 0) History.Add(batch);
                while (History.Sum(x => x.Objects.Count) > 5000) History.RemoveAt(0);
            }
            // Reached only when every object was created; a failure rethrows after the batch has
            // been stored.
            runtime.Notify("Spawned " + count + " × " + entry.Name + ".");
        }

        /// <summary>
        /// Removes the last batch, or every batch, of menu spawns. Destroyed or unloaded objects
        /// are skipped and networked objects owned elsewhere are left in place.
        /// </summary>
        public void Undo(bool all)
        {
            runtime.RequirePlayer();
            if (History.Count == 0) throw new InvalidOperationException("No menu spawns are tracked in this session.");
            // all copies History, so removing batches inside the loop leaves the enumeration
            // intact.
            List<SpawnBatch> batches = all ? History.ToList() : new List<SpawnBatch> { History[History.Count - 1] };
            int removed = 0, kept = 0;
            foreach (SpawnBatch batch in batches)
            {
                foreach (GameObject item in batch.Objects)
                {
                    if (item == null) continue;
                    ZNetView view = item.GetComponent<ZNetView>();
                    // Networked objects that are invalid or owned by another peer are counted as
                    // kept.
                    if (view != null && !(view.IsValid() && view.IsOwner())) { kept++; continue; }
                    // Networked objects go through ZNetScene, and plain ones through
                    // Object.Destroy.
                    if (view != null) ZNetScene.instance.Destroy(item); else UnityEngine.Object.Destroy(item);
                    removed++;
                }
                // The batch leaves History even when some of its objects were kept, so those
                // objects can no longer be undone.
                History.Remove(batch);
            }
            runtime.Notify("Removed " + removed + " spawned objects." + (kept > 0 ? " " + kept + " owned elsewhere were left." : ""));
        }

        public void WorldKey(string text, bool remove)
        {
            runtime.RequirePlayer();
            if (string.IsNullOrWhiteSpace(text)) throw new ArgumentException("Enter a world key.");
            if (ZoneSystem.instance == null) throw new InvalidOperationException("World keys are unavailable.");
            // Trimmed after the blank check, so " key " sets "key".
            text = text.Trim();
            if (remove) ZoneSystem.instance.RemoveGlobalKey(text); else ZoneSystem.instance.SetGlobalKey(text);
            runtime.Notify((remove ? "Removed world key " : "Set world key ") + text + ".");
        }

        public void WorldModifier(WorldModifiers modifier, WorldModifierOption option)
        {
            runtime.RequirePlayer();
            if (ZNet.World == null || ServerOptionsGUI.m_instance == null) throw new InvalidOperationException("World options are unavailable in this scene.");
            // The preset change is applied to the current world's options through the server
            // options screen.
            ServerOptionsGUI.m_instance.SetPreset(ZNet.World, modifier, option);
            runtime.Notify("World modifier " + modifier + " set to " + option + ".");
        }
    }
}
