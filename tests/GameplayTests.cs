using soldavex.ValheimMods;
using Xunit;

namespace FastArbalest.Tests
{
    public class GameplayTests : PluginTest
    {
        private void Reload()
        {
            player.QueueReloadAction();
            // One step long enough to finish the queued reload in a single update.
            player.UpdateActionQueue(10f);
        }

        [Fact]
        public void ReloadRateScalesTheReloadTime()
        {
            Cfg.reloadSpeed.ConfigEntry.Value = 50;
            Assert.Equal(2f, crossbow.GetWeaponLoadingTime());
        }

        [Fact]
        public void ProportionalDamageScalesCrossbowAndLightningStaffHits()
        {
            Cfg.reloadSpeed.ConfigEntry.Value = 50;
            var staff = Weapon(Skills.SkillType.ElementalMagic, "$item_staff_lightning");
            var bow = Weapon(Skills.SkillType.Bows, "$item_bow");
            float Hit(ItemDrop.ItemData weapon)
            {
                Fire(player, weapon);
                var hit = new HitData();
                hit.m_damage.m_pierce = 100f;
                hit.m_damage.m_lightning = 100f;
                new SEMan(player).ModifyAttack(weapon.m_shared.m_skillType, ref hit);
                return hit.m_damage.m_pierce + hit.m_damage.m_lightning;
            }

            // At a rate of 50 with proportional damage on, the crossbow's force is halved, and its
            // hit of 200 (pierce 100 plus lightning 100) comes out as 100.
            Assert.Equal(0.5f, Fire(player, crossbow).m_forceMultiplier);
            Assert.Equal(100f, Hit(crossbow));
            // The lightning staff is scaled too, while a plain bow keeps the full 200.
            Assert.Equal(100f, Hit(staff));
            Assert.Equal(200f, Hit(bow));

            // Turning the setting off restores force 1 and the full 200 even at a rate of 50.
            Cfg.proportionalDamage.ConfigEntry.Value = false;
            Assert.Equal(1f, Fire(player, crossbow).m_forceMultiplier);
            Assert.Equal(200f, Hit(crossbow));
        }

        [Fact]
        public void RealisticRecoilAndKnockbackChangeTheLocalPlayersCrossbowOnly()
        {
            Cfg.realisticRecoil.ConfigEntry.Value = true;
            Cfg.realisticKnockback.ConfigEntry.Value = true;

            var attack = Fire(player, crossbow);
            Assert.Equal(1f, attack.m_recoilPushback);
            Assert.Equal(0.5f, attack.m_staggerMultiplier);
            // A player other than the local one keeps the crossbow's recoil of 10 and stagger of
            // 1.
            var other = Fire(new Player(), crossbow);
            Assert.Equal(10f, other.m_recoilPushback);
            Assert.Equal(1f, other.m_staggerMultiplier);
        }

        [Fact]
        public void SlingLoadedKeepsTheCrossbowLoadedThroughHideAndShow()
        {
            Reload();
            // Sling Loaded is off by default, so a reload alone leaves the flag false.
            Assert.False(soldavex.ValheimMods.FastArbalest.backLeftWeaponLoaded);

            Cfg.slingLoaded.ConfigEntry.Value = true;
            Reload();
            player.HideHandItems();
            player.ShowHandItems();
            Assert.True(soldavex.ValheimMods.FastArbalest.backLeftWeaponLoaded);
            Assert.Equal(0.25f, crossbow.GetWeaponLoadingTime());
            // Another player's shot does not spend the slung load, but equipping the crossbow
            // again clears it.
            Fire(new Player(), crossbow);
            Assert.True(soldavex.ValheimMods.FastArbalest.backLeftWeaponLoaded);
            player.EquipItem(crossbow);
            Assert.False(soldavex.ValheimMods.FastArbalest.backLeftWeaponLoaded);

            Reload();
            // A shot by the local player spends the load.
            Fire(player, crossbow);
            Assert.False(soldavex.ValheimMods.FastArbalest.backLeftWeaponLoaded);

            // Only a crossbow sets the flag. Reloading a bow leaves it false.
            player.EquipItem(Weapon(Skills.SkillType.Bows, "$item_bow"));
            Reload();
            Assert.False(soldavex.ValheimMods.FastArbalest.backLeftWeaponLoaded);
        }

        [Fact]
        public void PausableReloadKeepsTheReloadThroughRunJumpAndDodge()
        {
            void Interrupt(System.Action interrupt, float pause)
            {
                // Each round starts with an empty queue and no pause, so the results depend on the
                // interrupt alone.
                player.ClearActionQueue();
                player.m_actionQueuePause = 0f;
                player.QueueReloadAction();
                interrupt();
                // With the setting on, the reload stays queued and a pause is set: 0.5 s for run
                // and jump, 1.5 s for dodge. With it off, the queue is cleared and no pause is
                // set.
                Assert.Equal(Cfg.reloadPause.Value, player.m_actionQueue.Count == 1);
                Assert.Equal(Cfg.reloadPause.Value ? pause : 0f, player.m_actionQueuePause);
            }
            void Run()
            {
                player.m_run = true;
                player.CheckRun();
            }
            void Dodge()
            {
                player.m_queuedDodgeTimer = 1f;
                player.UpdateDodge(0.1f);
            }

            // On comes first, so the second round also checks that turning the setting off takes
            // effect.
            foreach (var on in new[] { true, false })
            {
                Cfg.reloadPause.ConfigEntry.Value = on;
                Interrupt(Run, 0.5f);
                Interrupt(player.OnJump, 0.5f);
                Interrupt(Dodge, 1.5f);
            }
        }
    }
}
