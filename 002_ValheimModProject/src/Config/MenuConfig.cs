/*
 * Declares every menu setting as a BepInEx config entry and keeps them both in a display-ordered
 * list and in a key lookup. The constructor binds the menu, item and visual settings, then
 * registers feature toggles and numeric multipliers tab by tab; Options holds them in registration
 * order. Patches and the menu read values through On and Get, and changes stay in memory until
 * Save writes the file.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using UnityEngine;
using ValheimModProject.Shared;
using ValheimModProject.UI;

namespace ValheimModProject.Config
{
/// <summary>
/// One registered setting: a toggle fills Boolean and leaves Number null, a numeric option does the
/// reverse, and Min, Max and Default matter only for numbers.
/// </summary>
public sealed class FeatureOption
{
    /// <summary>
    /// Key is the config key inside the section named by Tab.
    /// </summary>
    public string Key, Tab, Label, Help;
    public float Min, Max, Default;
    public bool Toggle;
    public ConfigEntry<bool> Boolean;
    public ConfigEntry<float> Number;
}

public sealed class MenuConfig
{
    private readonly ConfigFile file;
    private readonly Dictionary<string, FeatureOption> byKey = new Dictionary<string, FeatureOption>();

    /// <summary>
    /// Options and byKey hold the same objects; the list keeps display order and the dictionary
    /// gives lookup by key.
    /// </summary>
    public readonly List<FeatureOption> Options = new List<FeatureOption>();
    public readonly ConfigEntry<UnityEngine.KeyCode> ToggleKey;
    public readonly ConfigEntry<float> Scale, X, Y, EspRed, EspGreen, EspBlue;
    public readonly ConfigEntry<int> ExpertMaximum;
    public readonly ConfigEntry<bool> Expert, ShowOverlay;
    /// <summary>
    /// Built fresh on each read from the three channel settings, each limited to 0 to 1.
    /// </summary>
    public Color EspNameColor { get { return new Color(EspRed.Value, EspGreen.Value, EspBlue.Value); } }

    public MenuConfig(ConfigFile file)
    {
        this.file = file;
        // Values set through the menu are not written on every change; Save or ResetFeatures
        // writes them all at once.
        file.SaveOnConfigSet = false;
        ToggleKey = file.Bind("Menu", "ToggleKey", UnityEngine.KeyCode.Insert, "Button that opens and closes the menu. Left-click closes outside the menu so inside clicks can operate controls.");
        // AcceptableValueRange makes BepInEx clamp out-of-range values, so Scale stays within 0.65
        // to 1.65.
        Scale = file.Bind("Menu", "Scale", 1f, new ConfigDescription("Additional UI scale. Resolution scaling is automatic.", new AcceptableValueRange<float>(0.65f, 1.65f)));
        X = file.Bind("Menu", "X", 0.15f, "Window position as a fraction of available screen width.");
        Y = file.Bind("Menu", "Y", 0.12f, "Window position as a fraction of available screen height.");
        Expert = file.Bind("Items", "ExpertMode", false, "Allows per-instance quality beyond the game's normal maximum.");
        // The expert quality ceiling is clamped to 1 to 100000, with 10000 by default.
        ExpertMaximum = file.Bind("Items", "ExpertQualityMaximum", SafeValues.DefaultExpertQualityMaximum, new ConfigDescription("Maximum expert quality; unsafe item calculations are still rejected.", new AcceptableValueRange<int>(1, SafeValues.HardQualityMaximum)));
        ShowOverlay = file.Bind("Visual", "Overlay", false, "Display FPS, coordinates, biome, time and entity count.");
        EspRed = file.Bind("Visual", "EspRed", 0.44f, new ConfigDescription("Red channel of ESP name and distance text.", new AcceptableValueRange<float>(0f, 1f)));
        EspGreen = file.Bind("Visual", "EspGreen", 0.91f, new ConfigDescription("Green channel of ESP name and distance text.", new AcceptableValueRange<float>(0f, 1f)));
        EspBlue = file.Bind("Visual", "EspBlue", 0.67f, new ConfigDescription("Blue channel of ESP name and distance text.", new AcceptableValueRange<float>(0f, 1f)));
        // Each definition is Key:Label; the key names the config entry and is what the patches
        // pass to On.
        Flags("PLAYER", "God:God Mode", "Invulnerable:Invulnerability", "Health:Unlimited Health", "Stamina:Unlimited Stamina", "Eitr:Unlimited Eitr", "Fly:Fly", "Ghost:Ghost", "Noclip:Noclip", "NoFall:No Fall Damage", "Encumbrance:Ignore Encumbrance", "Food:Freeze Food Timers", "Rested:Keep Rested", "Durability:Infinite Durability");
        Number("PLAYER", "HealthRegen", "Extra health per second", 0, 0, 100);
        Number("PLAYER", "StaminaRegen", "Stamina regen multiplier", 1, 0, 20);
        Number("PLAYER", "EitrRegen", "Eitr regen multiplier", 1, 0, 20);
        Number("PLAYER", "MoveSpeed", "Movement speed multiplier", 1, 0.1f, 10);
        Number("PLAYER", "RunSpeed", "Run speed multiplier", 1, 0.1f, 10);
        Number("PLAYER", "SwimSpeed", "Swim speed multiplier", 1, 0.1f, 10);
        Number("PLAYER", "Jump", "Jump force multiplier", 1, 0.1f, 10);
        Number("PLAYER", "FlySpeed", "Flight speed", 20, 1, 100);
        Number("PLAYER", "Carry", "Carry weight override (0 = default)", 0, 0, 100000);
        Number("PLAYER", "Pickup", "Pickup range override (0 = default)", 0, 0, 30);
        Flags("COMBAT", "OneHit:One Hit Kill (hostiles)", "NoStagger:No Stagger", "Ammo:Unlimited Ammo", "NoAttackStamina:No Attack Stamina", "NoBlockStamina:No Block Stamina");
        Number("COMBAT", "Damage", "Damage multiplier", 1, 0, 100);
        Number("COMBAT", "Melee", "Melee damage multiplier", 1, 0, 100);
        Number("COMBAT", "Ranged", "Ranged damage multiplier", 1, 0, 100);
        Number("COMBAT", "Magic", "Magic damage multiplier", 1, 0, 100);
        Number("COMBAT", "Incoming", "Incoming damage multiplier", 1, 0, 10);
        Number("COMBAT", "Knockback", "Knockback multiplier", 1, 0, 10);
        Number("COMBAT", "BowDraw", "Bow draw speed multiplier", 1, 1, 20);
        Number("COMBAT", "AttackSpeed", "Attack animation speed multiplier", 1, 0.25f, 5);
        Number("COMBAT", "Parry", "Parry multiplier", 1, 0, 20);
        Number("COMBAT", "Backstab", "Backstab multiplier", 1, 0, 20);
        Flags("SKILLS", "NoSkillLoss:Disable Skill Loss", "FreezeSkills:Freeze Skills");
        Number("SKILLS", "SkillGain", "Skill gain multiplier", 1, 0, 100);
        Flags("POWERS", "PowerCooldown:No Power Cooldown");
        Flags("BUILDING", "NoBuildCost:No Build Cost", "NoWorkbench:No Workbench Requirement", "Hammer:Unlimited Hammer Durability", "Placement:Ignore Placement Restrictions", "Overlap:Allow Overlap", "Support:Structural Support Override");
        Number("BUILDING", "BuildDistance", "Build distance override (0 = default)", 0, 0, 100);
        Number("BUILDING", "Rotation", "Rotation step in degrees", 22.5f, 0.5f, 90);
        Flags("CRAFTING", "NoCraftCost:No Craft Cost", "NoUpgradeCost:No Upgrade Cost", "RepairStation:Repair Without Station", "CraftStation:Craft Without Station", "StationLevel:Ignore Station Level", "InstantCraft:Instant Craft");
        Flags("UTILITIES", "FreezeAI:Freeze Nearby AI", "PlantAnywhere:Plant Anywhere", "BoatHealth:Boat Health Protection", "FavorableWind:Favorable Sailing Wind");
        // A minimum of 1 keeps Plants a safe divisor for grow time and keeps Taming from slowing
        // taming down.
        Number("UTILITIES", "Taming", "Taming speed multiplier", 1, 1, 100);
        Number("UTILITIES", "Breeding", "Breeding time multiplier", 1, 1, 100);
        Number("UTILITIES", "Plants", "Plant growth multiplier", 1, 1, 100);
        Number("UTILITIES", "Fermenter", "Fermenter speed multiplier", 1, 1, 100);
        Number("UTILITIES", "Smelter", "Smelter / kiln speed multiplier", 1, 1, 100);
        Number("UTILITIES", "BoatSpeed", "Boat sail force multiplier", 1, 0.25f, 5);
        Number("UTILITIES", "FreecamSpeed", "Freecam speed", 20, 1, 150);
        Number("UTILITIES", "Fov", "Camera FOV override (0 = default)", 0, 0, 120);
        Number("UTILITIES", "CameraDistance", "Camera distance override (0 = default)", 0, 0, 50);
        Number("UTILITIES", "Radius", "Nearby action radius", 25, 1, 100);
        Flags("UTILITIES", "EspItems:ESP Dropped Items", "EspCreatures:ESP Creatures", "EspResources:ESP Resources", "EspContainers:ESP Containers", "EspPortals:ESP Portals", "EspStations:ESP Stations", "EspBosses:ESP Bosses", "EspObjects:ESP Important Objects");
    }

    /// <summary>
    /// Splits at the first colon, so a label may contain colons but a definition without one
    /// throws; a repeated key throws at byKey.Add.
    /// </summary>
    void Flags(string tab, params string[] definitions)
    {
        foreach (string definition in definitions)
        {
            int separator = definition.IndexOf(':');
            string key = definition.Substring(0, separator);
            FeatureOption option = new FeatureOption { Key = key, Label = definition.Substring(separator + 1), Tab = tab, Toggle = true, Help = HelpText.Feature(key) };
            // Toggles always default to off.
            option.Boolean = file.Bind(tab, key, false, option.Help);
            Options.Add(option);
            byKey.Add(key, option);
        }
    }
    void Number(string tab, string key, string label, float initial, float min, float max)
    {
        // Example: Taming gets its feature help followed by " Default: 1. Range: 1 to 100."
        string help = HelpText.Feature(key) + " Default: " + initial + ". Range: " + min + " to " + max + ".";
        // The description carries the same range, so BepInEx clamps stored and assigned values to
        // Min through Max.
        FeatureOption option = new FeatureOption { Key = key, Label = label, Tab = tab, Default = initial, Min = min, Max = max,
            Help = help, Number = file.Bind(tab, key, initial, new ConfigDescription(help, new AcceptableValueRange<float>(min, max))) };
        Options.Add(option);
        byKey.Add(key, option);
    }

    /// <summary>
    /// Unknown keys and numeric keys both read as off rather than throwing.
    /// </summary>
    public bool On(string key) { FeatureOption option; return byKey.TryGetValue(key, out option) && option.Toggle && option.Boolean.Value; }
    /// <summary>
    /// Throws for an unknown key, and for a toggle key, whose Number is null.
    /// </summary>
    public float Get(string key) { return byKey[key].Number.Value; }
    /// <summary>
    /// Throws for an unknown key or for a numeric key.
    /// </summary>
    public void Set(string key, bool value) { byKey[key].Boolean.Value = value; }
    /// <summary>
    /// Switches every toggle off and returns every number to its registered default, then writes
    /// the file once.
    /// </summary>
    public void ResetFeatures()
    {
        foreach (FeatureOption option in Options)
        {
            if (option.Toggle) option.Boolean.Value = false; else option.Number.Value = option.Default;
        }
        Save();
    }
    public void Save() { file.Save(); }
}
}
