/*
 * Checks one game method per feature key, with the key on and then off, against the live player
 * that the Session base class provides. Number and Flag write values straight into P.Settings, so
 * the tests skip the menu and read results only from game calls, reflection on private members, or
 * inventory counts. Inside each test the steps run in sequence and share the player's state, so
 * each assertion depends on what the earlier lines left behind. For example, stamina is read once,
 * and after the "off" call it is expected to be exactly 20 lower.
 */
using System.Linq;
using UnityEngine;
using ValheimModProject.Core;
using Xunit;

namespace ValheimModMenu.Tests
{
    /// <summary>
    /// Each feature key changes what its game method returns or does while it is on, and leaves it
    /// as it was when off; grouped by tab.
    /// </summary>
    public sealed class FeatureTests : Session
    {
        /// <summary>
        /// Takes the first option whose Key matches and sets its Number.Value. First throws if no
        /// option has that key, so a misspelled key fails the test instead of changing nothing.
        /// </summary>
        void Number(string key, float value) => P.Settings.Options.First(x => x.Key == key).Number.Value = value;
        /// <summary>
        /// Flag goes through Settings.Set, while Number writes the option's value directly.
        /// </summary>
        void Flag(string key, bool on) => P.Settings.Set(key, on);

        /// <summary>
        /// Stamina and Food are each checked on and then off. Each "off" assertion expects the full
        /// amount to come off the value read before the "on" call, so the "on" call must have left
        /// that value unchanged.
        /// </summary>
        [Fact]
        public void PlayerKeysSpareStaminaFallsWeightAndFood()
        {
            float stamina = Player.GetStamina();
            Flag("Stamina", true); Player.UseStamina(20f);
            Assert.Equal(stamina, Player.GetStamina());
            Flag("Stamina", false); Player.UseStamina(20f);
            Assert.Equal(stamina - 20f, Player.GetStamina());
            // The hit type is set to Fall so that only NoFall can account for the health staying
            // the same.
            var fall = Hit(5f); fall.m_hitType = HitData.HitType.Fall;
            float health = Player.GetHealth();
            Flag("NoFall", true); Player.Damage(fall);
            Assert.Equal(health, Player.GetHealth());
            // A carry value of 1 followed by Tick makes the player encumbered. No Tick follows the
            // Encumbrance flag, so that key must take effect when IsEncumbered is called.
            Number("Carry", 1f); Tick();
            Assert.True(Player.IsEncumbered());
            Flag("Encumbrance", true);
            Assert.False(Player.IsEncumbered());
            Player.EatFood(Player.GetInventory().GetAllItems().First(x => x.m_dropPrefab.name == "Raspberry"));
            float left = Player.GetFoods()[0].m_time;
            // UpdateFood is private and is reached through reflection with a step of 30. With Food
            // off, the timer of the first food is expected to fall by exactly 30.
            Flag("Food", true); Reflect.Call(Player, "UpdateFood", 30f, false);
            Assert.Equal(left, Player.GetFoods()[0].m_time);
            Flag("Food", false); Reflect.Call(Player, "UpdateFood", 30f, false);
            Assert.Equal(left - 30f, Player.GetFoods()[0].m_time);
        }

        /// <summary>
        /// With Incoming at 0.5, a hit of 4 must remove 2 health, compared to three decimal places.
        /// </summary>
        [Fact]
        public void CombatKeysForStaggerStaminaAmmoDrawAndIncomingHits()
        {
            Flag("NoStagger", true); Player.Stagger(Vector3.forward);
            Assert.False(Player.IsStaggering());
            Flag("NoStagger", false); Player.Stagger(Vector3.forward);
            Assert.True(Player.IsStaggering());
            Number("Incoming", 0.5f);
            float health = Player.GetHealth();
            Player.Damage(Hit(4f));
            Assert.Equal(health - 2f, Player.GetHealth(), 3);
            P.Items.Spawn(new ValheimModProject.Services.SpawnItemRequest { Prefab = "Bow" });
            var bow = Player.GetInventory().GetAllItems().First(x => x.m_dropPrefab.name == "Bow");
            Player.EquipItem(bow, false);
            var arrows = Player.GetInventory().GetAllItems().First(x => x.m_dropPrefab.name == "ArrowWood");
            int count = arrows.m_stack; float stamina = Player.GetStamina();
            Flag("Ammo", true); Flag("NoAttackStamina", true);
            Assert.True(Player.StartAttack(null, false));
            Assert.Equal(count, arrows.m_stack);
            Assert.Equal(stamina, Player.GetStamina());
            // The 60 frames let the first attack finish, so the second StartAttack can begin and
            // use one arrow.
            Host.Frames(60); Flag("Ammo", false);
            Assert.True(Player.StartAttack(null, false));
            Assert.Equal(count - 1, arrows.m_stack);
            Host.Frames(60);
            // After two frames of holding, the draw must lie strictly between 0 and 1, so scaling
            // can be seen. BowDraw 4 clamps at 1: a draw of 0.1 reads 0.4, and a draw of 0.3 reads
            // 1.
            Player.SetAttackHold(true); Host.Frames(2);
            float draw = Player.GetAttackDrawPercentage();
            Assert.InRange(draw, 0.01f, 0.99f);
            Number("BowDraw", 4f);
            Assert.Equal(Mathf.Min(1f, draw * 4f), Player.GetAttackDrawPercentage(), 3);
        }

        [Fact]
        public void SkillKeysKeepSkillsOnDeathAndScaleGain()
        {
            // Run is fetched through the private GetSkill. Level and accumulator are compared as a
            // tuple, so a gain of 0 must change neither value.
            var skills = Player.GetSkills();
            var run = (Skills.Skill)Reflect.Call(skills, "GetSkill", Skills.SkillType.Run);
            var before = (run.m_level, run.m_accumulator);
            Number("SkillGain", 0f); skills.RaiseSkill(Skills.SkillType.Run, 1f);
            Assert.Equal(before, (run.m_level, run.m_accumulator));
            Number("SkillGain", 1f); skills.RaiseSkill(Skills.SkillType.Run, 1f);
            Assert.NotEqual(before, (run.m_level, run.m_accumulator));
            // A lethal hit through the game's damage path: the player is dead when the skills drop.
            float swords = skills.GetSkillLevel(Skills.SkillType.Swords);
            Flag("NoSkillLoss", true); Player.Damage(Hit(1000f));
            Assert.True(Player.IsDead());
            Assert.Equal(swords, Player.GetSkills().GetSkillLevel(Skills.SkillType.Swords));
            // The dead player is replaced by restarting the host. The second half then expects
            // Swords to fall below the level read before the restart.
            Host.Dispose(); Host = Start();
            Flag("NoSkillLoss", false); Player.Damage(Hit(1000f));
            Assert.True(Player.GetSkills().GetSkillLevel(Skills.SkillType.Swords) < swords);
        }

        [Fact]
        public void BuildingKeysForStationsPlacementReachAndCost()
        {
            // The forge needs a station and resources. With both keys on it can be built, yet
            // m_craftingStation stays set, so the check is passed over rather than the piece being
            // changed.
            var table = P.Databases.Pieces.First(x => x.Id == "forge").Piece;
            Assert.False(Player.HaveRequirements(table, Player.RequirementMode.CanBuild));
            Flag("NoWorkbench", true); Flag("NoBuildCost", true);
            Assert.True(Player.HaveRequirements(table, Player.RequirementMode.CanBuild));
            Assert.NotNull(table.m_craftingStation);
            int wood = Player.GetInventory().CountItems("Wood");
            Assert.True(wood > 0);
            // NoBuildCost also covers ConsumeResources, so paying for a wood wall leaves the Wood
            // count as it was.
            Player.ConsumeResources(P.Databases.Pieces.First(x => x.Id == "woodwall").Piece.m_resources, 0);
            Assert.Equal(wood, Player.GetInventory().CountItems("Wood"));
            Number("BuildDistance", 40f); Number("Rotation", 5f);
            // Placement values are read from private fields after UpdatePlacementGhost runs.
            // Setting BuildDistance to 0 must stop the 40 from being applied.
            Reflect.Call(Player, "UpdatePlacementGhost", false);
            Assert.Equal(40f, Reflect.Get<float>(Player, "m_maxPlaceDistance"));
            Assert.Equal(5f, Reflect.Get<float>(Player, "m_placeRotationDegrees"));
            Number("BuildDistance", 0f); Reflect.Call(Player, "UpdatePlacementGhost", false);
            Assert.NotEqual(40f, Reflect.Get<float>(Player, "m_maxPlaceDistance"));
        }

        [Fact]
        public void CraftingKeysForUpgradesStationLevelRepairAndTimer()
        {
            // The shield is checked at quality 2, which is an upgrade. NoUpgradeCost alone fails,
            // and standing near the workbench still fails, until StationLevel also passes. At
            // quality 1 the shield still needs NoCraftCost, and the sword recipe still needs
            // CraftStation.
            var recipe = ObjectDB.instance.m_recipes.First(x => x.m_item.name == "SwordIron");
            var shield = ObjectDB.instance.m_recipes.First(x => x.m_item.name == "ShieldWood");
            // Free materials leave the station and its level required.
            Flag("NoUpgradeCost", true);
            Assert.False(Player.HaveRequirements(shield, false, 2));
            Player.SetCraftingStation(Near<CraftingStation>("piece_workbench"));
            Assert.False(Player.HaveRequirements(shield, false, 2));
            Flag("StationLevel", true);
            Assert.True(Player.HaveRequirements(shield, false, 2));
            Assert.False(Player.HaveRequirements(shield, false, 1));
            Flag("NoCraftCost", true);
            Assert.True(Player.HaveRequirements(shield, false, 1));
            Assert.False(Player.HaveRequirements(recipe, false, 1));
            var gui = InventoryGui.instance;
            var sword = Player.GetInventory().GetAllItems().First(x => x.m_dropPrefab.name == "SwordIron");
            Assert.False((bool)Reflect.Call(gui, "CanRepair", sword));
            Flag("RepairStation", true);
            Assert.True((bool)Reflect.Call(gui, "CanRepair", sword));
            Flag("InstantCraft", true);
            int shields = Player.GetInventory().GetAllItems().Count(x => x.m_dropPrefab.name == "ShieldWood"), wood = Player.GetInventory().CountItems("Wood");
            // With InstantCraft on, one frame after OnCraftPressed adds a shield. NoCraftCost is
            // still on, so the Wood count stays the same.
            gui.SelectRecipe(shield, null); gui.OnCraftPressed(); Host.Frames(1);
            Assert.Equal(shields + 1, Player.GetInventory().GetAllItems().Count(x => x.m_dropPrefab.name == "ShieldWood"));
            Assert.Equal(wood, Player.GetInventory().CountItems("Wood"));
            Flag("CraftStation", true);
            Assert.True(Player.HaveRequirements(recipe, false, 1));
        }
    }
}
