/*
 * Validates user-entered numbers and supplies help text, input-state tracking and layout geometry
 * for the menu. SafeValues parses with the invariant culture and enforces inclusive bounds,
 * throwing ArgumentException with a message meant for the player. HelpText turns two embedded
 * "key|text" tables into case-insensitive dictionaries once, at type initialization, and falls
 * back to generic sentences for unknown keys. KeyCaptureState, TogglePressState and DeferredScale
 * are small state machines; the caller feeds them frame numbers and held or pressed flags.
 * MenuLayout converts pointer coordinates and positions picker and ESP label rectangles.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
namespace ValheimModProject.Shared {
    public static class SafeValues {
        /// <summary>
        /// HardQualityMaximum is the absolute ceiling that Quality applies to any configured expert
        /// limit. MaximumStat is the largest magnitude LinearStat accepts.
        /// </summary>
        public const int DefaultExpertQualityMaximum = 10000; public const int HardQualityMaximum = 100000; public const int MaximumStack = 100000; public const int MaximumSpawnCount = 50; public const float MaximumStat = 1e8f;
        /// <summary>
        /// Float arguments widen to double, so this check also rejects float NaN and both
        /// infinities.
        /// </summary>
        public static bool Finite(double value){ return !double.IsNaN(value) && !double.IsInfinity(value); }
        /// <summary>
        /// Invariant culture means the decimal separator is always a period. NumberStyles.Float
        /// allows a sign, an exponent and surrounding whitespace but not thousands separators, so
        /// "1,5" fails. The Finite check catches any infinity produced by an out-of-range value.
        /// Bounds are inclusive. For example, Number("2.5",0,10) returns 2.5, while "11" throws
        /// "Enter a finite number from 0 to 10.".
        /// </summary>
        public static float Number(string text,float min,float max){ float value; if(!float.TryParse(text,NumberStyles.Float,CultureInfo.InvariantCulture,out value) || !Finite(value) || value<min || value>max) throw new ArgumentException("Enter a finite number from "+min.ToString(CultureInfo.InvariantCulture)+" to "+max.ToString(CultureInfo.InvariantCulture)+"."); return value; }
        /// <summary>
        /// NumberStyles.Integer accepts surrounding whitespace and a leading sign but no decimal
        /// point, so "3.0" is rejected. Values beyond the int range make TryParse fail and produce
        /// the same range message.
        /// </summary>
        public static int Integer(string text,int min,int max){ int value; if(!int.TryParse(text,NumberStyles.Integer,CultureInfo.InvariantCulture,out value) || value<min || value>max) throw new ArgumentException("Enter a whole number from "+min+" to "+max+"."); return value; }
        /// <summary>
        /// A non-finite value does not clamp toward the nearer bound; NaN or infinity always
        /// returns min. For example, Clamp(5,0,2) gives 2 and Clamp(NaN,0,2) gives 0.
        /// </summary>
        public static float Clamp(float value,float min,float max){ return Finite(value) ? Math.Max(min,Math.Min(max,value)) : min; }
        /// <summary>
        /// In expert mode the ceiling is expertMaximum forced into 1..100000; otherwise it is the
        /// vanilla maximum, at least 1. For example, expert with expertMaximum 200000 allows up to
        /// 100000, and non-expert with vanilla 0 still allows quality 1. A valid request is
        /// returned unchanged.
        /// </summary>
        public static int Quality(int requested,int vanilla,bool expert,int expertMaximum){ int max=expert?Math.Max(1,Math.Min(HardQualityMaximum,expertMaximum)):Math.Max(1,vanilla); if(requested<1 || requested>max) throw new ArgumentException("Quality must be from 1 to "+max+"."); return requested; }
        /// <summary>
        /// The value is computed in double so a large perLevel times quality cannot overflow before
        /// the range check. Quality 1 yields baseValue. For example, base 10, perLevel 5 and
        /// quality 4 give 25, while any result whose magnitude exceeds 1e8 throws.
        /// </summary>
        public static float LinearStat(double baseValue,double perLevel,int quality){ double value=baseValue+perLevel*(quality-1d); if(!Finite(value) || Math.Abs(value)>MaximumStat) throw new ArgumentException("This quality would produce an unsafe item statistic."); return (float)value; }
        /// <summary>
        /// A product of two ints always fits in a long, so the multiplication is exact before
        /// saturating. For example, 100000*100000 = 1e10 returns int.MaxValue (2147483647), and
        /// -70000*40000 returns int.MinValue.
        /// </summary>
        public static int SaturatingProduct(int a,int b){ long value=(long)a*b; return (int)Math.Max(int.MinValue,Math.Min(int.MaxValue,value)); }
    }
}
namespace ValheimModProject.UI {
    /// <summary>Supplementary help text for menu features, actions, fields and tabs.</summary>
    public static class HelpText {
        /// <summary>
        /// Built once when HelpText is first used. A duplicate key in this text would make
        /// Dictionary.Add throw inside the type initializer, breaking every HelpText call.
        /// </summary>
        static readonly Dictionary<string,string> features=Read(@"
God|Enables Valheim's native god mode for the local player.
Invulnerable|Rejects incoming damage hits before they reduce your health.
Health|Refills your health periodically. Use Invulnerability to prevent lethal hits between refills.
Stamina|Prevents stamina consumption and keeps the local stamina bar full.
Eitr|Prevents eitr consumption and keeps the local eitr bar full.
Fly|Enables Valheim's native debug flight for the local player.
Ghost|Enables the game's ghost flag so creatures ignore the local player.
Noclip|Disables the local player's collisions while flying. Disabling it returns you to the starting position.
NoFall|Prevents local-player damage caused by falling.
Encumbrance|Removes the movement restriction caused by carrying too much weight.
Food|Keeps the remaining duration of your currently eaten foods from decreasing.
Rested|Refreshes the rested status effect while enabled.
Durability|Prevents durability loss and repairs the items you carry.
HealthRegen|Adds this many health points per second, up to your current maximum health.
StaminaRegen|Scales your normal stamina regeneration rate; 1 uses the normal rate.
EitrRegen|Scales your normal eitr regeneration rate; 1 uses the normal rate.
MoveSpeed|Multiplies the local player's normal movement speed.
RunSpeed|Multiplies the local player's running speed.
SwimSpeed|Multiplies the local player's swimming speed.
Jump|Multiplies jump force. Higher values produce higher jumps.
FlySpeed|Sets movement speed while native debug flight is enabled.
Carry|Overrides maximum carry weight. Set 0 to restore the game's normal calculation.
Pickup|Overrides automatic pickup distance in meters. Set 0 to restore normal range.
OneHit|Applies lethal damage when the local player hits a hostile, untamed creature. Players are excluded.
NoStagger|Prevents the local player from being staggered by attacks.
Ammo|Preserves equipped ammunition, including arrows and bolts. At least one matching ammo item is required.
NoAttackStamina|Removes the stamina cost of local-player attacks.
NoBlockStamina|Removes the stamina cost of blocking attacks.
Damage|Scales all outgoing damage attributed to the local player.
Melee|Scales attacks categorized by the game as melee attacks.
Ranged|Scales attacks categorized by the game as ranged attacks.
Magic|Scales damage from attacks that use eitr.
Incoming|Scales damage received by the local player. Zero prevents damage from the supported hit route.
Knockback|Scales the push force of the local player's outgoing hits.
BowDraw|Shortens the time needed to fully draw a bow. 1 keeps normal draw speed.
AttackSpeed|Scales the local attack animation rate; restores the previous rate after the attack.
Parry|Scales the local player's timed-block/parry bonus.
Backstab|Scales the local player's backstab damage bonus.
NoSkillLoss|Prevents the local player's skills from decreasing after death.
FreezeSkills|Prevents changes to local skill experience and levels through the normal skill-gain route.
SkillGain|Multiplies skill experience earned by the local player. 1 is normal gain.
PowerCooldown|Keeps the selected guardian power's cooldown at zero.
NoBuildCost|Lets the local player build without consuming the required materials.
NoWorkbench|Bypasses the building piece's workbench or crafting-station requirement.
Hammer|Prevents durability loss on the equipped building tool.
Placement|Relaxes supported placement checks while retaining wards, player collisions and a valid surface raycast.
Overlap|Allows supported building pieces to overlap existing structures; ward and player restrictions remain.
Support|Maintains structural support on nearby locally owned building pieces.
BuildDistance|Overrides building reach in meters. Zero restores the normal distance.
Rotation|Sets the angle of each building rotation step. Smaller values allow finer placement.
NoCraftCost|Crafts new items without consuming their recipe materials.
NoUpgradeCost|Upgrades items without consuming upgrade materials.
RepairStation|Allows repairable inventory items to be repaired without a nearby crafting station.
CraftStation|Bypasses the crafting recipe's station-presence requirement where the native crafting interface allows it.
StationLevel|Ignores the required crafting-station level for supported recipes.
InstantCraft|Completes crafting through the native recipe update without waiting for its normal progress timer.
FreezeAI|Stops supported AI updates for nearby owned creatures. Disable to resume them.
PlantAnywhere|Keeps nearby owned plants healthy; building placement restrictions are controlled separately.
BoatHealth|Prevents supported damage to the locally controlled boat.
FavorableWind|Keeps the wind aligned with the locally controlled boat while sailing.
Taming|Speeds up taming progress for nearby owned creatures without removing feeding requirements.
Breeding|Shortens pregnancy time for nearby owned creatures. Food and population requirements remain.
Plants|Shortens the time needed for nearby owned plants to grow.
Fermenter|Shortens fermentation time in nearby owned fermenters.
Smelter|Shortens processing time in nearby owned smelters and charcoal kilns.
BoatSpeed|Scales sail force on the boat you currently control. 1 uses normal force.
FreecamSpeed|Sets movement speed while freecam is enabled.
Fov|Overrides camera field of view in degrees. Zero restores the original field of view.
CameraDistance|Overrides third-person camera distance. Zero restores the original distance.
Radius|Sets the radius in meters for nearby actions and owned-object utility effects.
EspItems|Marks loose dropped items with their localized names, stack counts and distances.
EspCreatures|Shows names and distances for loaded non-player creatures.
EspResources|Marks loaded pickables, trees and mineable rocks with names and distances.
EspContainers|Marks loaded storage containers with names and distances.
EspPortals|Marks loaded portals with names and distances.
EspStations|Marks crafting stations, smelters and fermenters with names and distances.
EspBosses|Marks loaded boss creatures even when general creature ESP is disabled.
EspObjects|Marks loaded guardian stands, offering bowls and lore stones.");
        /// <summary>
        /// Keys match button captions, but lookup ignores case, so "Heal" finds HEAL. The leading
        /// newline and the trailing indentation line contain no '|' and are skipped by Read.
        /// </summary>
        static readonly Dictionary<string,string> actions=Read(@"
SET MENU KEY|Click, then press the keyboard, mouse or supported gamepad button to open and close the menu. Release between presses. Left-click closes outside the menu so controls stay usable. Escape cancels capture.
SAVE SETTINGS|Save menu preferences and feature values to the local configuration file.
SET QUALITY LIMIT|Save the Expert Mode quality ceiling. Unsafe item calculations are still rejected.
ITEM SPAWNER|Open the searchable item catalog and per-instance spawn settings.
INVENTORY EDITOR|Open your inventory to inspect, repair or edit individual item instances.
COMPATIBILITY|Show game, loader, database and patch-registration status.
STATUS EFFECTS|Open guardian powers and registered or active status effects.
HEAL|Restore the local player's health to its current maximum.
REPAIR ALL|Restore every repairable item in your inventory to maximum durability.
REFRESH DATABASES|Rebuild the menu catalogs from the currently loaded game databases.
FAVORITE|Add this item to the locally saved Favorites filter.
UNFAVORITE|Remove this item from Favorites. The item itself is unchanged.
COPY PREFAB ID|Copy this item's registered prefab identifier to the clipboard.
CLEAR SELECTION|Close this item's spawn settings. No inventory item or world object is deleted.
REMOVE FROM RECENT|Remove this item from the recently spawned list and clear its selection.
MAX STACK|Fill Quantity with the item's normal stack maximum, within the spawn limit.
SPAWN ITEM|Create independent item instances using the selected quantity, quality, variant and destination.
SPAWN AGAIN|Repeat the last successful spawn with its saved settings.
APPLY INSTANCE EDITS|Write the entered stack, quality, durability and variant to this inventory instance.
CONSOLIDATE STACKS|Merge compatible inventory stacks with identical instance data, respecting normal stack limits.
REPAIR|Restore this item to its current maximum durability.
DUPLICATE|Clone the selected inventory item, keeping its instance settings and custom data.
EQUIP|Ask the game to equip the selected inventory item.
UNEQUIP|Ask the game to unequip the selected inventory item.
DROP|Drop the selected inventory stack into the world near your player.
EXACT|Set this skill to the level entered in the Exact level field.
MAX|Set this skill to the game's maximum level of 100.
ACTIVATE POWER|Activate the guardian power currently selected by your character.
RESET COOLDOWN|Set the current guardian power cooldown to zero.
SELECT POWER|Assign the chosen discovered guardian power to your character. Cooldown is unchanged.
REMOVE|Remove this active status effect from your character.
APPLY|Apply this registered status effect to your character through the game's effect manager.
COPY COMPATIBILITY REPORT|Copy the local game, plugin, database and patch diagnostics to the clipboard.
SAVE LOCAL DUMP|Write the selected runtime database to a local text file in the menu configuration directory.
COPY COORDINATES|Copy your current world X, Y and Z coordinates to the clipboard.
USE CURRENT XYZ|Fill the teleport coordinate fields with your current position.
SELECT ON MAP|Open the large map; middle-click to select a destination for confirmation.
CANCEL MAP SELECTION|Stop selecting a teleport point from the map.
SAVE BOOKMARK|Save your current coordinates and biome under the entered name for this world.
ADD MAP PIN|Add a named map pin at your current player position.
RENAME|Rename this bookmark using the name entered in the bookmark field.
PIN LOCATION|Add a map pin at this already generated world location.
INSTANT TAME|Tame nearby owned creatures that expose the game's taming component.
TAME NEARBY|Tame nearby owned creatures that expose the game's taming component.
HEAL TAMED|Restore nearby owned tamed creatures to maximum health.
REFILL FIRES / TORCHES|Fill supported nearby owned fires and torches with fuel.
REFILL FIRES|Fill supported nearby owned fires and torches with fuel.
REFILL SMELTER / KILN FUEL|Fill nearby owned smelter and kiln fuel stores without changing their input queues.
REPAIR STRUCTURES|Repair supported nearby owned building pieces within the utility radius.
REPAIR NEARBY|Repair supported nearby owned building pieces within the utility radius.
REPAIR BOATS|Repair nearby owned boats within the utility radius.
TOGGLE FREECAM|Switch the game's free camera on or off. Adjust its speed in Utilities.
TOGGLE HUD|Hide or restore the game's normal HUD.
DISCOVER ITEMS|Mark the discovered runtime items as known to your character.
UNLOCK RECIPES|Discover available recipe materials through the current runtime item database.
UNLOCK PIECES|Discover available build pieces through their current registered build-tool tables.
STOP EVENT|Stop the host's currently active random world event.
SAVE WORLD|Request a world save through Valheim's running world system.
SET TIME OF DAY|Force the entered day fraction, from 0 at midnight to 1 at the following midnight.
DAWN|Force the time of day to dawn.
MORNING|Force the time of day to morning.
NOON|Force the time of day to noon.
EVENING|Force the time of day to evening.
MIDNIGHT|Force the time of day to midnight.
SET SCALE|Apply the entered world simulation time scale. 1 is normal speed.
PAUSE|Set the world simulation time scale to zero; menu controls continue to work.
RESET TIME|Restore automatic time of day and the previous world simulation speed.
FORCE ENVIRONMENT|Force the selected locally discovered weather environment.
RESET WEATHER|Return weather selection to the game's normal system.
SET WIND|Apply the entered wind direction and strength.
CALM|Set wind strength to zero.
MEDIUM|Set wind strength to 0.5 using the entered direction.
STRONG|Set wind strength to 1 using the entered direction.
RESET WIND|Disable the sailing helper and restore the normal wind system.
FAVORABLE SAILING WIND|Toggle the wind helper that aligns wind with the boat you control.
SET|Apply the entered value to the selected setting or item-instance statistic.
COPY KEY TO EDITOR|Copy this active world key into the editor field for inspection or editing.
CREATE & EQUIP BUILD TOOL|Spawn and equip a registered building tool whose piece table contains the selected build piece.
FREEZE AI|Stop supported updates for nearby owned creature AI. Use Unfreeze AI to resume them.
UNFREEZE AI|Resume the nearby AI updates paused by this menu.
REFILL EXISTING PRODUCTION QUEUES|Add more of the already queued input to nearby owned machines. Empty queues remain empty.
REPAIR WITHOUT STATION|Enable station-free repair for supported inventory items through the native repair interface.
REVEAL MAP|Reveal the current character's map exploration through the running game's map system.
SELECT PIECE|Select this registered piece using a matching equipped build tool, then return to building placement.
SHOW OUTPUT IN ITEM SPAWNER|Open the Items tab with this recipe's output item selected.
SPAWN CREATURES|Spawn the selected creature with the entered count, level, destination and supported taming settings.
");
        /// <summary>
        /// Trim removes both the indentation and any '\r' left by CRLF line endings. The split
        /// happens at the first '|', so descriptions may contain further pipes. Requiring i&gt;0
        /// skips lines with no pipe or with an empty key. A repeated key throws ArgumentException
        /// from Add.
        /// </summary>
        static Dictionary<string,string> Read(string lines){ var values=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase); foreach(string raw in lines.Split('\n')){ string line=raw.Trim(); int i=line.IndexOf('|'); if(i>0)values.Add(line.Substring(0,i),line.Substring(i+1)); } return values; }
        /// <summary>
        /// Unknown keys get a generic sentence, so callers use HasFeature to tell real entries from
        /// the fallback. A null key throws from TryGetValue.
        /// </summary>
        public static string Feature(string key){ string value; return features.TryGetValue(key,out value)?value:"Adjust this feature for the current local or self-hosted world."; }
        public static bool HasFeature(string key){ return features.ContainsKey(key); }
        /// <summary>
        /// Labels missing from the table that parse as an int, such as "10" or "-5", are treated as
        /// quantity or level step buttons. Every other label gets a generic instruction naming
        /// itself.
        /// </summary>
        public static string Action(string label){ string value; if(actions.TryGetValue(label,out value))return value; int n; if(int.TryParse(label,out n))return "Use "+label+" for the displayed item quantity or skill level adjustment."; return "Select "+label+" to use the displayed entry. Review its settings before applying a world action."; }
        /// <summary>
        /// Checks run in a fixed order and the first match wins. For example, "Expert stack limit"
        /// gets the Expert text, not the stack text, and "Auto Equip tamed" gets the equip text
        /// because it is tested before "tame". "Show FPS" and "Auto Equip" are case-sensitive
        /// prefix tests, while the others are case-insensitive substring tests.
        /// </summary>
        public static string Control(string label){
            if(label.IndexOf("Expert",StringComparison.OrdinalIgnoreCase)>=0)return "Allow item quality above the normal maximum, up to your Expert quality limit. Unsafe calculations are rejected.";
            if(label.IndexOf("stack",StringComparison.OrdinalIgnoreCase)>=0)return "Allow this individual stack to exceed its normal limit. Vanilla merging, splitting and loading can normalize it.";
            if(label.IndexOf("overlay",StringComparison.OrdinalIgnoreCase)>=0 || label.StartsWith("Show FPS"))return "Display FPS, coordinates, biome, time and loaded entity count at the top of the screen.";
            if(label.StartsWith("Auto Equip"))return "Equip a newly spawned item when it is delivered to inventory and the game allows equipping it.";
            if(label.IndexOf("tame",StringComparison.OrdinalIgnoreCase)>=0)return "Tame spawned creatures when their prefab supports the game's taming system.";
            if(label.IndexOf("crosshair",StringComparison.OrdinalIgnoreCase)>=0)return "Use the solid surface under the crosshair as the spawn destination.";
            return "Toggle "+label.ToLowerInvariant()+" for the current operation."; }
        /// <summary>
        /// Precedence is: a ".search" suffix, then exact keys, then the quality, quantity,
        /// durability and variant substrings, then prefixes. So "inv.stat.quality" returns the
        /// quality text, not the inv.stat. text. A null key throws at EndsWith, and a null label
        /// throws only when the fallback is reached.
        /// </summary>
        public static string Field(string key,string label){
            if (key.EndsWith(".search")) return "Filter this list by the displayed name, identifier or category. Clear the field to show all matching entries.";
            switch(key){ case "item.filter":return "Choose all registered items, your saved favorites or recently spawned items.";case "item.type":return "Filter the item catalog by its runtime item type.";case "item.destination":return "Choose inventory delivery, a drop at your feet or a spawn at the crosshair.";case "power.choice":return "Choose a discovered guardian power, then use Select Power to assign it.";case "effect.view":return "Registered effects can be applied; active effects are already on your character and can be removed.";case "settings.max":return "The highest item quality allowed in Expert Mode. Default 10000; unsafe calculations are rejected.";case "skill.exact":return "The exact skill level to apply using Exact or Set All. Valid range: 0 to 100.";case "inv.sort":return "Choose how this list is displayed. Inventory grid positions are changed only by Sort Inventory Grid."; }
            if(key.IndexOf("quality",StringComparison.OrdinalIgnoreCase)>=0)return "Item quality level. Above-normal quality requires Expert Mode and affects the game's item statistics.";
            if(key.IndexOf("quantity",StringComparison.OrdinalIgnoreCase)>=0)return "Number of item units to create, from 1 to 10000 per spawn action.";
            if(key.IndexOf("durability",StringComparison.OrdinalIgnoreCase)>=0)return "Current item durability. In the spawner, -1 fills durability to the item's maximum.";
            if(key.IndexOf("variant",StringComparison.OrdinalIgnoreCase)>=0)return "Zero-based visual variant index, limited to variants supported by this item.";
            if(key.StartsWith("inv.stat.")) return "Override this statistic on the selected item only. Blank restores its normal calculation. Damage uses a multiplier.";
            if(key.StartsWith("teleport.")) return "Destination world coordinate in meters. Y is height; check the position before confirming teleport.";
            if(key.StartsWith("bookmark.")) return "Name for a bookmark or map pin. Rename applies this text to the chosen bookmark.";
            if(key.StartsWith("wind.")) return "Wind direction is degrees; strength ranges from 0 (calm) to 1 (strong). Use Set Wind to apply.";
            if(key.StartsWith("time.")) return "Set the requested time value, then use its action button. A world time scale of 1 is normal.";
            return "Choose or enter "+label.ToLowerInvariant()+" for the displayed operation; use its action button to apply it."; }
        /// <summary>
        /// Matching is exact and case-sensitive. Any name not listed, including a misspelt tab,
        /// gets the settings description from the default branch.
        /// </summary>
        public static string Tab(string name){ switch(name){ case "HOME":return "World status, common actions and shortcuts."; case "PLAYER":return "Health, stamina, eitr, movement, durability and local-player effects."; case "ITEMS":return "Search registered items and spawn custom individual instances."; case "INVENTORY":return "Inspect, repair, sort and edit the items you carry."; case "COMBAT":return "Damage, stamina costs, attack speed, ammunition and blocking."; case "SKILLS":return "Inspect and edit discovered skill levels and experience settings."; case "POWERS":return "Guardian powers, cooldowns and registered or active status effects."; case "CREATURES":return "Search and spawn creatures; manage nearby owned creatures."; case "BUILDING":return "Building costs, placement, support and discovered build pieces."; case "CRAFTING":return "Recipe discovery, crafting costs, stations and repair requirements."; case "WORLD":return "World modifiers, global keys, events and saving."; case "WEATHER":return "Time of day, world speed, environments and wind."; case "MAP / TELEPORT":return "Exploration, map pins, bookmarks and confirmed teleports."; case "UTILITIES":return "Nearby production, boats, cameras, overlays and ESP settings."; case "DEBUG":return "Compatibility diagnostics, local database exports and expert prefab spawning."; default:return "Menu size, input binding, Expert Mode, ESP color and saved preferences."; } }
    }

    /// <summary>Keys held when capture starts are ignored until they are released and pressed again.</summary>
    public sealed class KeyCaptureState { readonly System.Collections.Generic.HashSet<int> heldAtStart=new System.Collections.Generic.HashSet<int>(); int startedFrame; public bool Active{get;private set;} public void Begin(int frame,System.Collections.Generic.IEnumerable<int> held){ heldAtStart.Clear(); foreach(int key in held)heldAtStart.Add(key); startedFrame=frame; Active=true; } public void Release(int key){ heldAtStart.Remove(key); } public bool Accept(int key,int frame,bool pressed){ if(!Active||frame<=startedFrame||!pressed||heldAtStart.Contains(key))return false; Active=false; return true; } public void Cancel(){ Active=false; heldAtStart.Clear(); } }
    /// <summary>Keeps the last capture-stop click from reaching the game until it is released.</summary>
    public sealed class TogglePressState { bool latched; bool waitingForRelease; int blockedThroughFrame=-1; public void SuppressUntilRelease(int frame){ latched=true; waitingForRelease=true; blockedThroughFrame=frame; } public bool BlocksGui(int frame){ return waitingForRelease || frame<=blockedThroughFrame; } public bool Poll(int frame,bool held,bool pressed){ if(waitingForRelease){ blockedThroughFrame=frame; if(!held){ waitingForRelease=false; latched=false; } return false; }
            // This also blocks the frame in which suppression was requested and the frame where
            // the release was seen. Without it, the press that triggered suppression could toggle
            // again in that same frame.
            if(frame<=blockedThroughFrame)return false;
            // The latch makes the toggle edge-triggered: it fires only on a press while unlatched,
            // and it clears only on a frame where the key is neither held nor pressed. For
            // example, pressing on frame 10 returns true, holding on frame 11 returns false,
            // releasing on frame 12 clears the latch, and pressing on frame 13 returns true.
            // ShouldToggle always permits toggling while the menu is closed or for non-mouse
            // bindings; a primary-mouse binding closes the menu only when the pointer is outside
            // the UI and no GUI control is held.
            if(!held&&!pressed){ latched=false; return false; } if(!pressed||latched)return false; latched=true; return true; } public static bool ShouldToggle(bool menuOpen,bool primaryMouse,bool pointerOverUi,bool guiControlHeld){ return !menuOpen||!primaryMouse||(!pointerOverUi&&!guiControlHeld); } }
    /// <summary>Stores a requested global scale for the next GUI layout pass without changing geometry mid-frame.</summary>
    public sealed class DeferredScale { public float Pending{get;private set;} public bool Changed{get;private set;} public void Set(float value){ if(float.IsNaN(value)||float.IsInfinity(value))return; Pending=Math.Max(0.65f,Math.Min(1.65f,value)); Changed=true; } public bool Commit(bool pointerHeld,bool guiControlHeld,out float value){ value=Pending; if(!Changed||pointerHeld||guiControlHeld)return false; Changed=false; return true; } }
    /// <summary>Calculates stable screen regions for modal pickers and completion suggestions.</summary>
    public static class MenuLayout {
        /// <summary>
        /// The pointer has a bottom-left origin, so Y is flipped and both axes are divided by the
        /// GUI scale to compare against scaled GUI rectangles. For example, height 1080, scale 1.5
        /// and pointer (300,780) give (200,200). A zero, negative or non-finite scale always
        /// reports false, and a null modal checks only the window.
        /// </summary>
        public static bool PointerOverUi(Vector2 pointer,float screenHeight,float scale,Rect window,Rect? modal){ if(scale<=0f||float.IsNaN(scale)||float.IsInfinity(scale))return false; Vector2 uiPointer=new Vector2(pointer.x/scale,(screenHeight-pointer.y)/scale); if(window.Contains(uiPointer))return true; return modal.HasValue && modal.Value.Contains(uiPointer); }
        /// <summary>
        /// Indices are returned rather than strings, so the caller keeps its mapping to the
        /// original entries. A null, empty or whitespace query returns every index. Null entries
        /// count as empty, so they match only a blank query.
        /// </summary>
        public static int[] FilterOptions(string[] values,string query){ return Enumerable.Range(0,values.Length).Where(i=>string.IsNullOrWhiteSpace(query) || (values[i]??"").IndexOf(query,StringComparison.OrdinalIgnoreCase)>=0).ToArray(); }
        /// <summary>
        /// The picker is centered, at most 680 by 590, with at least 16 pixels on each side and 20
        /// above and below. For example, a 1024x600 screen gives width 680 and height 560 at
        /// (172,20).
        /// </summary>
        public static Rect Picker(float screenWidth,float screenHeight){ float width=Math.Min(680f,screenWidth-32f), height=Math.Min(590f,screenHeight-40f); return new Rect((screenWidth-width)/2f,(screenHeight-height)/2f,width,height); }
        /// <summary>
        /// On success the chosen rectangle is only returned, not added to occupied. Callers must
        /// add it themselves for later labels to avoid it.
        /// </summary>
        public static bool PlaceEsp(float x,float y,float width,float height,float screenWidth,float screenHeight,System.Collections.Generic.IList<Rect> occupied,out Rect label){
            // The label is centered horizontally on x and then clamped inside 6-pixel screen
            // margins. For example, screenWidth 800, width 100 and x 20 give left = max(6,
            // min(694, -30)) = 6.
            width=Math.Min(width,screenWidth-12f); float left=Math.Max(6f,Math.Min(screenWidth-width-6f,x-width/2f));
            // The first candidate puts the label's bottom edge 8 pixels above the anchor, clamped
            // so the whole label stays inside the 6-pixel margins.
            float top=Math.Max(6f,Math.Min(screenHeight-height-6f,y-height-8f));
            // Up to seven slots are tried, each one height+3 higher than the last, stopping once a
            // slot would cross the top margin. For example, height 20 and top 100 try 100, 77, 54,
            // 31 and 8; -15 ends the loop.
            for(int i=0;i<7;i++){ float candidateTop=top-i*(height+3f); if(candidateTop<6f)break; Rect rect=new Rect(left,candidateTop,width,height); bool overlaps=false;
                // Each rectangle is treated as 3 pixels larger, so labels closer than 3 pixels
                // count as overlapping. A slot exactly height+3 above a used label ends with
                // yMax+3 equal to that label's yMin, so it is accepted.
                foreach(Rect used in occupied) if(rect.xMin<used.xMax+3f&&rect.xMax+3f>used.xMin&&rect.yMin<used.yMax+3f&&rect.yMax+3f>used.yMin){overlaps=true;break;}
                if(!overlaps){label=rect;return true;} }
            // When every slot collides or the top margin is reached, label is a zero rectangle and
            // the label should not be drawn.
            label=default(Rect); return false; } }
}
