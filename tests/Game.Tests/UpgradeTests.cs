// Buying a system upgrade on the upgrades page: holding its button sends the unlock command.
using System.Linq;
using System.Reflection;
using DG.Tweening;
using Game.Context;
using Game.Hud.SystemUpgrades;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class UpgradeTests
    {
        private readonly GameFixture game;

        public UpgradeTests(GameFixture game)
        {
            this.game = game;
        }

        // The pointer over the button, pressed for the given seconds and released, as the event system sends it.
        private static void Hold(SystemUpgradeButton button, float seconds)
        {
            PointerEventData left = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            button.OnPointerEnter(left);
            button.OnPointerDown(left);
            float end = UnityEngine.Time.time + seconds;
            GameFixture.Frames(() => UnityEngine.Time.time >= end, 1000);
            button.OnPointerUp(left);
            button.OnPointerClick(left);
            button.OnPointerExit(left);
        }

        // The menu button opens the upgrades page: the button of a green upgrade of the given tier, neither installed nor
        // waiting for another upgrade.
        private static SystemUpgradeButton OpenUpgrades(System.Func<int, bool> tier)
        {
            Ctx.Deps.UI.MenuButtonsController.SystemUpgradesClicked();
            GameFixture.Frames(30);
            Assert.True(Ctx.Deps.MenuController.SystemUpgradesShown);
            return Object.FindObjectsOfType<SystemUpgradeButton>().First(b => b.ShownUpgrade.Type == ResearchController.ResearchType.Green
                && tier(b.ShownUpgrade.Tier) && !b.ShownUpgrade.Researched && string.IsNullOrEmpty(b.ShownUpgrade.Parent));
        }

        private static void CloseUpgrades()
        {
            Ctx.Deps.UI.MenuButtonsController.SystemUpgradesClicked();
            GameFixture.Frames(30);
        }

        // Released before its hold time the button buys nothing; held through it, the upgrade is researched, its points
        // are paid and the install plays (its particles at the end).
        [Fact]
        public void HoldingAnUpgradeButtonBuysIt()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                Score.Wallet wallet = Ctx.Deps.GameControllers.Wallet;
                SystemUpgradeButton button = OpenUpgrades(tier => tier == 1);
                ResearchController.ResearchItem item = button.ShownUpgrade;
                wallet.AddResearchPointsPrimary(item.PrimaryPointsNeeded + 1 - wallet.ResearchPointsPrimary);
                ParticleSystem install = button.GetComponentInChildren<ParticleSystem>();

                Hold(button, 0.5f);
                Assert.False(item.Researched);
                Assert.Equal(item.PrimaryPointsNeeded + 1, wallet.ResearchPointsPrimary);

                Hold(button, 1.1f);
                Assert.True(item.Researched);
                Assert.Equal(1, wallet.ResearchPointsPrimary);
                Assert.False(install.isPlaying);
                GameFixture.Frames(120);
                Assert.True(install.isPlaying);
                CloseUpgrades();
            });
        }

        // Held without enough points, the upgrade is refused with the locked shake; an upgrade of a tier not yet
        // reached is refused even with the points (the unlock command itself does not check the tier).
        [Fact]
        public void HoldingAnUnaffordableOrTierLockedUpgradeIsRefused()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                Score.Wallet wallet = Ctx.Deps.GameControllers.Wallet;
                SystemUpgradeButton button = OpenUpgrades(tier => tier == 1);
                wallet.AddResearchPointsPrimary(button.ShownUpgrade.PrimaryPointsNeeded - 1 - wallet.ResearchPointsPrimary);
                Sequence shake = (Sequence)typeof(SystemUpgradeButton).GetField("lockedUpgradeClickedAnimation", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(button);
                Hold(button, 1.1f);
                Assert.False(button.ShownUpgrade.Researched);
                Assert.True(shake.IsPlaying());
                Assert.Equal(button.ShownUpgrade.PrimaryPointsNeeded - 1, wallet.ResearchPointsPrimary);
                CloseUpgrades();

                int reached = Ctx.Deps.ResearchController.GetCurrentTier(ResearchController.ResearchType.Green);
                button = OpenUpgrades(tier => tier > reached);
                wallet.AddResearchPointsPrimary(button.ShownUpgrade.PrimaryPointsNeeded - wallet.ResearchPointsPrimary);
                Hold(button, 1.1f);
                Assert.False(button.ShownUpgrade.Researched);
                Assert.Equal(button.ShownUpgrade.PrimaryPointsNeeded, wallet.ResearchPointsPrimary);
                CloseUpgrades();
            });
        }
    }
}
