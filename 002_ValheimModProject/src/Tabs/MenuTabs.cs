/*
 * Draws every tab of the admin menu with Unity IMGUI and turns clicks into calls on the plugin's
 * services. Render chooses a tab method by name, and that method rebuilds its whole layout on
 * every call, as immediate-mode GUI requires. Catalog rows come from p.Databases, and favorites,
 * recent items and bookmarks come from p.State. Text fields are named by string keys: a tab draws
 * them with ui.Text, helpers such as SelectItem fill them with ui.Set, and button delegates read
 * them back through ui.Value, ui.Integer or ui.Number only when clicked. Selections and spawner
 * toggles live in fields so they survive between draws and tab switches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using ValheimModProject.Models;
using ValheimModProject.Services;
using ValheimModProject.Shared;
using ValheimModProject.UI;

namespace ValheimModProject.Tabs
{
    /// <summary>
    /// Keeps no game data of its own beyond the current selections and spawner toggles. All reads
    /// and changes go through the plugin and window passed to the constructor.
    /// </summary>
    public sealed class MenuTabs
    {
        /// <summary>
        /// The selections persist between draws, so a chosen catalog entry or inventory stack keeps
        /// its card open from one draw to the next. oversized is shared by the item spawner and the
        /// inventory editor, so ticking it in one tab also ticks it in the other. The crosshair and
        /// tame flags belong only to their own spawner cards.
        /// </summary>
        readonly Plugin p; readonly MenuWindow ui; CatalogEntry itemSelection,creatureSelection,prefabSelection; ItemDrop.ItemData inventorySelection; bool autoEquip, oversized, creatureTame, creatureCrosshair, prefabCrosshair;
        /// <summary>
        /// Only stores its two collaborators; nothing is drawn until Render is called.
        /// </summary>
        public MenuTabs(Plugin plugin, MenuWindow window)
        {
            p = plugin;
            ui = window;
        }
        /// <summary>
        /// A null or whitespace query matches everything, and a null value is searched as empty
        /// text. The test is a case-insensitive ordinal substring search: Match("Iron sword",
        /// "SWO") is true, and Match(null, "a") is false.
        /// </summary>
        static bool Match(string value, string query) { return string.IsNullOrWhiteSpace(query) || (value ?? "").IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0; }
        /// <summary>
        /// Formats with up to three decimals, drops trailing zeros and uses the invariant culture,
        /// so 1.23456f becomes "1.235" and 2f becomes "2". The "." separator lets the weather tab
        /// parse the text back with CultureInfo.InvariantCulture on any system locale.
        /// </summary>
        static string N(float value) { return value.ToString("0.###", CultureInfo.InvariantCulture); }
        /// <summary>
        /// Produces "x, y, z" using N for each axis; used both for labels and for the copied
        /// coordinate text.
        /// </summary>
        static string Position(Vector3 point) { return N(point.x) + ", " + N(point.y) + ", " + N(point.z); }

        /// <summary>
        /// The tab strings must match the names passed to ui.Go elsewhere, such as "ITEMS",
        /// "INVENTORY", "POWERS" and "DEBUG". An unrecognised tab name falls through the switch and
        /// draws nothing.
        /// </summary>
        public void Render(string tab)
        {
            switch (tab)
            {
                case "HOME": Home(); break; case "PLAYER": PlayerTab(); break; case "ITEMS": ItemsTab(); break; case "INVENTORY": InventoryTab(); break;
                // COMBAT has no method of its own; it only shows a note and the option group
                // registered under "COMBAT".
                case "COMBAT": ui.Section("Combat"); ui.Note("Damage categories follow the attack's eitr cost and ranged flag. Unlimited ammo covers arrows, bolts and other equipped ammunition; keep at least one unit. Consumable effects still use their normal consumption route."); ui.Options("COMBAT"); break;
                case "SKILLS": SkillsTab(); break; case "POWERS": PowersTab(); break; case "CREATURES": CreaturesTab(); break; case "BUILDING": BuildingTab(); break; case "CRAFTING": CraftingTab(); break;
                case "WORLD": WorldTab(); break; case "WEATHER": WeatherTab(); break; case "MAP / TELEPORT": MapTab(); break; case "UTILITIES": UtilitiesTab(); break; case "DEBUG": DebugTab(); break; case "SETTINGS": SettingsTab(); break;
            }
        }
        void Home()
        {
            ui.Section("Your world, within reach");
            // ui.ToggleInstructions supplies the key instructions, so this note never hard-codes
            // the menu key.
            ui.Note(ui.ToggleInstructions + " Drag the title bar to move the window. Settings, favorites and bookmarks are stored locally.");
            ui.Space();
            ui.BeginCard();
            ui.Label("Valheim " + Core.RuntimeContext.GameVersion + "    •    Menu " + Plugin.Version);
            // The label reflects p.Runtime.CanMutate as read on this draw, so it updates as soon
            // as a world loads or unloads.
            ui.Label(p.Runtime.CanMutate ? "World actions available: local player / host" : "Load a local or self-hosted world to use game actions.");
            // The counts are read from the databases on every draw, so they change right after
            // REFRESH DATABASES without reopening the menu.
            ui.Label(p.Databases.Items.Count + " items   •   " + p.Databases.Creatures.Count + " creatures   •   " + p.Databases.Prefabs.Count + " registered prefabs");
            ui.Label(p.Databases.Pieces.Count + " pieces   •   " + p.Databases.Effects.Count + " status effects   •   " + p.State.Data.Bookmarks.Count + " bookmarks");
            ui.EndCard();
            ui.Space();
            GUILayout.BeginHorizontal();
            // Navigation buttons call ui.Go with the tab name; they change no game state and pass
            // no extra arguments.
            ui.Button("ITEM SPAWNER", delegate { ui.Go("ITEMS"); });
            ui.Button("INVENTORY EDITOR", delegate { ui.Go("INVENTORY"); });
            ui.Button("HEAL", p.Players.Heal, null, true);
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            ui.Button("REPAIR ALL", p.Items.RepairAll, null, true);
            // p.Databases.Refresh is passed as the action itself, with no tooltip and no fourth
            // argument.
            ui.Button("REFRESH DATABASES", p.Databases.Refresh);
            ui.Button("COMPATIBILITY", delegate { ui.Go("DEBUG"); });
            GUILayout.EndHorizontal();
            ui.Space();
            ui.Note("Game-changing actions use a local or self-hosted world. Remote client sessions expose database and compatibility information. Destructive actions ask for confirmation.");
            ui.Note("Build validation does not establish live-game compatibility. This release still needs a Unity 6 loader and in-game feature test. The DEBUG tab reports which patches and runtime databases are available.");
        }

        /// <summary>
        /// Player actions are the same service calls as on the home tab; the feature toggles are
        /// drawn by ui.Options for the "PLAYER" group.
        /// </summary>
        void PlayerTab()
        {
            ui.Section("Player");
            GUILayout.BeginHorizontal();
            ui.Button("HEAL", p.Players.Heal, null, true);
            ui.Button("REPAIR ALL", p.Items.RepairAll, null, true);
            ui.Button("STATUS EFFECTS", delegate { ui.Go("POWERS"); });
            GUILayout.EndHorizontal();
            ui.Note("Noclip enables flight and disables the player's rigidbody collisions. Turning it off returns to the position where it was enabled. Fly uses the game's movement keys, Jump to rise and Crouch to descend.");
            ui.Options("PLAYER");
            ui.Note("Automatic removal of all negative effects is unavailable: the runtime database has no reliable harmful/beneficial flag. The Powers tab lets you inspect and remove individual active effects.");
        }

        /// <summary>
        /// Draws a selection card for the chosen catalog entry above a paged, filtered list of all
        /// discovered items. Clicking a row goes through SelectItem, which also resets the card's
        /// input fields.
        /// </summary>
        void ItemsTab()
        {
            ui.Section("Item spawner");
            ui.Note("Discovered from the current ObjectDB. Each spawn uses its own ItemData instance. Expert quality may exceed the normal maximum; unsafe calculations are rejected.");
            string query = ui.Search("item.search");
            // The index picks the list source: 0 shows every item, 1 only favorites, 2 only recent
            // items.
            int show = ui.Dropdown("item.filter", "Show", "All items", "Favorites", "Recent items");
            // "All types" occupies index 0 and the distinct Kind values follow in sorted order, so
            // types[type] is the exact Kind to match whenever type is above zero.
            string[] types = new[] { "All types" }.Concat(p.Databases.Items.Select(delegate (CatalogEntry x) { return x.Kind; }).Distinct().OrderBy(delegate (string x) { return x; })).ToArray();
            int type = ui.Dropdown("item.type", "Type", types);
            // All three filters must pass: the search text, the Kind when a type is chosen, and
            // favorite or recent membership for the Show setting. type <= 0 treats both "All
            // types" and a negative index as no type filter.
            List<CatalogEntry> rows = p.Databases.Items.Where(delegate (CatalogEntry x) { return Match(x.Search, query) && (type <= 0 || x.Kind == types[type]) && (show == 0 ? true : show == 1 ? p.State.Data.Favorites.Contains(x.Id) : p.State.Data.Recent.Contains(x.Id)); }).ToList();
            // Recent rows are reordered by their position in the Recent list rather than by
            // catalog order. Every row here is already in Recent, so IndexOf never returns -1; if
            // Recent holds ids B, A, the list shows B then A.
            if (show == 2) rows = rows.OrderBy(delegate (CatalogEntry x) { return p.State.Data.Recent.IndexOf(x.Id); }).ToList();
            // A selection whose Prefab or Item has become null is dropped before the card is
            // drawn, so the card below can read data.m_shared without a null check.
            if (itemSelection != null && (itemSelection.Prefab == null || itemSelection.Item == null)) itemSelection = null;
            if (itemSelection != null)
            {
                // Copying the selection into a local means the button delegates keep acting on
                // this entry even if itemSelection changes before they run.
                CatalogEntry entity = itemSelection;
                ItemDrop.ItemData data = entity.Item;
                ui.BeginCard();
                GUILayout.BeginHorizontal();
                ui.Icon(entity.Icon, 54f);
                GUILayout.BeginVertical();
                ui.Label(entity.Name);
                ui.Note(entity.Id + "  •  " + entity.Kind);
                ui.Label("Weight " + N(data.m_shared.m_weight) + "  |  Max stack " + data.m_shared.m_maxStackSize + "  |  Vanilla max quality " + data.m_shared.m_maxQuality);
                GUILayout.EndVertical();
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                // The label is chosen from Favorites on this draw; p.State.Favorite receives the
                // id and the label flips on the next draw.
                ui.Button(p.State.Data.Favorites.Contains(entity.Id) ? "UNFAVORITE" : "FAVORITE", delegate { p.State.Favorite(entity.Id); });
                ui.Button("COPY PREFAB ID", delegate { GUIUtility.systemCopyBuffer = entity.Id; });
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                ui.Button("CLEAR SELECTION", delegate { itemSelection = null; });
                // Removes every copy of the id from Recent, saves the state, then clears the
                // selection so the card closes; the row also disappears under the Recent filter.
                if (p.State.Data.Recent.Contains(entity.Id)) ui.Button("REMOVE FROM RECENT", delegate { p.State.Data.Recent.RemoveAll(delegate (string id) { return id == entity.Id; }); p.State.Save(); itemSelection = null; });
                GUILayout.EndHorizontal();
                ui.Text("item.quantity", "Quantity", "1", 0f);
                GUILayout.BeginHorizontal();
                // Each preset button writes its own amount into the quantity field; the field is
                // only read when SPAWN ITEM is pressed.
                foreach (int amount in new[] { 1, 5, 10, 50, 100 }) ui.Button(amount.ToString(), delegate { ui.Set("item.quantity", amount); });
                // Caps the preset at 10000, the same upper bound SPAWN ITEM passes for quantity: a
                // maximum stack of 50 gives 50, and 20000 would give 10000.
                ui.Button("MAX STACK", delegate { ui.Set("item.quantity", Math.Min(10000, data.m_shared.m_maxStackSize)); });
                GUILayout.EndHorizontal();
                ui.Text("item.quality", "Quality", "1", 0f);
                // Writes straight into the shared Expert setting, so this toggle, the inventory
                // editor, the settings tab and the prefab browser all show one value.
                p.Settings.Expert.Value = ui.Toggle("Expert Mode", p.Settings.Expert.Value, "Custom quality maximum: " + p.Settings.ExpertMaximum.Value);
                // The warning appears only when the quality text parses as an integer above the
                // vanilla maximum: with a maximum of 4, typing 6 shows it, while 4 or non-numeric
                // text does not.
                int quality; if (int.TryParse(ui.Value("item.quality", ""), out quality) && quality > data.m_shared.m_maxQuality) ui.Note("Above vanilla maximum. Damage, durability, weight and scaling may change substantially. Expert limit: " + p.Settings.ExpertMaximum.Value + ".");
                oversized = ui.Toggle("Custom stack (may exceed normal maximum)", oversized, "Preserves this inventory instance. Vanilla merging, splitting or reloading may normalize oversized stacks.");
                ui.Text("item.variant", "Variant", "0", 0f);
                ui.Text("item.durability", "Durability (-1 = max)", "-1", 0f);
                autoEquip = ui.Toggle("Auto Equip when added to inventory", autoEquip);
                int destination = ui.Dropdown("item.destination", "Destination", "Add to Inventory", "Drop at Feet", "Spawn at Crosshair");
                // All fields are read at click time with the bounds given here. The variant bound
                // is the icon count minus one, kept at least 0, so an item with three icons allows
                // 0 to 2 and one with no icons allows only 0. The destination index is cast
                // directly, so the dropdown order must match ItemDestination's values.
                ui.Button("SPAWN ITEM", delegate { p.Items.Spawn(new SpawnItemRequest { Prefab = entity.Id, Quantity = ui.Integer("item.quantity", 1, 10000), Quality = ui.Integer("item.quality", 1, SafeValues.HardQualityMaximum), Variant = ui.Integer("item.variant", 0, Math.Max(0, data.m_shared.m_icons.Length - 1)), Durability = ui.Number("item.durability", -1f, SafeValues.MaximumStat), OversizedStack = oversized, Equip = autoEquip, Destination = (ItemDestination)destination }); }, null, true);
                // Replays the stored request object from the previous spawn, whatever item is
                // currently selected.
                if (p.Items.LastSpawn != null) ui.Button("SPAWN AGAIN", delegate { p.Items.Spawn(p.Items.LastSpawn); }, null, true);
                ui.EndCard();
                ui.Space();
            }
            // Twenty-four rows per page; the page position is kept by ui under the key
            // "item.page".
            foreach (CatalogEntry entity in ui.Page("item.page", rows, 24))
            {
                GUILayout.BeginHorizontal();
                ui.Icon(entity.Icon, 34f);
                // The button label shows the display name and prefab id, with the Kind in the
                // tooltip.
                ui.Button(entity.Name + "  /  " + entity.Id, delegate { SelectItem(entity); }, "Select item • " + entity.Kind);
                GUILayout.EndHorizontal();
            }
        }
        /// <summary>
        /// Sets the selection and resets quantity, quality, variant and durability to their
        /// defaults, so values typed for a previous item never carry over. CraftingTab also calls
        /// this before switching to the ITEMS tab.
        /// </summary>
        void SelectItem(CatalogEntry item)
        {
            itemSelection = item;
            ui.Set("item.quantity", 1);
            ui.Set("item.quality", 1);
            ui.Set("item.variant", 0);
            ui.Set("item.durability", -1);
        }

        /// <summary>
        /// Edits a chosen stack in the local player's inventory. The list below selects a stack
        /// through SelectInventory, which copies that stack's current values into the editor
        /// fields.
        /// </summary>
        void InventoryTab()
        {
            ui.Section("Inventory and item editor");
            // Without a loaded player nothing else is drawn, since every later step reads the
            // player's inventory.
            if (p.Runtime.Player == null) { ui.Note("Load a player to inspect inventory."); return; }
            Inventory inventory = p.Runtime.Player.GetInventory();
            // Clears a selection whose stack is no longer in the inventory, such as after a drop,
            // delete or consumption, so the card never edits a detached item.
            if (inventorySelection != null && !inventory.ContainsItem(inventorySelection)) inventorySelection = null;
            GUILayout.BeginHorizontal();
            ui.Button("REPAIR ALL", p.Items.RepairAll, null, true);
            ui.Button("CONSOLIDATE STACKS", p.Items.Consolidate, null, true);
            // Sorting rearranges the whole grid including hotbar slots, so it goes through the
            // confirmation dialog with this question.
            ui.Danger("SORT INVENTORY GRID", "Rearrange the complete inventory by name, including hotbar positions?", delegate { p.Items.SortGrid(); });
            GUILayout.EndHorizontal();
            if (inventorySelection != null)
            {
                // A local copy keeps the delegates bound to this stack even if the selection
                // changes later.
                ItemDrop.ItemData item = inventorySelection;
                ui.BeginCard();
                GUILayout.BeginHorizontal();
                ui.Icon(ItemService.Icon(item), 48f);
                ui.Label(DatabaseService.Localize(item.m_shared.m_name) + (item.m_equipped ? "  /  EQUIPPED" : ""));
                GUILayout.EndHorizontal();
                // m_dropPrefab can be null, in which case "Unavailable" is shown instead of a
                // prefab name.
                ui.Note("Prefab: " + (item.m_dropPrefab == null ? "Unavailable" : item.m_dropPrefab.name) + "  |  Vanilla quality maximum: " + item.m_shared.m_maxQuality);
                ui.Text("inv.stack", "Stack", item.m_stack.ToString(), 0f);
                ui.Text("inv.quality", "Quality", item.m_quality.ToString(), 0f);
                ui.Text("inv.durability", "Durability", N(item.m_durability), 0f);
                ui.Text("inv.variant", "Variant", item.m_variant.ToString(), 0f);
                p.Settings.Expert.Value = ui.Toggle("Expert Mode", p.Settings.Expert.Value);
                oversized = ui.Toggle("Custom oversized stack", oversized);
                // Reads the edited fields at click time. Durability here has a lower bound of 0,
                // unlike the spawner's -1 for maximum, and the variant bound follows the same
                // icon-count rule as the spawner.
                ui.Button("APPLY INSTANCE EDITS", delegate { p.Items.Edit(item, ui.Integer("inv.stack", 1, SafeValues.MaximumStack), ui.Integer("inv.quality", 1, SafeValues.HardQualityMaximum), ui.Number("inv.durability", 0f, SafeValues.MaximumStat), ui.Integer("inv.variant", 0, Math.Max(0, item.m_shared.m_icons.Length - 1)), oversized); }, null, true);
                GUILayout.BeginHorizontal();
                // Sets durability to the item's own maximum and calls ItemService.Changed on the
                // inventory. SelectInventory then runs again so the durability field shows the new
                // value instead of the old one.
                ui.Button("REPAIR", delegate { p.Runtime.RequirePlayer(); item.m_durability = item.GetMaxDurability(); ItemService.Changed(inventory); SelectInventory(item); }, null, true);
                ui.Button("DUPLICATE", delegate { p.Items.Duplicate(item); }, null, true);
                // The label and action follow m_equipped as read on this draw. When EquipItem
                // returns false, the delegate throws with a readable message instead of doing
                // nothing.
                ui.Button(item.m_equipped ? "UNEQUIP" : "EQUIP", delegate { Player player = p.Runtime.RequirePlayer(); if (item.m_equipped) player.UnequipItem(item, false); else if (!player.EquipItem(item, false)) throw new InvalidOperationException("The game cannot equip that item now."); }, null, true);
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                ui.Button("DROP", delegate { p.Items.Drop(item); }, null, true);
                // The question names the localized item so the dialog shows which stack will be
                // removed.
                ui.Danger("DELETE", "Delete the entire selected stack of " + DatabaseService.Localize(item.m_shared.m_name) + "?", delegate { p.Items.Delete(item); });
                GUILayout.EndHorizontal();
                ui.Space();
                ui.Label("PER-INSTANCE STAT OVERRIDES");
                ui.Note("Blank restores normal calculations. Damage is a multiplier; other values override the named statistic. These values travel in the item's custom data and require this mod to take effect. Source shared data is never changed.");
                // This list must stay identical to the one in SelectInventory, or a field would be
                // drawn but never filled when a stack is selected.
                foreach (string name in new[] { "Damage", "Armor", "Block", "Parry", "Knockback", "Backstab", "Weight", "Durability" })
                {
                    GUILayout.BeginHorizontal();
                    // Each field key is "inv.stat." plus the stat name; only Damage gets a
                    // different label, since it is a multiplier.
                    ui.Text("inv.stat." + name, name == "Damage" ? "Damage multiplier" : name, "", 145f);
                    // Passes the raw text to SetStat, so an empty field goes through as an empty
                    // string, which the note above describes as restoring normal calculations.
                    ui.Button("SET", delegate { p.Items.SetStat(item, name, ui.Value("inv.stat." + name, "")); }, null, true);
                    GUILayout.EndHorizontal();
                }
                ui.EndCard();
                ui.Space();
            }
            string query = ui.Search("inv.search");
            int sort = ui.Dropdown("inv.sort", "Sort list", "Name", "Type", "Quality", "Stack");
            // The search covers the localized name, the drop prefab name when present and the item
            // type enum text, so "sword", a prefab id or a type name all match.
            IEnumerable<ItemDrop.ItemData> rows = inventory.GetAllItems().Where(delegate (ItemDrop.ItemData x) { return Match(DatabaseService.Localize(x.m_shared.m_name) + " " + (x.m_dropPrefab == null ? "" : x.m_dropPrefab.name) + " " + x.m_shared.m_itemType, query); });
            // Sort 3 is stack size and sort 2 is quality, both largest first; sort 1 orders by
            // item type and any other value by localized name, both ascending.
            rows = sort == 3 ? rows.OrderByDescending(delegate (ItemDrop.ItemData x) { return x.m_stack; }) : sort == 2 ? rows.OrderByDescending(delegate (ItemDrop.ItemData x) { return x.m_quality; }) : sort == 1 ? rows.OrderBy(delegate (ItemDrop.ItemData x) { return x.m_shared.m_itemType; }) : rows.OrderBy(delegate (ItemDrop.ItemData x) { return DatabaseService.Localize(x.m_shared.m_name); });
            // ToList takes a snapshot before paging, so the list reflects the inventory as it was
            // when this draw started.
            foreach (ItemDrop.ItemData item in ui.Page("inv.page", rows.ToList(), 20))
            {
                GUILayout.BeginHorizontal(); ui.Icon(ItemService.Icon(item), 34f);
                // The row shows stack size, quality and an equipped marker; clicking it loads that
                // stack into the editor above.
                ui.Button(DatabaseService.Localize(item.m_shared.m_name) + "   ×" + item.m_stack + "   Q" + item.m_quality + (item.m_equipped ? "   [equipped]" : ""), delegate { SelectInventory(item); });
                GUILayout.EndHorizontal();
            }
        }
        /// <summary>
        /// Copies the stack's current values into the editor fields. Each stat field gets its
        /// override formatted by N when ItemService.TryStat finds one, and an empty string
        /// otherwise, so a blank field means no override.
        /// </summary>
        void SelectInventory(ItemDrop.ItemData item)
        {
            inventorySelection = item;
            ui.Set("inv.stack", item.m_stack);
            ui.Set("inv.quality", item.m_quality);
            ui.Set("inv.durability", item.m_durability);
            ui.Set("inv.variant", item.m_variant);
            foreach (string name in new[] { "Damage", "Armor", "Block", "Parry", "Knockback", "Backstab", "Weight", "Durability" })
            {
                float value; ui.Set("inv.stat." + name, ItemService.TryStat(item, name, out value) ? N(value) : "");
            }
        }

        /// <summary>
        /// Groups teleports, map tools, bookmarks and location search, and needs a loaded player
        /// for all of them. The location search returns early, so anything added after it only
        /// draws once a query is entered.
        /// </summary>
        void MapTab()
        {
            ui.Section("Map and teleport");
            if (p.Runtime.Player == null) { ui.Note("Load a player to use map tools and world bookmarks."); return; }
            Player player = p.Runtime.Player;
            // Read from the player's transform on every draw, so the label follows the player
            // live.
            ui.Label("Coordinates: " + Position(player.transform.position));
            GUILayout.BeginHorizontal();
            ui.Button("COPY COORDINATES", delegate { GUIUtility.systemCopyBuffer = Position(player.transform.position); });
            // p.Runtime.RequirePlayer() runs before the map check; when Minimap.instance is null,
            // the delegate throws a message rather than calling ExploreAll.
            ui.Button("REVEAL MAP", delegate { p.Runtime.RequirePlayer(); if (Minimap.instance == null) throw new InvalidOperationException("Map is unavailable."); Minimap.instance.ExploreAll(); }, null, true);
            ui.Danger("RESET MAP", "Reset the current character's map exploration? Pins are preserved. This action cannot be undone here.", delegate { p.Runtime.RequirePlayer(); if (Minimap.instance == null) throw new InvalidOperationException("Map is unavailable."); Minimap.instance.Reset(); });
            GUILayout.EndHorizontal();
            // These fields take the player's position as their defaults; USE CURRENT XYZ below
            // overwrites them with the latest position on demand.
            ui.Text("teleport.x", "X", N(player.transform.position.x), 0f);
            ui.Text("teleport.y", "Y", N(player.transform.position.y), 0f);
            ui.Text("teleport.z", "Z", N(player.transform.position.z), 0f);
            GUILayout.BeginHorizontal();
            ui.Button("USE CURRENT XYZ", delegate { ui.Set("teleport.x", N(player.transform.position.x)); ui.Set("teleport.y", N(player.transform.position.y)); ui.Set("teleport.z", N(player.transform.position.z)); });
            // Each axis is read with bounds of -100000 and 100000 when the confirmed action runs,
            // not when the dialog opens.
            ui.Danger("TELEPORT TO XYZ", "Teleport to the entered coordinates? Ensure the height is suitable for your destination.", delegate { p.World.Teleport(new Vector3(ui.Number("teleport.x", -100000f, 100000f), ui.Number("teleport.y", -100000f, 100000f), ui.Number("teleport.z", -100000f, 100000f))); });
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            // Aims from the player with a 100 m reach; ItemService.Aim supplies the target point
            // and p.World.Teleport moves the player there.
            ui.Danger("TELEPORT TO CROSSHAIR", "Teleport to a solid surface under the crosshair within 100m?", delegate { p.World.Teleport(ItemService.Aim(p.Runtime.RequirePlayer(), 100f)); });
            // Sets p.World.SelectMapDestination, closes the menu and opens the large map so the
            // next map click can supply a destination. The pending point is then read back through
            // HasMapDestination and PendingMapDestination below.
            ui.Button("SELECT ON MAP", delegate { p.Runtime.RequirePlayer(); if (Minimap.instance == null) throw new InvalidOperationException("Map is unavailable."); p.World.SelectMapDestination = true; ui.Close(); Minimap.instance.SetMapMode(Minimap.MapMode.Large); p.Runtime.Notify("Middle-click the map to select a destination. Reopen the menu to cancel."); }, null, true);
            GUILayout.EndHorizontal();
            // Shown only while selection mode is active; clearing the flag is all the cancel does.
            if (p.World.SelectMapDestination) ui.Button("CANCEL MAP SELECTION", delegate { p.World.SelectMapDestination = false; }, null, true);
            if (p.World.HasMapDestination)
            {
                ui.Label("Selected map destination: " + Position(p.World.PendingMapDestination));
                // HasMapDestination is cleared only after Teleport returns, so if the teleport
                // throws, the pending point stays available to confirm again.
                ui.Danger("CONFIRM MAP TELEPORT", "Teleport to the selected map point? Height is estimated from the world generator, with a small clearance above terrain.", delegate { p.World.Teleport(p.World.PendingMapDestination); p.World.HasMapDestination = false; });
            }
            ui.Space();
            ui.Text("bookmark.name", "Bookmark / pin name", "My location", 0f);
            GUILayout.BeginHorizontal();
            // The bookmark and the pin both use the same name field; an empty field is passed as
            // an empty string.
            ui.Button("SAVE BOOKMARK", delegate { p.World.Bookmark(ui.Value("bookmark.name", "")); }, null, true);
            ui.Button("ADD MAP PIN", delegate { p.World.AddPin(ui.Value("bookmark.name", "")); }, null, true);
            GUILayout.EndHorizontal();
            string search = ui.Search("bookmark.search");
            // When no world is loaded the id is 0, so only bookmarks saved with world id 0 would
            // be listed.
            long world = ZNet.World == null ? 0L : ZNet.World.m_uid;
            // Bookmarks from other worlds are hidden by comparing each stored World id with the
            // current world's uid. The rest are filtered by name plus biome and sorted by name.
            List<Bookmark> rows = p.State.Data.Bookmarks.Where(delegate (Bookmark x) { return x.World == world && Match(x.Name + " " + x.Biome, search); }).OrderBy(delegate (Bookmark x) { return x.Name; }).ToList();
            ui.Note("Bookmarks are stored locally and separated by world. Names and coordinates are dynamic; there is no fixed bookmark count.");
            foreach (Bookmark bookmark in ui.Page("bookmark.page", rows, 10))
            {
                ui.BeginCard();
                ui.Label(bookmark.Name + "  /  " + bookmark.Biome);
                ui.Note(Position(new Vector3(bookmark.X, bookmark.Y, bookmark.Z)));
                GUILayout.BeginHorizontal();
                ui.Danger("TELEPORT", "Teleport to bookmark “" + bookmark.Name + "”?", delegate { p.World.Teleport(bookmark); });
                // Reuses the bookmark name field as the new name. A blank field throws, and longer
                // names are cut to 120 characters before saving: a 150-character entry keeps its
                // first 120.
                ui.Button("RENAME", delegate { string value = ui.Value("bookmark.name", ""); if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("Enter the new name in the bookmark field."); bookmark.Name = value.Substring(0, Math.Min(value.Length, 120)); p.State.Save(); }, null, true);
                // Removes this exact bookmark object from the list and saves the state at once.
                ui.Danger("DELETE", "Delete this bookmark from the local menu data?", delegate { p.State.Data.Bookmarks.Remove(bookmark); p.State.Save(); });
                GUILayout.EndHorizontal(); ui.EndCard();
            }
            ui.Space();
            ui.Label("GENERATED LOCATION SEARCH");
            string query = ui.Search("location.search");
            ui.Note("Search the current world's generated location names for traders, bosses, dungeons and other locations. This view does not force additional world generation.");
            // Needs a loaded ZoneSystem and at least two characters of query. The return ends
            // MapTab, so nothing after this point draws until both hold.
            if (ZoneSystem.instance == null || query.Length < 2) { ui.Note("Enter at least two characters."); return; }
            // Keeps generated locations whose prefab name matches and sorts them nearest first by
            // squared distance. That gives the same order as true distance without a square root
            // for each entry.
            var locations = ZoneSystem.instance.GetLocationList().Where(delegate (ZoneSystem.LocationInstance x) { return x.m_location != null && Match(x.m_location.m_prefabName, query); }).OrderBy(delegate (ZoneSystem.LocationInstance x) { return (x.m_position - player.transform.position).sqrMagnitude; }).ToList();
            foreach (var locationRow in ui.Page("location.page", locations, 10))
            {
                // Distance is shown in whole metres, so 12.6 m reads as "13m".
                ui.Label(locationRow.m_location.m_prefabName + "  /  " + Position(locationRow.m_position) + "  /  " + Vector3.Distance(locationRow.m_position, player.transform.position).ToString("0") + "m");
                GUILayout.BeginHorizontal();
                // The pin uses Minimap.PinType.Icon0 and the location's prefab name as its label.
                ui.Button("PIN LOCATION", delegate { p.Runtime.RequirePlayer(); Minimap.instance.AddPin(locationRow.m_position, Minimap.PinType.Icon0, locationRow.m_location.m_prefabName, true, false); }, null, true);
                // Adds 3 units on the Y axis to the stored position, so the player arrives above
                // the location's position rather than at it.
                ui.Danger("TELEPORT NEAR LOCATION", "Teleport just above this generated location's position? Some locations have underground entrances or special hazards.", delegate { p.World.Teleport(locationRow.m_position + Vector3.up * 3f); });
                GUILayout.EndHorizontal();
            }
        }
        /// <summary>
        /// Controls time of day, time scale, forced weather and wind. It returns early when
        /// EnvMan.instance is missing, since every control reads the environment manager.
        /// </summary>
        void WeatherTab()
        {
            ui.Section("Weather and time");
            if (EnvMan.instance == null) { ui.Note("Load a world to access its environment system."); return; }
            // Hours are the day fraction times 24: a fraction of 0.5 shows 12 hours, and 0.25
            // shows 6.
            ui.Label("Current day " + EnvMan.instance.GetDay() + "  /  " + N(EnvMan.instance.GetDayFraction() * 24f) + " hours");
            ui.Text("time.fraction", "Day fraction (0–1)", N(EnvMan.instance.GetDayFraction()), 0f);
            float currentFraction;
            // Parses with the invariant culture to match N's output. Text that does not parse
            // falls back to 0.5, which only positions the slider and leaves the field text as
            // typed.
            if (!float.TryParse(ui.Value("time.fraction", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out currentFraction)) currentFraction = 0.5f;
            float sliderFraction = GUILayout.HorizontalSlider(currentFraction, 0f, 1f);
            // The field is rewritten only when the slider actually moved, so typing "0.123456" or
            // unparseable text is not replaced by the formatted slider value on every draw.
            if (sliderFraction != currentFraction) ui.Set("time.fraction", N(sliderFraction));
            ui.Button("SET TIME OF DAY", delegate { p.World.SetTime(ui.Number("time.fraction", 0f, 1f)); }, null, true);
            GUILayout.BeginHorizontal();
            // Preset fractions map to hours by times 24: dawn 0.15 is 3.6 h, morning 0.25 is 6 h,
            // noon 12 h, evening 0.75 is 18 h and midnight 0 is 0 h.
            ui.Button("DAWN", delegate { p.World.SetTime(0.15f); }, null, true);
            ui.Button("MORNING", delegate { p.World.SetTime(0.25f); }, null, true);
            ui.Button("NOON", delegate { p.World.SetTime(0.5f); }, null, true);
            ui.Button("EVENING", delegate { p.World.SetTime(0.75f); }, null, true);
            ui.Button("MIDNIGHT", delegate { p.World.SetTime(0); }, null, true);
            GUILayout.EndHorizontal();
            ui.Text("time.scale", "Time scale", "1", 0f);
            // The scale field is read with bounds of 0 to 5, and PAUSE is simply a scale of 0.
            // NEXT DAY goes through a confirmation dialog because it advances the host's clock.
            GUILayout.BeginHorizontal(); ui.Button("SET SCALE", delegate { p.World.TimeScale(ui.Number("time.scale", 0f, 5f)); }, null, true); ui.Button("PAUSE", delegate { p.World.TimeScale(0f); }, null, true); ui.Button("RESET TIME", p.World.ResetTime, null, true); ui.Danger("NEXT DAY", "Advance the host's world clock to the next morning?", p.World.NextDay); GUILayout.EndHorizontal();
            ui.Space();
            string query = ui.Search("weather.search");
            int filter = ui.Dropdown("weather.filter", "Environment group", "All", "Clear / dry", "Rain / wet", "Snow / freezing", "Storm / strong wind");
            // Group rules: dry means neither wet nor freezing, rain means wet but not freezing,
            // snow means freezing whether wet or not, and storm means m_windMax of at least 0.7.
            // An environment can fall into more than one group, such as a freezing one with strong
            // wind.
            var environments = EnvMan.instance.m_environments.Where(delegate (EnvSetup x) { if (x == null || !Match(x.m_name, query)) return false; if (filter == 0) return true; if (filter == 1 && !x.m_isWet && !x.m_isFreezing) return true; if (filter == 2 && x.m_isWet && !x.m_isFreezing) return true; if (filter == 3 && x.m_isFreezing) return true; return filter == 4 && x.m_windMax >= .7f; }).ToList();
            // The dropdown index points into the list as filtered on this draw, so changing the
            // search or group changes which environment a given index names.
            int environment = ui.Dropdown("weather.environment", "Discovered environment", environments.Select(delegate (EnvSetup x) { return x.m_name; }).ToArray());
            // FORCE ENVIRONMENT appears only with a valid index and passes the environment's name
            // to SetWeather.
            GUILayout.BeginHorizontal(); if (environment >= 0) ui.Button("FORCE ENVIRONMENT", delegate { p.World.SetWeather(environments[environment].m_name); }, null, true); ui.Button("RESET WEATHER", p.World.ResetWeather, null, true); GUILayout.EndHorizontal();
            ui.Note("Environment groups use each runtime environment's wet, freezing and wind properties. Select the exact environment before applying it.");
            ui.Text("wind.angle", "Wind direction (degrees)", "0", 0f);
            ui.Text("wind.strength", "Wind strength (0–1)", "1", 0f);
            GUILayout.BeginHorizontal();
            // Angle is read with bounds of 0 to 360 degrees and strength with bounds of 0 to 1.
            ui.Button("SET WIND", delegate { p.World.SetWind(ui.Number("wind.angle", 0f, 360f), ui.Number("wind.strength", 0f, 1f)); }, null, true);
            ui.Button("CALM", delegate { p.World.SetWind(0f, 0f); }, null, true);
            // MEDIUM and STRONG keep the angle from the field and fix strength at 0.5 or 1.
            ui.Button("MEDIUM", delegate { p.World.SetWind(ui.Number("wind.angle", 0f, 360f), .5f); }, null, true);
            ui.Button("STRONG", delegate { p.World.SetWind(ui.Number("wind.angle", 0f, 360f), 1f); }, null, true);
            // Turns the FavorableWind setting off before resetting, so the favorable-wind feature
            // does not keep steering the wind after the reset.
            ui.Button("RESET WIND", delegate { p.Settings.Set("FavorableWind", false); p.World.ResetWind(); }, null, true);
            GUILayout.EndHorizontal();
            // Flips the current FavorableWind setting rather than setting it, so a second click
            // turns it back off.
            ui.Button("FAVORABLE SAILING WIND", delegate { p.Settings.Set("FavorableWind", !p.Settings.On("FavorableWind")); }, null, true);
        }

        /// <summary>
        /// Nearby actions all take the shared "Radius" setting read at click time, so changing the
        /// radius takes effect on the next click.
        /// </summary>
        void UtilitiesTab()
        {
            ui.Section("Utilities and visuals");
            ui.Note("Nearby operations use locally owned, loaded objects. Production multipliers restore original component values when the objects leave range or a feature is reset.");
            GUILayout.BeginHorizontal();
            ui.Button("INSTANT TAME", delegate { p.World.Tame(p.Settings.Get("Radius")); }, null, true);
            ui.Danger("INSTANT CROP GROWTH", "Grow all owned nearby plants that expose a grown prefab?", delegate { p.World.GrowCrops(p.Settings.Get("Radius")); });
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            ui.Button("REFILL FIRES / TORCHES", delegate { p.World.RefillFires(p.Settings.Get("Radius")); }, null, true);
            // The second argument selects the operation: false refills fuel here, and true on the
            // next button adds to existing production queues.
            ui.Button("REFILL SMELTER / KILN FUEL", delegate { p.World.RefillSmelters(p.Settings.Get("Radius"), false); }, null, true);
            GUILayout.EndHorizontal();
            ui.Button("REFILL EXISTING PRODUCTION QUEUES", delegate { p.World.RefillSmelters(p.Settings.Get("Radius"), true); }, "Adds more of the existing queued ore. Empty machines are left empty because no input recipe has been selected.", true);
            GUILayout.BeginHorizontal();
            // The boolean chooses the target: false repairs structures and true repairs boats.
            ui.Button("REPAIR STRUCTURES", delegate { p.World.Repair(p.Settings.Get("Radius"), false); }, null, true);
            ui.Button("REPAIR BOATS", delegate { p.World.Repair(p.Settings.Get("Radius"), true); }, null, true);
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            ui.Button("TOGGLE FREECAM", p.World.Freecam, null, true);
            ui.Button("TOGGLE HUD", p.World.HudToggle, null, true);
            GUILayout.EndHorizontal();
            // Writes the shared ShowOverlay setting, the same value the settings tab toggles.
            p.Settings.ShowOverlay.Value = ui.Toggle("Show information overlay", p.Settings.ShowOverlay.Value);
            ui.Space();
            ui.EspColorControl();
            ui.Space();
            ui.Options("UTILITIES");
            ui.Note("Plant Anywhere keeps nearby owned plants healthy. Use Building placement overrides as needed to place them. Taming speed preserves existing taming progress. Breeding speed shortens pregnancy time; it does not ignore feeding or population checks.");
            ui.Note("Boat speed affects the locally controlled boat's sail force. Favorable wind updates while sailing. ESP uses the current loaded scene, shows names and distances, and refreshes every two seconds.");
        }

        /// <summary>
        /// Edits every skill at once or one card at a time. Levels are read through
        /// p.Players.SkillLevel on each draw, so the cards show the current values.
        /// </summary>
        void SkillsTab()
        {
            ui.Section("Skills");
            ui.Options("SKILLS");
            ui.Text("skill.exact", "Exact level", "100", 0f);
            // SET ALL reads the exact-level field with bounds of 0 to 100; RESET ALL passes 0 and
            // asks first because it affects every skill.
            GUILayout.BeginHorizontal(); ui.Danger("SET ALL", "Set every discovered skill to the exact level entered above? This changes your current character through the running game.", delegate { p.Players.SetAllSkills(ui.Number("skill.exact", 0f, 100f)); }); ui.Danger("RESET ALL", "Reset all discovered skills to level zero?", delegate { p.Players.SetAllSkills(0f); }); GUILayout.EndHorizontal();
            string query = ui.Search("skill.search");
            // Each skill is searched by its enum name plus the localized "$skill_" token built
            // from the lowercase enum name, so a skill named Swords is looked up as
            // "$skill_swords".
            foreach (var skill in ui.Page("skill.page", p.Databases.Skills().Where(delegate (Skills.SkillDef x) { return Match(x.m_skill.ToString() + " " + DatabaseService.Localize("$skill_" + x.m_skill.ToString().ToLowerInvariant()), query); }).ToList(), 12))
            {
                // The level is formatted to at most two decimals, so 37.5 shows as "37.5".
                var type = skill.m_skill; ui.BeginCard(); GUILayout.BeginHorizontal(); ui.Icon(skill.m_icon, 34f); ui.Label(DatabaseService.Localize("$skill_" + type.ToString().ToLowerInvariant()) + "    " + p.Players.SkillLevel(type).ToString("0.##")); GUILayout.EndHorizontal();
                // Each step button reads the level at click time and adds its change: a level of
                // 37.5 with +5 asks SetSkill for 42.5, and with -10 for 27.5.
                GUILayout.BeginHorizontal(); foreach (int change in new[] { -10, -5, -1, 1, 5, 10 }) ui.Button((change > 0 ? "+" : "") + change, delegate { p.Players.SetSkill(type, p.Players.SkillLevel(type) + change); }, null, true); GUILayout.EndHorizontal();
                // EXACT shares the same field as SET ALL, so one typed value serves both buttons.
                GUILayout.BeginHorizontal(); ui.Button("EXACT", delegate { p.Players.SetSkill(type, ui.Number("skill.exact", 0f, 100f)); }, null, true); ui.Button("MAX", delegate { p.Players.SetSkill(type, 100f); }, null, true); ui.Danger("RESET", "Reset " + type + " to zero?", delegate { p.Players.SetSkill(type, 0f); }); GUILayout.EndHorizontal(); ui.EndCard();
            }
        }

        /// <summary>
        /// Shows the selected guardian power, lists discovered powers to choose from, and lists
        /// status effects that can be applied or removed. The effect list switches between the
        /// registered database and the player's active effects.
        /// </summary>
        void PowersTab()
        {
            ui.Section("Powers and status effects");
            ui.Options("POWERS");
            // Shown only with a loaded player, since it reads the player's power name and
            // remaining cooldown.
            if (p.Runtime.Player != null) ui.Label("Selected power: " + p.Runtime.Player.GetGuardianPowerName() + "    Cooldown: " + N(p.Runtime.Player.m_guardianPowerCooldown) + "s");
            // When StartGuardianPower returns false, the delegate throws with a readable message.
            // RESET COOLDOWN writes 0 straight into m_guardianPowerCooldown.
            GUILayout.BeginHorizontal(); ui.Button("ACTIVATE POWER", delegate { if (!p.Runtime.RequirePlayer().StartGuardianPower()) throw new InvalidOperationException("The game cannot activate your current power now."); }, null, true); ui.Button("RESET COOLDOWN", delegate { p.Runtime.RequirePlayer().m_guardianPowerCooldown = 0f; }, null, true); GUILayout.EndHorizontal();
            // Powers are selected by the status effect's object name, and the cooldown is
            // deliberately left as is, as the notification says.
            if (p.Databases.Powers.Count == 0) ui.Note("No guardian stands are loaded yet. Refresh near a guardian stone. Any registered status effect can still be inspected below.");
            else { int power = ui.Dropdown("power.choice", "Discovered power", p.Databases.Powers.Select(delegate (StatusEffect x) { return DatabaseService.Localize(x.m_name) + " / " + x.name; }).ToArray()); if (power >= 0) { StatusEffect chosen = p.Databases.Powers[power]; ui.Button("SELECT POWER", delegate { p.Runtime.RequirePlayer().SetGuardianPower(chosen.name); p.Runtime.Notify("Selected " + chosen.name + ". Cooldown is unchanged; use Reset Cooldown if desired."); }, null, true); } }
            ui.Space();
            string query = ui.Search("effect.search"); int view = ui.Dropdown("effect.view", "View", "Registered effects", "Active effects");
            // The active view copies the player's current effects into a new list, or uses an
            // empty list without a player; the registered view uses the database list as is.
            List<StatusEffect> rows = view == 1 ? (p.Runtime.Player == null ? new List<StatusEffect>() : p.Runtime.Player.GetSEMan().GetStatusEffects().ToList()) : p.Databases.Effects;
            // Null entries are skipped before matching; the search covers both the object name and
            // the localized display name.
            foreach (StatusEffect effect in ui.Page("effect.page", rows.Where(delegate (StatusEffect x) { return x != null && Match(x.name + " " + DatabaseService.Localize(x.m_name), query); }).ToList(), 12))
            {
                // The time column is the remaining time for active effects and the configured
                // m_ttl for registered ones.
                GUILayout.BeginHorizontal(); ui.Icon(effect.m_icon, 34f); ui.Label(DatabaseService.Localize(effect.m_name) + "  /  " + effect.name + "  /  " + N(view == 1 ? effect.GetRemaningTime() : effect.m_ttl) + "s");
                // The view decides the action: REMOVE removes by NameHash, and APPLY adds by
                // NameHash and throws a message when AddStatusEffect returns null.
                ui.Button(view == 1 ? "REMOVE" : "APPLY", delegate { SEMan manager = p.Runtime.RequirePlayer().GetSEMan(); if (view == 1) manager.RemoveStatusEffect(effect.NameHash()); else if (manager.AddStatusEffect(effect.NameHash(), true, 0, 0f, -1) == null) throw new InvalidOperationException("The game refused this effect for the current player."); }, null, true); GUILayout.EndHorizontal();
            }
            // Removes every active effect in one call after confirmation, with no filtering by
            // kind.
            ui.Danger("CLEAR ACTIVE EFFECTS", "Remove all active effects, including beneficial food-independent buffs?", delegate { p.Runtime.RequirePlayer().GetSEMan().RemoveAllStatusEffects(); });
        }

        /// <summary>
        /// Builds the multi-line report shown on the DEBUG tab and copied to the clipboard. Each
        /// subsystem line reads OK when its condition holds, WAITING FOR WORLD when it fails with
        /// no player loaded, and ERROR when it fails with a player present.
        /// </summary>
        string Compatibility()
        {
            string jotunn = "Not loaded (not required)";
            // Scans every loaded assembly for one named Jotunn, ignoring case, and records its
            // version; if more than one matched, the last one scanned would win.
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) if (assembly.GetName().Name.Equals("Jotunn", StringComparison.OrdinalIgnoreCase)) jotunn = assembly.GetName().Version.ToString();
            // For example, the Weather line reads ERROR only when a player exists but
            // EnvMan.instance is null; before a player loads, the same check reads WAITING FOR
            // WORLD.
            Func<bool, string> state = delegate (bool condition) { return condition ? "OK" : p.Runtime.Player == null ? "WAITING FOR WORLD" : "ERROR"; };
            // Patch registration shows how many PatchStatus values are exactly "OK" out of the
            // total, such as 11/12, followed by every patch with its status, sorted by key.
            return "Valheim Mod Menu compatibility\nGame Version: " + Core.RuntimeContext.GameVersion + "\nPlugin Version: " + Plugin.Version + "\nBepInEx Version: " + typeof(BepInEx.BaseUnityPlugin).Assembly.GetName().Version + "\nJotunn Version: " + jotunn + "\nUnity: " + Application.unityVersion + "\nItem Database: " + state(ObjectDB.instance != null && p.Databases.Items.Count > 0) + "\nCreature Database: " + state(ZNetScene.instance != null && p.Databases.Creatures.Count > 0) + "\nSkills: " + state(p.Runtime.Player != null && p.Databases.Skills().Any()) + "\nWorld: " + state(ZoneSystem.instance != null) + "\nWeather: " + state(EnvMan.instance != null) + "\nMap: " + state(Minimap.instance != null) + "\nBuilding: " + state(p.Databases.Pieces.Count > 0) + "\nMutation access: " + (p.Runtime.CanMutate ? "Local / host" : "Unavailable") + "\nPatch registration: " + p.Runtime.PatchStatus.Count(delegate (KeyValuePair<string, string> x) { return x.Value == "OK"; }) + "/" + p.Runtime.PatchStatus.Count + "\n" + string.Join("\n", p.Runtime.PatchStatus.OrderBy(delegate (KeyValuePair<string, string> x) { return x.Key; }).Select(delegate (KeyValuePair<string, string> x) { return x.Key + ": " + x.Value; }).ToArray());
        }
        /// <summary>
        /// Combines the compatibility report, local database dumps and the expert prefab browser on
        /// one tab.
        /// </summary>
        void DebugTab()
        {
            ui.Section("Compatibility and local diagnostics");
            // The copy button builds a fresh report when clicked, so the copied text matches the
            // state at that moment.
            GUILayout.BeginHorizontal(); ui.Button("COPY COMPATIBILITY REPORT", delegate { GUIUtility.systemCopyBuffer = Compatibility(); }); ui.Button("REFRESH DATABASES", p.Databases.Refresh); GUILayout.EndHorizontal();
            // The report is rebuilt on every draw, so its lines change as soon as a database,
            // world or player becomes available.
            ui.Note(Compatibility());
            ui.Space();
            // The chosen dump name string is passed unchanged to p.World.Dump, so these labels
            // must match the names Dump accepts.
            string[] dumps = { "Items", "Creatures", "Prefabs", "Skills", "Status Effects", "Build Pieces", "Environments", "Events", "Locations" }; int index = ui.Dropdown("dump.kind", "Local database dump", dumps);
            if (index >= 0) ui.Button("SAVE LOCAL DUMP", delegate { p.World.Dump(dumps[index]); });
            ui.Space();
            // The prefab browser is drawn only here, below the diagnostics.
            PrefabBrowser();
        }
        /// <summary>
        /// Settings changes write straight into p.Settings; SAVE SETTINGS and SET QUALITY LIMIT
        /// call Save explicitly.
        /// </summary>
        void SettingsTab()
        {
            ui.Section("Settings");
            ui.Note("UI scale adapts to the current resolution. Position is remembered as a fraction of available screen space.");
            ui.ScaleControl();
            ui.Label("Menu key: " + p.Settings.ToggleKey.Value);
            // Passes ui.BeginKeyCapture as the action; the new key then appears in the label
            // above.
            ui.Button("SET MENU KEY", ui.BeginKeyCapture);
            ui.Note(ui.ToggleInstructions + " Release between presses. Escape also closes the menu or cancels a dialog.");
            p.Settings.Expert.Value = ui.Toggle("Expert Mode: allow quality above vanilla limits", p.Settings.Expert.Value);
            ui.Text("settings.max", "Expert quality limit", p.Settings.ExpertMaximum.Value.ToString(), 0f);
            // Reads the limit with bounds of 1 to 100000 and saves the settings at once, so the
            // new limit persists without pressing SAVE SETTINGS.
            ui.Button("SET QUALITY LIMIT", delegate { p.Settings.ExpertMaximum.Value = ui.Integer("settings.max", 1, SafeValues.HardQualityMaximum); p.Settings.Save(); });
            p.Settings.ShowOverlay.Value = ui.Toggle("Show FPS / coordinates / biome / time / entity count", p.Settings.ShowOverlay.Value);
            ui.Space();
            ui.EspColorControl();
            ui.Space();
            ui.Button("SAVE SETTINGS", p.Settings.Save);
            // Runs in order: ResetFeatures on the settings, then Restore on the player service,
            // then Restore on the world service.
            ui.Danger("RESET FEATURE SETTINGS", "Turn off all feature toggles and restore numeric feature defaults? Favorites and bookmarks remain.", delegate { p.Settings.ResetFeatures(); p.Players.Restore(); p.World.Restore(); });
            ui.Space();
            ui.Note("Operational limits: 50 spawns per action; 1000 creature levels; 10000 spawned item units per action; 100000 units per edited stack; 5000 tracked spawned objects per session. ESP scans every two seconds and displays at most 150 labels. Item statistics are checked for overflow and non-finite results.");
            ui.Note("Current limitations: host authority is required for mutations; remote server administration is not implemented; automatic harmful-effect classification is unavailable; undo tracks only objects from this session and cannot delete unloaded objects. Production multipliers act on nearby owned objects. Live Unity 6 validation remains separate from compilation and offline checks.");
        }

        /// <summary>
        /// Spawns the selected creature and lists the catalog filtered by search and kind. Nearby
        /// creature tools are appended at the end.
        /// </summary>
        void CreaturesTab()
        {
            ui.Section("Creature spawner");
            string query = ui.Search("creature.search");
            // Filtering uses a substring test on Kind, so an entry whose Kind text contains
            // several of these words appears under each of them; index 0, "All", skips the test.
            string[] kinds = { "All", "Hostile", "Passive", "Tameable", "Boss", "NPC" }; int kind = ui.Dropdown("creature.filter", "Filter", kinds);
            ui.Note("Creature groups are inferred from registered Character, AI and Tameable components. Actual hostility can change with world settings. Maximum per action: 50.");
            // The card is drawn only while the selected entry still has a prefab.
            if (creatureSelection != null && creatureSelection.Prefab != null)
            {
                CatalogEntry entry = creatureSelection; ui.BeginCard(); ui.Label(entry.Name + "  /  " + entry.Id); ui.Note(entry.Kind);
                ui.Text("creature.count", "Count", "1", 0f); ui.Text("creature.level", "Level", "1", 0f); ui.Text("creature.distance", "Distance (metres)", "5", 0f);
                creatureCrosshair = ui.Toggle("Spawn at crosshair (otherwise around player)", creatureCrosshair);
                creatureTame = ui.Toggle("Tamed, when a Tameable component is present", creatureTame);
                ui.Text("creature.petname", "Pet name", "", 0f);
                // Reads count with bounds of 1 to 50, level 1 to 1000 and distance 1 to 100
                // metres, along with the two toggles and the pet name text, at click time.
                ui.Button("SPAWN CREATURES", delegate { p.World.Spawn(entry, ui.Integer("creature.count", 1, SafeValues.MaximumSpawnCount), ui.Integer("creature.level", 1, 1000), ui.Number("creature.distance", 1f, 100f), creatureCrosshair, creatureTame, ui.Value("creature.petname", "")); }, null, true);
                ui.EndCard();
            }
            // Sixteen rows per page; clicking a row only stores the selection, and the card
            // appears on the next draw.
            foreach (CatalogEntry creature in ui.Page("creature.page", p.Databases.Creatures.Where(delegate (CatalogEntry x) { return Match(x.Search, query) && (kind == 0 || x.Kind.Contains(kinds[kind])); }).ToList(), 16)) ui.Button(creature.Name + " / " + creature.Id + " / " + creature.Kind, delegate { creatureSelection = creature; });
            ui.Space(); NearbyCreatureActions();
        }
        /// <summary>
        /// Shared by the creature and world tabs. The radius label and every action read the same
        /// "Radius" setting. Freezing only sets the "FreezeAI" setting flag rather than calling a
        /// world method.
        /// </summary>
        void NearbyCreatureActions()
        {
            ui.Label("NEARBY CREATURE TOOLS · " + N(p.Settings.Get("Radius")) + "m");
            GUILayout.BeginHorizontal(); ui.Button("TAME NEARBY", delegate { p.World.Tame(p.Settings.Get("Radius")); }, null, true); ui.Button("HEAL TAMED", delegate { p.World.HealTamed(p.Settings.Get("Radius")); }, null, true); GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal(); ui.Button("FREEZE AI", delegate { p.Settings.Set("FreezeAI", true); }, null, true); ui.Button("UNFREEZE AI", delegate { p.Settings.Set("FreezeAI", false); }, null, true); GUILayout.EndHorizontal();
            ui.Danger("KILL NEARBY HOSTILES", "Damage all owned nearby hostile creatures lethally? Tamed creatures and players are excluded.", delegate { p.World.KillHostiles(p.Settings.Get("Radius")); });
        }

        /// <summary>
        /// Lets any registered prefab be spawned when Expert Mode is on, and lists the recent spawn
        /// batches that can be undone.
        /// </summary>
        void PrefabBrowser()
        {
            ui.Section("Expert prefab browser");
            // Writes the shared Expert setting; the spawn action checks it again at click time.
            p.Settings.Expert.Value = ui.Toggle("Enable Expert Mode", p.Settings.Expert.Value);
            ui.Note("Arbitrary prefabs can have scripts with scene-specific requirements. Game managers and player prefabs are rejected. Spawn history covers this loaded session; unloaded objects cannot be removed by undo.");
            string query = ui.Search("prefab.search"); string[] kinds = { "All", "Items", "Creatures", "Structures", "Vegetation / resource", "Effects", "Projectiles", "Other" }; int filter = ui.Dropdown("prefab.filter", "Category", kinds);
            // Items are recognised by an ItemDrop component, creatures by a Creature reference and
            // structures by a Piece reference. The other categories compare the Kind text exactly,
            // so an entry whose Kind text differs even slightly from these strings appears only
            // under "All".
            Func<CatalogEntry, bool> accepts = delegate (CatalogEntry x) { if (filter == 0) return true; if (filter == 1 && x.Prefab.GetComponent<ItemDrop>() != null) return true; if (filter == 2 && x.Creature != null) return true; if (filter == 3 && x.Piece != null) return true; if (filter == 4 && x.Kind == "Vegetation / resource") return true; if (filter == 5 && x.Kind == "Effect") return true; if (filter == 6 && x.Kind == "Projectile") return true; return filter == 7 && x.Kind == "Other"; };
            if (prefabSelection != null && prefabSelection.Prefab != null)
            {
                CatalogEntry entry = prefabSelection; ui.BeginCard(); ui.Label(entry.Id + " / " + entry.Kind);
                ui.Text("prefab.count", "Count", "1", 0f); ui.Text("prefab.distance", "Distance", "5", 0f); ui.Text("prefab.rx", "Rotation X", "0", 0f); ui.Text("prefab.ry", "Rotation Y", "0", 0f); ui.Text("prefab.rz", "Rotation Z", "0", 0f);
                prefabCrosshair = ui.Toggle("Spawn at crosshair", prefabCrosshair);
                int positionMode = ui.Dropdown("prefab.positionmode", "Position", "Player / crosshair", "Exact XYZ");
                if (positionMode == 1) { ui.Text("prefab.x", "X", "0", 0f); ui.Text("prefab.y", "Y", "50", 0f); ui.Text("prefab.z", "Z", "0", 0f); }
                // Checks Expert Mode again at click time and throws when it is off. Spawns at
                // level 1, untamed, with no name, reading rotation with bounds of -360 to 360 on
                // each axis. The exact position is passed only in "Exact XYZ" mode, and null
                // otherwise.
                ui.Danger("SPAWN PREFAB", "Instantiate the selected registered prefab? Objects may be saved by the running game. Undo requires them to remain loaded and locally owned.", delegate { if (!p.Settings.Expert.Value) throw new InvalidOperationException("Enable Expert Mode first."); p.World.Spawn(entry, ui.Integer("prefab.count", 1, SafeValues.MaximumSpawnCount), 1, ui.Number("prefab.distance", 1f, 100f), prefabCrosshair, false, "", new Vector3(ui.Number("prefab.rx", -360f, 360f), ui.Number("prefab.ry", -360f, 360f), ui.Number("prefab.rz", -360f, 360f)), positionMode == 1 ? new Vector3?(new Vector3(ui.Number("prefab.x", -100000f, 100000f), ui.Number("prefab.y", -100000f, 100000f), ui.Number("prefab.z", -100000f, 100000f))) : null); });
                ui.EndCard();
            }
            // x.Prefab != null is tested before accepts, and && short-circuits, so accepts never
            // calls GetComponent on a null prefab.
            foreach (CatalogEntry prefab in ui.Page("prefab.page", p.Databases.Prefabs.Where(delegate (CatalogEntry x) { return Match(x.Search, query) && x.Prefab != null && accepts(x); }).ToList(), 15)) ui.Button(prefab.Id + "  /  " + prefab.Kind, delegate { prefabSelection = prefab; });
            // Undo(false) targets only the last batch and Undo(true) targets every tracked batch,
            // both confirmed first.
            GUILayout.BeginHorizontal(); ui.Danger("UNDO LAST SPAWN", "Remove objects from the last menu spawn batch that are still loaded and locally owned?", delegate { p.World.Undo(false); }); ui.Danger("REMOVE MENU SPAWNS", "Remove every tracked, loaded and locally owned object created by the prefab or creature spawner this session?", delegate { p.World.Undo(true); }); GUILayout.EndHorizontal();
            // Shows the 20 newest batches, newest first. The count includes only references that
            // are not null, so destroyed objects drop out of it.
            foreach (SpawnBatch batch in p.World.History.AsEnumerable().Reverse().Take(20)) ui.Note(batch.Time.ToString("HH:mm:ss") + "  " + batch.Name + "  /  " + batch.Objects.Count(delegate (GameObject x) { return x != null; }) + " loaded references");
        }

        /// <summary>
        /// Lists build pieces with buttons to select one, or to create and equip a tool whose piece
        /// table contains it.
        /// </summary>
        void BuildingTab()
        {
            ui.Section("Building"); ui.Options("BUILDING");
            ui.Note("Fine rotation uses the selected degree step. Support overrides affect owned structures within the utility radius. Placement overrides retain ray-hit, player-collision and private-ward checks.");
            GUILayout.BeginHorizontal(); ui.Button("UNLOCK PIECES", delegate { p.Players.UnlockPieces(p.Databases); }, null, true); ui.Button("REPAIR NEARBY", delegate { p.World.Repair(p.Settings.Get("Radius"), false); }, null, true); GUILayout.EndHorizontal();
            string query = ui.Search("piece.search");
            // CREATE & EQUIP BUILD TOOL finds the first item whose piece table contains this exact
            // piece prefab, and throws when none does. It spawns one copy at quality 1 with Equip
            // set, unlocks pieces, then selects the piece, so the tool exists before the selection
            // is made.
            foreach (var piece in ui.Page("piece.page", p.Databases.Pieces.Where(delegate (CatalogEntry x) { return Match(x.Search, query); }).ToList(), 12)) { ui.BeginCard(); GUILayout.BeginHorizontal(); ui.Icon(piece.Icon, 34f); ui.Label(piece.Name + "  /  " + piece.Id); GUILayout.EndHorizontal(); GUILayout.BeginHorizontal(); ui.Button("SELECT PIECE", delegate { p.Players.SelectPiece(piece); }, null, true); ui.Button("CREATE & EQUIP BUILD TOOL", delegate { var tool = p.Databases.Items.FirstOrDefault(delegate (CatalogEntry x) { return x.Item.m_shared.m_buildPieces != null && x.Item.m_shared.m_buildPieces.m_pieces.Any(delegate (GameObject y) { return y == piece.Prefab; }); }); if (tool == null) throw new InvalidOperationException("No registered item exposes a piece table containing this piece."); p.Items.Spawn(new SpawnItemRequest { Prefab = tool.Id, Quantity = 1, Quality = 1, Equip = true }); p.Players.UnlockPieces(p.Databases); p.Players.SelectPiece(piece); }, null, true); GUILayout.EndHorizontal(); ui.EndCard(); }
        }
        /// <summary>
        /// Lists ObjectDB recipes with their station and ingredients, and can open a recipe's
        /// output in the item spawner.
        /// </summary>
        void CraftingTab()
        {
            ui.Section("Crafting"); ui.Options("CRAFTING");
            ui.Note("Cost and station switches affect Valheim's normal crafting panel. The menu repair buttons always use the direct repair service. Crafting still respects inventory space and installed-content entitlement checks.");
            GUILayout.BeginHorizontal(); ui.Button("DISCOVER ITEMS", delegate { p.Players.DiscoverItems(p.Databases); }, null, true); ui.Button("UNLOCK RECIPES", delegate { p.Players.UnlockRecipes(p.Databases); }, null, true); ui.Button("UNLOCK PIECES", delegate { p.Players.UnlockPieces(p.Databases); }, null, true); GUILayout.EndHorizontal();
            ui.Button("REPAIR WITHOUT STATION", p.Items.RepairAll, null, true);
            // The search field is drawn before the ObjectDB check, so it stays visible while the
            // note explains that recipes are unavailable.
            string query = ui.Search("recipe.search"); if (ObjectDB.instance == null) { ui.Note("Recipe database is unavailable."); return; }
            // Skips null recipes and recipes without an output item, matches on recipe name plus
            // localized output name, and orders by recipe name.
            var recipes = ObjectDB.instance.m_recipes.Where(delegate (Recipe x) { return x != null && x.m_item != null && Match(x.name + " " + DatabaseService.Localize(x.m_item.m_itemData.m_shared.m_name), query); }).OrderBy(delegate (Recipe x) { return x.name; }).ToList();
            foreach (Recipe recipe in ui.Page("recipe.page", recipes, 12))
            {
                ui.BeginCard(); ui.Label(DatabaseService.Localize(recipe.m_item.m_itemData.m_shared.m_name) + "  ×" + recipe.m_amount); ui.Note(recipe.name + "  |  " + (recipe.m_craftingStation == null ? "No station" : DatabaseService.Localize(recipe.m_craftingStation.m_name)) + "  |  Minimum station level " + recipe.m_minStationLevel);
                // Requirements without a resource item are left out, so the ingredient line lists
                // only named items with their amounts.
                ui.Note(string.Join(", ", recipe.m_resources.Where(delegate (Piece.Requirement x) { return x.m_resItem != null; }).Select(delegate (Piece.Requirement x) { return DatabaseService.Localize(x.m_resItem.m_itemData.m_shared.m_name) + " ×" + x.m_amount; }).ToArray()));
                // Finds the output's catalog entry by prefab reference or by prefab name and
                // throws when neither matches. It then calls SelectItem so the spawner opens with
                // default fields, and switches to the ITEMS tab.
                ui.Button("SHOW OUTPUT IN ITEM SPAWNER", delegate { var output = p.Databases.Items.FirstOrDefault(delegate (CatalogEntry x) { return x.Prefab == recipe.m_item.gameObject || x.Id == recipe.m_item.gameObject.name; }); if (output == null) throw new InvalidOperationException("Recipe output is not in ObjectDB."); SelectItem(output); ui.Go("ITEMS"); }); ui.EndCard();
            }
        }
        /// <summary>
        /// Edits world modifiers, global keys and random events for the current world, then adds
        /// save, refill, drop removal and the shared nearby creature tools.
        /// </summary>
        void WorldTab()
        {
            ui.Section("World modifiers and events");
            ui.Note("These changes affect the current host's world. Global keys and presets are read from the running game's enums and world state.");
            // Both lists come from the runtime enums' names, so the choices always match the
            // running game's values.
            string[] modifiers = Enum.GetNames(typeof(WorldModifiers)); string[] options = Enum.GetNames(typeof(WorldModifierOption));
            int modifier = ui.Dropdown("world.modifier", "Modifier", modifiers); int option = ui.Dropdown("world.option", "Option", options);
            // Shown only when ServerOptionsGUI.m_instance exists. The chosen names are parsed back
            // to enum values with Enum.Parse, which works because they came from Enum.GetNames.
            if (ServerOptionsGUI.m_instance != null) ui.Danger("APPLY WORLD MODIFIER", "Apply this world modifier using Valheim's world-options system?", delegate { p.World.WorldModifier((WorldModifiers)Enum.Parse(typeof(WorldModifiers), modifiers[modifier]), (WorldModifierOption)Enum.Parse(typeof(WorldModifierOption), options[option])); });
            else ui.Note("World presets are unavailable in this scene. Use the global-key editor below to edit the current world rules.");
            ui.Space();
            // The names "Count" and "NonServerOption" are excluded from the key dropdown.
            string[] keys = Enum.GetNames(typeof(GlobalKeys)).Where(delegate (string x) { return x != "Count" && x != "NonServerOption"; }).ToArray();
            int key = ui.Dropdown("world.knownkey", "Available world key", keys);
            // Copies the chosen key name into the editor field, where an optional value can be
            // added before applying.
            ui.Button("COPY KEY TO EDITOR", delegate { ui.Set("world.keytext", keys[key]); });
            ui.Text("world.keytext", "Key and optional value", "", 0f);
            // Both buttons pass the editor text unchanged; the boolean selects removal (true) or
            // add and set (false).
            GUILayout.BeginHorizontal(); ui.Danger("ADD / SET KEY", "Set this key in the current world? Numeric values use the game's native units; view the current values before editing.", delegate { p.World.WorldKey(ui.Value("world.keytext", ""), false); }); ui.Danger("REMOVE KEY", "Remove this key from the current world? This can affect progression or world rules.", delegate { p.World.WorldKey(ui.Value("world.keytext", ""), true); }); GUILayout.EndHorizontal();
            string query = ui.Search("world.keysearch");
            // Lists the world's current global keys, sorted and filtered by search. Clicking one
            // copies it into the editor for changing or removing.
            if (ZoneSystem.instance != null) foreach (string currentKey in ui.Page("world.keypage", ZoneSystem.instance.GetGlobalKeys().Where(delegate (string x) { return Match(x, query); }).OrderBy(delegate (string x) { return x; }).ToList(), 14)) ui.Button(currentKey, delegate { ui.Set("world.keytext", currentKey); });
            ui.Space(); ui.Label("EVENTS");
            if (RandEventSystem.instance != null)
            {
                // Event names are taken from non-null entries, with duplicates removed and the
                // rest sorted, so each name appears once.
                string[] events = RandEventSystem.instance.m_events.Where(delegate (RandomEvent x) { return x != null; }).Select(delegate (RandomEvent x) { return x.m_name; }).Distinct().OrderBy(delegate (string x) { return x; }).ToArray();
                int eventIndex = ui.Dropdown("world.event", "Event", events);
                // START EVENT passes the chosen name to p.World.Event. STOP EVENT calls
                // ResetRandomEvent directly after RequirePlayer.
                GUILayout.BeginHorizontal(); if (eventIndex >= 0) ui.Danger("START EVENT", "Start the selected event at your current position?", delegate { p.World.Event(events[eventIndex]); }); ui.Button("STOP EVENT", delegate { p.Runtime.RequirePlayer(); RandEventSystem.instance.ResetRandomEvent(); }, null, true); GUILayout.EndHorizontal();
            }
            // REMOVE NEARBY DROPS uses the shared radius and asks first. The shared nearby
            // creature tools end the tab.
            GUILayout.BeginHorizontal(); ui.Button("SAVE WORLD", p.World.SaveWorld, null, true); ui.Button("REFILL FIRES", delegate { p.World.RefillFires(p.Settings.Get("Radius")); }, null, true); GUILayout.EndHorizontal(); ui.Danger("REMOVE NEARBY DROPS", "Permanently remove owned loose item drops within the selected utility radius? Placed item pieces and containers are excluded.", delegate { p.World.RemoveDrops(p.Settings.Get("Radius")); }); NearbyCreatureActions();
        }
    }
}
