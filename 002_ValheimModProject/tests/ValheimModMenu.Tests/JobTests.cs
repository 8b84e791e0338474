/*
 * Drives the loaded plug-in through its menu, using the Session helpers Open, Click, Type, Slide,
 * Confirm and Host.Press, and then checks the game objects or saved files that each action should
 * change. Every test goes from a tab's button labels to a state the game can observe: time scale,
 * health, inventory stacks, skill levels, global keys, player position, or files under Data. Some
 * tests dispose and restart Host partway through, to show that settings and state survive a
 * restart, or to get a fresh live player after a death. Labels are matched as exact strings, so
 * changing a button's text will break these tests.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ValheimModMenu.Tests
{
    /// <summary>
    /// One test a job, through Plugin, MenuWindow and MenuTabs as the
    /// plug-in joins them in the stand-in host.
    /// </summary>
    public sealed class JobTests : Session
    {
        /// <summary>
        /// Startup must log the load line and report "OK" for every patch. PAUSE sets the time
        /// scale to 0, and a scene change must close the menu and bring the time scale back to 1.
        /// </summary>
        [Fact]
        public void LoadsPatchesRestoresOnSceneChangeAndUnpatchesOnShutdown()
        {
            Assert.Contains(BepInEx.Logging.Logger.RecentLines, l => l.Contains("Valheim Mod Menu 1.0.2 loaded. Press Insert."));
            Assert.NotEmpty(P.Runtime.PatchStatus);
            Assert.All(P.Runtime.PatchStatus, x => Assert.Equal("OK", x.Value));
            Open("WEATHER"); Click("PAUSE");
            Assert.Equal(0f, Time.timeScale);
            Host.Scene();
            Assert.False(P.Menu.IsOpen);
            Assert.Equal(1f, Time.timeScale);
            var damage = AccessTools.Method(typeof(Character), "Damage");
            Assert.NotNull(Harmony.GetPatchInfo(damage));
            // After Dispose, Damage must have no prefixes left. GetPatchInfo can return null once
            // nothing is patched, so an empty collection stands in for null before the check.
            Host.Dispose(); Host = null;
            Assert.Empty(Harmony.GetPatchInfo(damage)?.Prefixes ?? new System.Collections.ObjectModel.ReadOnlyCollection<Patch>(new Patch[0]));
            Assert.True(File.Exists(Path.Combine(Data, "com.valheimmodproject.menu.cfg")));
        }

        /// <summary>
        /// Escape closes the open confirm dialog first and keeps the menu open. A second Escape
        /// then closes the menu.
        /// </summary>
        [Fact]
        public void KeyOpensMenuEscapeClosesModalThenMenuAndPickersChoose()
        {
            Host.Press(KeyCode.Insert);
            Assert.True(P.Menu.IsOpen);
            Click("ITEMS"); Click("Show: All items  ▾");
            Assert.Contains("Choose Show", Screen);
            Click("Favorites");
            Assert.Contains("[Show: Favorites  ▾]", Screen);
            Click("DEBUG");
            Click("UNDO LAST SPAWN");
            Assert.Contains("Confirm action", Screen);
            Host.Press(KeyCode.Escape);
            Assert.DoesNotContain("Confirm action", Screen);
            Assert.True(P.Menu.IsOpen);
            Host.Press(KeyCode.Escape);
            Assert.False(P.Menu.IsOpen);
        }

        /// <summary>
        /// With the menu closed, a left click starts a sword attack. The 30 frames let that attack
        /// end before the menu opens and a second click is expected to do nothing.
        /// </summary>
        [Fact]
        public void OpenMenuAndItsClosingClickKeepTheirClicksFromTheGame()
        {
            Player.EquipItem(Player.GetInventory().GetAllItems().First(x => x.m_dropPrefab.name == "SwordIron"), false);
            Host.Press(KeyCode.Mouse0);
            Assert.True(Player.InAttack());
            Host.Frames(30); Host.Press(KeyCode.Insert);
            Host.Press(KeyCode.Mouse0);
            Assert.False(Player.InAttack());
            // Once the toggle key is Mouse0, a click at (1900, 20) closes the menu. That same
            // click must not start an attack.
            P.Settings.ToggleKey.Value = KeyCode.Mouse0;
            Input.mousePosition = new Vector3(1900f, 20f); Host.Press(KeyCode.Mouse0);
            Assert.False(P.Menu.IsOpen);
            Assert.False(Player.InAttack());
        }

        [Fact]
        public void HomeShowsCountsAndHeals()
        {
            Open("HOME");
            // The summary line is matched exactly, including its counts, against the world the
            // session builds.
            Assert.Contains("17 items   •   5 creatures   •   38 registered prefabs", Screen);
            Click("HEAL");
            Assert.Equal(Player.GetMaxHealth(), Player.GetHealth());
            Assert.Equal("Player healed.", P.Runtime.Notice);
        }

        [Fact]
        public void PlayerTogglesAndNumbersTakeEffect()
        {
            Open("PLAYER");
            float speed = Player.m_speed;
            // Tick runs after the slider so the speed multiplier is applied to m_speed. Setting it
            // back to 1 must return exactly the original speed.
            Click("God Mode"); Click("Invulnerability"); Slide("Movement speed multiplier", 2f); Tick();
            Assert.True(Player.InGodMode());
            Assert.Equal(speed * 2f, Player.m_speed);
            float health = Player.GetHealth();
            Player.Damage(Hit(5f));
            Assert.Equal(health, Player.GetHealth());
            Click("God Mode"); Click("Invulnerability"); Slide("Movement speed multiplier", 1f); Tick();
            Assert.False(Player.InGodMode());
            Assert.Equal(speed, Player.m_speed);
        }

        [Fact]
        public void ItemSpawnerSplitsStacksAndKeepsRecentAndFavorites()
        {
            Open("ITEMS"); Click("Resin  /  Resin");
            // A quantity of 250 spawns stacks of 100, 100 and 50. SPAWN AGAIN repeats the last
            // request, which brings the total to 500.
            Type("Quantity", "250"); Click("SPAWN ITEM");
            Assert.Equal(new[] { 100, 100, 50 }, Player.GetInventory().GetAllItems().Where(x => x.m_dropPrefab.name == "Resin").Select(x => x.m_stack));
            Click("FAVORITE");
            Assert.Contains("Resin", P.State.Data.Favorites);
            Assert.Equal("Resin", P.State.Data.Recent[0]);
            Click("SPAWN AGAIN");
            Assert.Equal(500, Player.GetInventory().GetAllItems().Where(x => x.m_dropPrefab.name == "Resin").Sum(x => x.m_stack));
        }

        [Fact]
        public void InventoryEditsInstanceAndStatOverridesTakeEffect()
        {
            Open("INVENTORY");
            var sword = Player.GetInventory().GetAllItems().First(x => x.m_dropPrefab.name == "SwordIron");
            float slash = sword.GetDamage().m_slash;
            Click("Iron sword   ×1   Q2");
            // A damage multiplier of 3 must triple the sword's slash damage, compared to three
            // decimal places.
            Type("Damage multiplier", "3"); Host.Click("SET");
            Assert.Equal(slash * 3f, sword.GetDamage().m_slash, 3);
            Type("Stack", "1"); Type("Quality", "3"); Click("APPLY INSTANCE EDITS");
            Assert.Equal(3, sword.m_quality);
            // DUPLICATE and DELETE act on the selected sword, taking the count from one to two and
            // then back to one.
            Click("DUPLICATE");
            Assert.Equal(2, Player.GetInventory().GetAllItems().Count(x => x.m_dropPrefab.name == "SwordIron"));
            Confirm("DELETE");
            Assert.Single(Player.GetInventory().GetAllItems(), x => x.m_dropPrefab.name == "SwordIron");
        }

        [Fact]
        public void CombatScalesOutgoingHitsAndOneHitKillsHostiles()
        {
            Open("COMBAT");
            Slide("Damage multiplier", 2f); Click("One Hit Kill (hostiles)");
            var wolf = Near<Character>("Wolf");
            var boar = Near<Character>("Boar");
            float boarHealth = boar.GetHealth();
            // With the damage multiplier at 2, a hit of 1 from the player takes 2 health from the
            // passive boar. The wolf is hostile, so the same hit kills it.
            boar.Damage(Hit(1f, Player));
            Assert.Equal(boarHealth - 2f, boar.GetHealth(), 3);
            wolf.Damage(Hit(1f, Player));
            // The comparison uses Unity's equality, where a destroyed object compares equal to
            // null, so a wolf removed after death also passes.
            Assert.True(wolf == null || wolf.IsDead());
        }

        [Fact]
        public void SkillsSetAndGainFollowTheMenu()
        {
            Open("SKILLS");
            // MAX raises Blocking to 100. RESET ALL sets Swords to 0, and with Freeze on, raising
            // Swords by 1000 must leave it at 0.
            Click("MAX");
            Assert.Equal(100f, P.Players.SkillLevel(Skills.SkillType.Blocking));
            Confirm("RESET ALL");
            Assert.Equal(0f, P.Players.SkillLevel(Skills.SkillType.Swords));
            Click("Freeze Skills");
            Player.GetSkills().RaiseSkill(Skills.SkillType.Swords, 1000f);
            Assert.Equal(0f, Player.GetSkills().GetSkillLevel(Skills.SkillType.Swords));
        }

        [Fact]
        public void PowersAndStatusEffects()
        {
            Open("POWERS");
            Click("ACTIVATE POWER");
            Assert.True(Player.m_guardianPowerCooldown > 0f);
            Click("RESET COOLDOWN");
            Assert.Equal(0f, Player.m_guardianPowerCooldown);
            Click("APPLY");
            Assert.NotEmpty(Player.GetSEMan().GetStatusEffects());
            Confirm("CLEAR ACTIVE EFFECTS");
            Assert.Empty(Player.GetSEMan().GetStatusEffects());
        }

        [Fact]
        public void CreatureSpawnedTamedWithItsNameThenUndone()
        {
            Open("CREATURES"); Click("Boar / Boar / Passive Tameable");
            Click("Tamed, when a Tameable component is present"); Type("Pet name", "Hildir"); Click("SPAWN CREATURES");
            // History is expected to hold exactly one spawn with exactly one object. Single throws
            // if there are more.
            var spawned = P.World.History.Single().Objects.Single();
            Assert.True(spawned.GetComponent<Character>().IsTamed());
            Assert.Equal("Hildir", spawned.GetComponent<Tameable>().GetText());
            // The undo is confirmed from the DEBUG tab. It must destroy the object, which then
            // compares equal to null under Unity's rules, and leave the history empty.
            Click("DEBUG"); Confirm("UNDO LAST SPAWN");
            Assert.True(spawned == null);
            Assert.Empty(P.World.History);
        }

        [Fact]
        public void BuildingCostAndPieceSelection()
        {
            Open("BUILDING");
            var wall = P.Databases.Pieces.First(x => x.Id == "woodwall").Piece;
            // Removing all Wood makes sure that the wall's requirement check passes only because
            // of No Build Cost.
            Player.GetInventory().GetAllItems().RemoveAll(x => x.m_dropPrefab.name == "Wood");
            Assert.False(Player.HaveRequirements(wall, Player.RequirementMode.CanBuild));
            Click("No Build Cost");
            Assert.True(Player.HaveRequirements(wall, Player.RequirementMode.CanBuild));
            Click("UNLOCK PIECES");
            Assert.Equal("Discovered current build pieces.", P.Runtime.Notice);
        }

        [Fact]
        public void CraftingCostsAndStations()
        {
            Open("CRAFTING");
            var recipe = ObjectDB.instance.m_recipes.First(x => x.m_item.name == "SwordIron");
            Assert.False(Player.HaveRequirements(recipe, false, 1));
            Click("No Craft Cost"); Click("Craft Without Station");
            Assert.True(Player.HaveRequirements(recipe, false, 1));
            // The private RequiredCraftingStation and IsPlayer are called through reflection, and
            // both must return true with the two toggles on.
            Assert.True((bool)ValheimModProject.Core.Reflect.Call(Player, "RequiredCraftingStation", recipe, 1, true));
            Assert.True((bool)ValheimModProject.Core.Reflect.Call(Player, "IsPlayer"));
            Click("SHOW OUTPUT IN ITEM SPAWNER");
            Assert.Equal("ITEMS", P.Menu.CurrentTab);
        }

        [Fact]
        public void WorldKeysAndEvents()
        {
            Open("WORLD");
            // Adding, removing and starting an event all go through Confirm, so each needs its
            // dialog to be accepted.
            Type("Key and optional value", "nobuildcost"); Confirm("ADD / SET KEY");
            Assert.Contains("nobuildcost", ZoneSystem.instance.GetGlobalKeys());
            Confirm("REMOVE KEY");
            Assert.DoesNotContain("nobuildcost", ZoneSystem.instance.GetGlobalKeys());
            Confirm("START EVENT");
            Assert.NotNull(RandEventSystem.instance.GetCurrentRandomEvent());
        }

        [Fact]
        public void WeatherTimeOfDayWindAndReset()
        {
            // NOON turns on the debug time of day at 0.5. RESET TIME turns it off again.
            Open("WEATHER"); Click("NOON");
            Assert.True(EnvMan.instance.m_debugTimeOfDay);
            Assert.Equal(0.5f, EnvMan.instance.m_debugTime);
            Click("RESET TIME");
            Assert.False(EnvMan.instance.m_debugTimeOfDay);
            Click("STRONG");
            Assert.Contains("strength 1", P.Runtime.Notice);
        }

        [Fact]
        public void BookmarkSavedRenamedKeptAcrossRestartAndTeleportedTo()
        {
            Open("MAP / TELEPORT");
            // The bookmark is saved, renamed, and then read back after a restart. It must come
            // back as a single entry with the new name.
            Type("Bookmark / pin name", "Home"); Click("SAVE BOOKMARK");
            Type("Bookmark / pin name", "Old forge"); Click("RENAME");
            Host.Dispose(); Host = Start();
            Assert.Equal("Old forge", Assert.Single(P.State.Data.Bookmarks).Name);
            Open("MAP / TELEPORT");
            Type("X", "100"); Type("Y", "40"); Type("Z", "100"); Confirm("TELEPORT TO XYZ");
            Assert.Equal(100f, Player.transform.position.x);
            Confirm("TELEPORT");
            Assert.Equal(10f, Player.transform.position.x);
            Click("SELECT ON MAP");
            Assert.False(P.Menu.IsOpen);
            // SELECT ON MAP closes the menu. A middle click at (900, 500) picks the destination
            // and reopens the menu, and confirming moves the player there and clears the pending
            // destination.
            Input.mousePosition = new Vector3(900f, 500f); Host.Press(KeyCode.Mouse2);
            Assert.True(P.Menu.IsOpen);
            Vector3 picked = P.World.PendingMapDestination;
            Confirm("CONFIRM MAP TELEPORT");
            Assert.Equal(picked, Player.transform.position);
            Assert.False(P.World.HasMapDestination);
        }

        [Fact]
        public void UtilitiesRefillAndEspLabelsWhileClosed()
        {
            Open("UTILITIES");
            var fire = Near<Fireplace>("fire_pit");
            // The fuel is set to 0 on the ZDO so that the refill has to raise it to m_maxFuel,
            // checked to two decimal places.
            fire.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_fuel, 0f);
            Click("REFILL FIRES / TORCHES");
            Assert.Equal(fire.m_maxFuel, fire.GetComponent<ZNetView>().GetZDO().GetFloat(ZDOVars.s_fuel), 2);
            // ESP labels are checked after 45 frames. The menu is then closed with Insert, and a
            // "Wolf" line ending in "m" must still be drawn on screen.
            Click("ESP Creatures"); Host.Frames(45);
            Assert.Contains(P.World.Esp, x => x.Label == "Wolf");
            Host.Press(KeyCode.Insert);
            Assert.Contains(Host.Screen().Split('\n'), l => l.StartsWith("Wolf  ") && l.EndsWith("m"));
        }

        [Fact]
        public void DebugDumpsAndReport()
        {
            Open("DEBUG");
            // The patch line shows the same count on both sides of the slash. The item dump must
            // have 17 lines.
            Assert.Contains("Patch registration: " + P.Runtime.PatchStatus.Count + "/" + P.Runtime.PatchStatus.Count, Screen);
            Click("SAVE LOCAL DUMP");
            Assert.Equal(17, File.ReadAllLines(Path.Combine(Data, "ValheimModProject", "dump-items.txt")).Length);
        }

        [Fact]
        public void SettingsKeyCaptureScaleAndReset()
        {
            Open("SETTINGS");
            // The captured F7 replaces the toggle key. Resetting the feature settings clears God
            // but keeps F7, because pressing F7 afterwards closes the open menu.
            Click("SET MENU KEY"); Host.Press(KeyCode.F7);
            Assert.Equal(KeyCode.F7, P.Settings.ToggleKey.Value);
            Slide("UI scale 1.00", 1.2f);
            Assert.Equal(1.2f, P.Settings.Scale.Value, 3);
            P.Settings.Set("God", true);
            Confirm("RESET FEATURE SETTINGS");
            Assert.False(P.Settings.On("God"));
            Host.Press(KeyCode.F7);
            Assert.False(P.Menu.IsOpen);
        }

        [Fact]
        public void UnreadableStateIsSetAsideAndDefaultsUsed()
        {
            Open("ITEMS"); Click("Wood  /  Wood"); Click("FAVORITE");
            Host.Dispose(); Host = Start();
            Assert.Contains("Wood", P.State.Data.Favorites);
            // Host is disposed and cleared before the state file is corrupted. The restart must
            // then load defaults and set the bad file aside as exactly one file whose name starts
            // with "state.json.unreadable-".
            Host.Dispose(); Host = null;
            File.WriteAllText(Path.Combine(Data, "ValheimModProject", "state.json"), "{ not json");
            Host = Start();
            Assert.Empty(P.State.Data.Favorites);
            Assert.Single(Directory.GetFiles(Path.Combine(Data, "ValheimModProject"), "state.json.unreadable-*"));
        }
    }
}
