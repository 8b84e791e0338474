/*
 * Checks the plug-in's rules from the outside through the Session base, which gives each test its
 * own host, data folder and loaded plug-in. Each fact drives the menu by its visible labels or
 * calls the plug-in's services directly, then asserts on game objects, settings and notices. Steps
 * within a fact run in order, and many reverse an earlier step, such as moving an object back into
 * range, so the next assertion sees the intended state. Tick advances six frames before any check
 * that depends on the plug-in's periodic work.
 */
using System;
using System.Linq;
using UnityEngine;
using ValheimModProject.Patches;
using ValheimModProject.Services;
using Xunit;

namespace ValheimModMenu.Tests
{
    /// <summary>
    /// The rules, branches and error paths the jobs rest on, in the running plug-in.
    /// </summary>
    public sealed class RuleTests : Session
    {
        [Fact]
        public void GateActsOnlyForObjectsNearTheLocalPlayerAndOwnedHere()
        {
            // Near returns the first object whose name starts with the given text and never checks
            // distance, so the test places the wolf itself before each Gate check.
            var wolf = Near<Character>("Wolf");
            wolf.transform.position = Player.transform.position + Vector3.forward * 5f;
            Assert.True(Gate.Near(wolf));
            // Gate.Near has to accept the wolf at 5 units from the player and reject it at 200.
            wolf.transform.position = Player.transform.position + Vector3.forward * 200f;
            Assert.False(Gate.Near(wolf));
            wolf.transform.position = Player.transform.position + Vector3.forward * 5f;
            // Once the ZDO has another owner id, the wolf is refused even at 5 units, so both
            // distance and local ownership are required.
            wolf.GetComponent<ZNetView>().GetZDO().SetOwner(424242L);
            Assert.False(Gate.Near(wolf));
            P.Settings.Set("Invulnerable", true);
            Assert.True(Gate.On("Invulnerable"));
            // Leaving server mode makes Gate.On refuse the feature even though the setting is
            // still true, and the HOME tab then lists HEAL as disabled.
            ZNet.SetServer(false, false, false, "Midgard", "", ZNet.World);
            Assert.False(Gate.On("Invulnerable"));
            Open("HOME");
            Assert.Contains("[HEAL] (disabled)", Screen);
            ZNet.SetServer(true, false, false, "Midgard", "", ZNet.World);
        }

        [Fact]
        public void OneHitSparesTamedCreaturesAndMultipliersFollowTheAttackCategory()
        {
            P.Settings.Set("OneHit", true);
            var wolf = Near<Character>("Wolf");
            wolf.SetTamed(true);
            float health = wolf.GetHealth();
            // With OneHit on, a 1-point slash from the player must take exactly 1 health (to 3
            // decimals) from a tamed wolf.
            wolf.Damage(Hit(1f, Player));
            Assert.Equal(health - 1f, wolf.GetHealth(), 3);
            P.Settings.Set("OneHit", false);
            // With OneHit off and the ranged multiplier at 3, a 1-point hit marked as ranged takes
            // 3 more, so health minus 1 minus 3 gives the expected health minus 4.
            Open("COMBAT"); Slide("Ranged damage multiplier", 3f);
            var ranged = Hit(1f, Player); ranged.m_ranged = true;
            wolf.Damage(ranged);
            Assert.Equal(health - 4f, wolf.GetHealth(), 3);
        }

        [Fact]
        public void StatOverridesOutsideTheirRangeAreIgnored()
        {
            var sword = Player.GetInventory().GetAllItems().First(x => x.m_dropPrefab.name == "SwordIron");
            float slash = sword.GetDamage().m_slash, durability = sword.GetMaxDurability();
            // These overrides are written straight into custom data, bypassing SetStat, so the
            // read side must still ignore out-of-range damage and durability while applying armor
            // 7.
            sword.m_customData[ItemService.StatPrefix + "Damage"] = "5000";
            sword.m_customData[ItemService.StatPrefix + "Durability"] = "0";
            sword.m_customData[ItemService.StatPrefix + "Armor"] = "7";
            Assert.Equal(slash, sword.GetDamage().m_slash);
            Assert.Equal(durability, sword.GetMaxDurability());
            Assert.Equal(7f, sword.GetArmor());
            Assert.Throws<ArgumentException>(() => P.Items.SetStat(sword, "Damage", "5000"));
        }

        [Fact]
        public void ItemSpawnRefusesRequestsThatCannotBeMetBeforeCreatingAnything()
        {
            int before = Player.GetInventory().GetAllItems().Count;
            // The unchanged item count afterwards shows that no refused request added anything;
            // 6000 fails as an argument error and 3000 fails as an invalid operation.
            Assert.Throws<ArgumentException>(() => P.Items.Spawn(new SpawnItemRequest { Prefab = "Resin", Quantity = 6000 }));
            Assert.Throws<InvalidOperationException>(() => P.Items.Spawn(new SpawnItemRequest { Prefab = "Resin", Quantity = 3000 }));
            Assert.Throws<ArgumentException>(() => P.Items.Spawn(new SpawnItemRequest { Prefab = "Resin", Quantity = 300, OversizedStack = true }));
            Assert.Throws<ArgumentException>(() => P.Items.Spawn(new SpawnItemRequest { Prefab = "SwordIron", Quality = 9 }));
            Assert.Equal(before, Player.GetInventory().GetAllItems().Count);
            // With Expert on, the same 300-item oversized stack is accepted and becomes the last
            // inventory item.
            P.Settings.Expert.Value = true;
            P.Items.Spawn(new SpawnItemRequest { Prefab = "Resin", Quantity = 300, OversizedStack = true });
            Assert.Equal(300, Player.GetInventory().GetAllItems().Last().m_stack);
        }

        [Fact]
        public void CreatureSpawnLimitsAndUndoOfObjectsOwnedElsewhere()
        {
            var boar = P.Databases.Creatures.First(x => x.Id == "Boar");
            var player = P.Databases.Prefabs.FirstOrDefault(x => x.Prefab.GetComponent<Player>() != null);
            // The later call with 2 and 3 shows that the second argument is the count and the
            // third is the level, so a count of 51 and a level of 1001 must both be rejected.
            Assert.Throws<ArgumentException>(() => P.World.Spawn(boar, 51, 1, 5f, false, false, ""));
            Assert.Throws<ArgumentException>(() => P.World.Spawn(boar, 1, 1001, 5f, false, false, ""));
            if (player != null) Assert.Throws<InvalidOperationException>(() => P.World.Spawn(player, 1, 1, 5f, false, false, ""));
            P.World.Spawn(boar, 2, 3, 5f, false, false, "");
            var spawned = P.World.History.Single().Objects.ToList();
            Assert.Equal(3, spawned[0].GetComponent<Character>().GetLevel());
            // The second boar gets another owner id, so Undo removes only the first; Unity's
            // overloaded equality makes the destroyed one compare equal to null.
            spawned[1].GetComponent<ZNetView>().GetZDO().SetOwner(424242L);
            P.World.Undo(false);
            Assert.True(spawned[0] == null);
            Assert.False(spawned[1] == null);
            Assert.Equal("Removed 1 spawned objects. 1 owned elsewhere were left.", P.Runtime.Notice);
        }

        [Fact]
        public void ProductionMultipliersRestoreTheOriginalOutOfRangeAndOnReset()
        {
            var fermenter = Near<Fermenter>("fermenter");
            float original = fermenter.m_fermentationDuration;
            // At speed 4 the duration is divided by 4, so a duration of 100 becomes 25.
            Open("UTILITIES"); Slide("Fermenter speed multiplier", 4f); Tick();
            Assert.Equal(original / 4f, fermenter.m_fermentationDuration, 3);
            // Moving the fermenter 500 units away and ticking puts the original duration back;
            // moving it back applies the multiplier again.
            fermenter.transform.position += Vector3.forward * 500f; Tick();
            Assert.Equal(original, fermenter.m_fermentationDuration);
            fermenter.transform.position -= Vector3.forward * 500f; Tick();
            Assert.Equal(original / 4f, fermenter.m_fermentationDuration, 3);
            P.Settings.ResetFeatures(); P.World.Restore();
            Assert.Equal(original, fermenter.m_fermentationDuration);
        }

        [Fact]
        public void NoclipFliesWithoutCollisionsAndReturnsToWhereItBegan()
        {
            Vector3 start = Player.transform.position;
            Open("PLAYER"); Click("Noclip"); Tick();
            var body = Player.GetComponent<Rigidbody>();
            Assert.True(Player.InDebugFlyMode());
            Assert.False(body.detectCollisions);
            // The player is moved 50 units up while flying, and turning noclip off must return it
            // to the starting position.
            Player.transform.position = start + Vector3.up * 50f;
            Click("Noclip"); Tick();
            Assert.True(body.detectCollisions);
            Assert.False(Player.InDebugFlyMode());
            Assert.Equal(start, Player.transform.position);
        }

        [Fact]
        public void RecentItemsMoveToTheFrontWithoutDuplicatesAndKeepAHundred()
        {
            for (int i = 0; i < 105; i++) P.State.Recent("item" + i);
            // item50 is re-added after 105 entries, so the list has to stay at 100 with item50
            // first and present only once.
            P.State.Recent("item50");
            Assert.Equal(100, P.State.Data.Recent.Count);
            Assert.Equal("item50", P.State.Data.Recent[0]);
            Assert.Single(P.State.Data.Recent, x => x == "item50");
        }

        [Fact]
        public void AttackSpeedScalesTheAttackAndPutsThePreviousRateBack()
        {
            Open("COMBAT"); Slide("Attack animation speed multiplier", 2f);
            Player.EquipItem(Player.GetInventory().GetAllItems().First(x => x.m_dropPrefab.name == "SwordIron"), false);
            var animator = Player.GetComponentInChildren<Animator>();
            // The animator runs at 2 while the attack lasts; after 60 frames the attack has ended
            // and the speed is back at 1.
            Assert.True(Player.StartAttack(null, false));
            Assert.Equal(2f, animator.speed);
            Host.Frames(60);
            Assert.False(Player.InAttack());
            Assert.Equal(1f, animator.speed);
        }

        [Fact]
        public void KeyCaptureEscapeCancelsAndPickerSearchFilters()
        {
            // Pressing Escape during key capture keeps Insert as the menu key, posts a notice and
            // leaves the menu open.
            Open("SETTINGS"); Click("SET MENU KEY"); Host.Press(KeyCode.Escape);
            Assert.Equal(KeyCode.Insert, P.Settings.ToggleKey.Value);
            Assert.Equal("Menu key unchanged.", P.Runtime.Notice);
            Assert.True(P.Menu.IsOpen);
            Click("ITEMS"); Click("Show: All items  ▾"); Type("Choose Show", "rec");
            // SkipWhile keeps only the lines from the picker heading onward, so matches elsewhere
            // on screen don't count; typing "rec" must keep Recent items and drop Favorites.
            var picker = Screen.Split('\n').SkipWhile(l => l != "Choose Show").ToList();
            Assert.Contains("[Recent items]", picker);
            Assert.DoesNotContain("[Favorites]", picker);
        }
    }
}
