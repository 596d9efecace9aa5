/*
 * Base fixture for plug-in tests. Each test instance gets its own random temp folder as the config
 * path, a new plug-in component and a local player holding a crossbow. Dispose destroys the
 * component and deletes the folder. Weapon builds bow-type items with a 4-second reload, and Fire
 * runs one attack for a character.
 */
using BepInEx;
using soldavex.ValheimMods;
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The patches, Cfg and the loaded flag are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FastArbalest.Tests
{
    /// <summary>
    /// Loads the plug-in as the host does, with its config file in a folder of its own, and puts a
    /// crossbow into the local player's hand.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        protected readonly string configDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        protected readonly Player player = new Player();
        protected readonly ItemDrop.ItemData crossbow = Weapon(Skills.SkillType.Crossbows, "$item_crossbow_arbalest");
        protected soldavex.ValheimMods.FastArbalest plugin;

        protected PluginTest()
        {
            // Must come before the component is created, so that the plug-in's config file is made
            // in this test's folder at ConfigPath.
            Paths.ConfigPath = configDir;
            plugin = new GameObject("BepInEx_Manager").AddComponent<soldavex.ValheimMods.FastArbalest>();
            Player.m_localPlayer = player;
            player.EquipItem(crossbow);
        }

        protected string ConfigPath => Path.Combine(configDir, "soldavex.valheim_mod.fastarbalest.cfg");

        protected static ItemDrop.ItemData Weapon(Skills.SkillType skill, string name)
        {
            var weapon = new ItemDrop.ItemData();
            weapon.m_shared.m_skillType = skill;
            weapon.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Bow;
            weapon.m_shared.m_name = name;
            // Tests compare results against this 4-second base reload. At a reload speed of 50 the
            // loading time comes out as 2.
            weapon.m_shared.m_attack.m_reloadTime = 4f;
            return weapon;
        }

        protected Attack Fire(Humanoid character, ItemDrop.ItemData weapon)
        {
            // Stored as the character's current attack before it is triggered.
            var attack = new Attack { m_character = character, m_weapon = weapon, m_recoilPushback = 10f };
            character.m_currentAttack = attack;
            attack.OnAttackTrigger();
            return attack;
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(plugin);
            // Deletes recursively, so the folder goes even with the config file still in it.
            Directory.Delete(configDir, true);
        }
    }
}
