/*
 * Harmony patches that shorten crossbow reloads and can scale damage and force by the same reload
 * percentage. They can also soften recoil and stagger, keep a crossbow loaded while it is slung,
 * and pause a reload instead of clearing it. backLeftWeaponLoaded is set when the local player
 * loads a crossbow and cleared on equip, unequip or firing. It is kept across show and hide, and
 * while it is set GetWeaponLoadingTime returns 0.25. bypassAction is set in the run, jump and
 * dodge prefixes and reset in their postfixes, so the ClearActionQueue prefix keeps the reload
 * only during those calls.
 */
using BepInEx;
using HarmonyLib;
using soldavex.ModSdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace soldavex.ValheimMods
{    
	[BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    [BepInProcess("valheim.exe")]
    [BepInProcess("valheim_server.exe")]   
    public class FastArbalest : BaseUnityPlugin
    {
        private static FastArbalest _modInstance;
        internal const string PLUGIN_NAME = "FastArbalest";
        internal const string PLUGIN_VERSION = "1.0.1";
        internal const string PLUGIN_GUID = "soldavex.valheim_mod.fastarbalest";

        public static string UNIQUE_ID = "FastArbalest_1847_";
        /// <summary>
        /// Drop prefab names that IsCrossbow accepts even though their skill type is not Crossbows.
        /// </summary>
        internal static List<string> crossbowLikeThings = new List<string>() { "StaffLightning", "GrapplingHook" };
        internal static float originalReloadTime = -1f;
        /// <summary>
        /// Not None only while a CheckRun, OnJump or UpdateDodge call is pausing a reload. The
        /// ClearActionQueue prefix reads it to decide whether to keep the reload.
        /// </summary>
        internal static BypassableAction bypassAction = BypassableAction.None;
        private HarmonyLib.Harmony harmony;
        internal static bool backRightWeaponLoaded = false;
        /// <summary>
        /// True while the local player's crossbow counts as loaded for slinging. It is a single
        /// flag that all the patches below share, not a value stored per item.
        /// </summary>
        internal static bool backLeftWeaponLoaded = false;
        internal static DelegatedConfigEntry<Logging.LogLevels> debugLevel = null;

        public static Logging Log;
        
        public static FastArbalest GetInstance()
        {
            return _modInstance;
        }

        void Awake()
        {
            _modInstance = this;
            // The Harmony id is the plugin GUID, so UnpatchSelf in OnDestroy removes the patches
            // applied under that id.
            harmony = new Harmony(Info.Metadata.GUID);
            harmony.PatchAll(Assembly.GetExecutingAssembly());
            // Log is created inside ConfigureMod, so the Log.Info call must come after it.
            ConfigureMod();
            Log.Info("Awake");
        }

        private void ConfigureMod()
        {
            Log = Logging.GetLogger(Logging.LogLevels.Info, PLUGIN_NAME);
            // Server configuration is set up before the entries are bound, and the watcher is
            // created only after Cfg.BepInExConfig has bound them.
            ServerConfiguration.Instance.Setup(Config, _modInstance);
            Cfg.BepInExConfig(_modInstance);
            ServerConfiguration.Instance.CreateConfigWatcher();
        }

        void OnDestroy()
        {
            harmony.UnpatchSelf();
        }

        /// <summary>
        /// Records which movement is suspending a reload; the ClearActionQueue prefix only tells
        /// None apart from the rest.
        /// </summary>
        public enum BypassableAction 
        { 
            None, 
            Running, 
            Jumping, 
            Dodging 
        }

        private static bool IsCrossbow(ItemDrop.ItemData weapon)
        {
            // An item qualifies in three ways: it has the Crossbows skill; it has skill None, item
            // type Bow and a listed prefab name; or it has ElementalMagic and a listed prefab
            // name, whatever its item type. A Bow with skill None and any unlisted prefab name
            // does not qualify.
            return weapon.m_shared.m_skillType == Skills.SkillType.Crossbows
                || (weapon.m_shared.m_skillType == Skills.SkillType.None
                    && weapon.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow
                    && crossbowLikeThings.Contains(weapon.m_dropPrefab.name))
                || (weapon.m_shared.m_skillType == Skills.SkillType.ElementalMagic
                    && crossbowLikeThings.Contains(weapon.m_dropPrefab.name));
        }

        private static bool isPlayerReloading(Player player) 
        {
            // Only the front of the action queue is checked, and a null or empty queue counts as
            // not reloading.
            return player.m_actionQueue != null && player.m_actionQueue.Count > 0 && player.m_actionQueue[0].m_type == Player.MinorActionData.ActionType.Reload;
        }

        /* Patch Humanoid so we know we have a loaded weapon */

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
        static class Humanoid_EquipItem_Patch
        {
            [HarmonyPrefix]
            static void Humanoid_EquipItem_Prefix(Humanoid __instance, ItemDrop.ItemData item, bool triggerEquipEffects)
            {
                // Other characters equipping items must not change the local player's flag.
                if (__instance is Player && __instance == Player.m_localPlayer) 
                {
                    backLeftWeaponLoaded = false; // if we equip something directly, it won't be loaded
                }
            }
        }

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UnequipItem))]
        static class Humanoid_UnequipItem_Patch
        {
            [HarmonyPrefix]
            static void Humanoid_UnequipItem_Prefix(Humanoid __instance)
            {
                if (__instance is Player && __instance == Player.m_localPlayer) 
                {
                    backLeftWeaponLoaded = false; // If we unequip, we don't know what, just that this isn't it.
                }
            }
        }

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.ShowHandItems))]
        static class Humanoid_ShowHandItems_Patch
        {
            [HarmonyPrefix]
            static void Humanoid_ShowHandItems_Prefix(Humanoid __instance, ref bool __state)
            {
                Log.Debug("Humanoid_ShowHandItems_Patch_Prefix");
                // Harmony passes __state from prefix to postfix, so the flag's value from before
                // the original runs is carried across it.
                __state = backLeftWeaponLoaded;
            }

            [HarmonyPostfix]
            static void Humanoid_ShowHandItems_Postfix(Humanoid __instance, ref bool __state)
            {
                // Restoring the saved value undoes any change made to the flag while hand items
                // are shown, so showing them never changes whether the crossbow counts as loaded.
                backLeftWeaponLoaded = __state;
            }
        }

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.HideHandItems))]
        static class Humanoid_HideHandItems_Patch
        {
            [HarmonyPrefix]
            static void Humanoid_HideHandItems_Prefix(Humanoid __instance, ref bool __state)
            {
                Log.Debug("Humanoid_HideHandItems_Patch_Prefix");
                __state = backLeftWeaponLoaded;
            }

            [HarmonyPostfix]
            static void Humanoid_HideHandItems_Postfix(Humanoid __instance, ref bool __state)
            {
                // Same save-and-restore as ShowHandItems, so hiding a loaded crossbow leaves the
                // flag as it was.
                backLeftWeaponLoaded = __state;
            }
        }

        /* Patch Attack so we know we fired a loaded weapon */

        [HarmonyPatch(typeof(Attack), nameof(Attack.ProjectileAttackTriggered))]
        static class Attack_ProjectileAttackTriggered_Patch
        {
            [HarmonyPrefix]
            static void Attack_ProjectileAttackTriggered_Prefix(Attack __instance)
            {
                Log.Debug("Attack_ProjectileAttackTriggered_Patch_Prefix");
                // The local player firing uses up the load.
                if (__instance.m_character == Player.m_localPlayer)
                {
                    backLeftWeaponLoaded = false;
                }
            }
        }

        /* Patch Player so we know we loaded a weapon */

        [HarmonyPatch(typeof(Player), nameof(Player.SetWeaponLoaded))]
        static class Player_SetWeaponLoaded_Patch
        {
            [HarmonyPostfix]
            static void Player_SetWeaponLoaded_Postfix(Player __instance, ItemDrop.ItemData weapon)
            {
                // This patch only ever sets the flag. With Sling Loaded off or a weapon that is
                // not a crossbow, loading leaves the flag unchanged.
                if (weapon != null && Cfg.slingLoaded.Value && IsCrossbow(weapon))
                {
                    Log.Debug("Setting crossbow loaded");
                    backLeftWeaponLoaded = true;
                }
            }
        }

        /* Patch ItemData so we affect the reload time */

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetWeaponLoadingTime))]
        static class ItemData_GetWeaponLoadingTime_Patch
        {
            static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                // While the flag is set, the game's loading time is replaced outright and the
                // percentage scaling below is skipped.
                if (backLeftWeaponLoaded)
                {
                    Log.Debug("Crossbow already loaded");
                    __result = 0.25f; // Show/hide for two handers; 0.25 gives smooth swim transition
                    return;
                }
                var skillAdjusted = __result;
                // __result already holds the skill-adjusted time. For example, 4.0 s at Reload
                // Rate 50 becomes 4.0 × 0.5 = 2.0 s, and the 10 to 100 range keeps the factor
                // between 0.1 and 1.
                __result *= (Cfg.reloadSpeed.Value / 100f);
                Log.Debug($"Base reload time {__instance.m_shared.m_attack.m_reloadTime}. Skill adjusted reload time {skillAdjusted}. Fast Arbalest adjusted time {__result}");
            }
        }

        /* Patch Attack so we can get a handle on damage and recoil */

        [HarmonyPatch(typeof(Attack), nameof(Attack.OnAttackTrigger))]
        static class Attack_OnAttackTrigger_Patch
        {
            [HarmonyPrefix]
            static void Attack_OnAttackTrigger_Prefix(Attack __instance)
            {
                Log.Debug("Attack_OnAttackTrigger_Patch_Prefix");
                // Applies only to the local player with a Crossbows-skill weapon; the
                // crossbow-like items from IsCrossbow are not included here.
                if (__instance.m_character == Player.m_localPlayer && __instance.m_weapon.m_shared.m_skillType == Skills.SkillType.Crossbows)
                {
                    if (Cfg.proportionalDamage.Value)
                    {
                        // Uses the same factor as the reload time, so Reload Rate 40 multiplies
                        // this attack's force by 0.4.
                        float reloadAmount = (Cfg.reloadSpeed.Value / 100f);
                        __instance.m_forceMultiplier *= reloadAmount;
                    }

                    if (Cfg.realisticRecoil.Value)
                    {
                        __instance.m_recoilPushback *= 0.1f; // recoil
                    }

                    if (Cfg.realisticKnockback.Value)
                    {
                        // Halves the stagger multiplier, for example from 1.0 to 0.5.
                        __instance.m_staggerMultiplier /= 2f;
                    }
                }
            }
        }

        /* Patch SEMan so we can get a handle on damage */

        [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyAttack))]
        static class SEMan_ModifyAttack_Patch
        {
            /* postfix so as not to interfere with power / perfect hit / backstab feedback */
            static void Postfix(
                SEMan __instance,
                Skills.SkillType skill,
                ref HitData hitData)
            {
                Log.Trace("SEMan_ModifyAttack_Patch prefix");
                if (__instance.m_character == Player.m_localPlayer)
                {
                    if (Cfg.proportionalDamage.Value)
                    {
                        var weapon = (__instance.m_character as Player).m_currentAttack.GetWeapon();
                        // The lightning staff is matched by its shared name because its skill is
                        // not Crossbows.
                        if (skill == Skills.SkillType.Crossbows || weapon.m_shared.m_name == "$item_staff_lightning")
                        {
                            // For example, Reload Rate 30 turns a 100-point hit into 30, pairing a
                            // 30% reload time with 30% damage.
                            hitData.m_damage.Modify(Cfg.reloadSpeed.Value / 100f);
                            Log.Debug("Damage modified");
                        }
                    }
                }
            }
        }

        /* Patch Player to allow loaded attacks to be paused */

        [HarmonyPatch(typeof(Player), nameof(Player.UpdateActionQueue))]
        static class Player_UpdateActionQueue_Patch
        {
            [HarmonyPrefix]
            static void Player_UpdateActionQueue_Prefix(Player __instance, float dt)
            {
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.CheckRun))]
        static class Player_CheckRun_Patch
        {
            [HarmonyPrefix]
            static void Player_CheckRun_Prefix(Player __instance)
            {
                // Acts only while running, with Pausable Reload on and a reload at the front of
                // the queue.
                if (__instance.m_run && Cfg.reloadPause.Value && isPlayerReloading(__instance))
                {
                    Log.Trace("Pausing reload on run");
                    bypassAction = BypassableAction.Running;
                    // Sets the queue pause to 0.5 s rather than adding to it.
                    __instance.m_actionQueuePause = 0.5f;
                }
            }

            [HarmonyPostfix]
            static void Player_CheckRun_Postfix(Player __instance)
            {
                // Reset once CheckRun returns, so ClearActionQueue calls made elsewhere behave
                // normally.
                bypassAction = BypassableAction.None;
            }
        }
        [HarmonyPatch(typeof(Player), nameof(Player.ClearActionQueue))]
        static class Player_ClearActionQueue_Patch
        {
            [HarmonyPrefix]
            static bool Player_ClearActionQueue_Prefix(Player __instance)
            {
                // Returning true runs the original method unchanged.
                if (!Cfg.reloadPause.Value || bypassAction == BypassableAction.None)
                {
                    // Not doing pausibleReload, return to normal functioning
                    return true;
                }
                Log.Trace("Overriding ClearActionQueue to keep reload");
                // Removes only the first action that is not a reload. The break ends the loop
                // right after Remove, so the loop never steps on over the changed queue.
                foreach (var action in __instance.m_actionQueue)
                {
                    if (action.m_type != Player.MinorActionData.ActionType.Reload)
                    {
                        __instance.m_actionQueue.Remove(action);
                        break;
                    }
                }
                // Returning false skips the original, so the reload stays queued.
                return false;
            }
        }
        [HarmonyPatch(typeof(Player), nameof(Player.OnJump))]
        static class Player_OnJump_Patch
        {
            [HarmonyPrefix]
            static void Player_OnJump_Prefix(Player __instance)
            {
                Log.Debug("Player_OnJump_Patch_Prefix");
                // Unlike CheckRun there is no run-state test, so any jump during a queued reload
                // pauses it.
                if (Cfg.reloadPause.Value && isPlayerReloading(__instance))
                {
                    Log.Debug("Pausing reload on jump");
                    bypassAction = BypassableAction.Jumping;
                    // Adds to any pause already pending, so a pending 0.5 s becomes 1.0 s.
                    __instance.m_actionQueuePause += 0.5f;
                }
            }

            [HarmonyPostfix]
            static void Player_OnJump_Postfix(Player __instance)
            {
                bypassAction = BypassableAction.None;
            }
        }
        [HarmonyPatch(typeof(Player), nameof(Player.UpdateDodge))]
        static class Player_UpdateDodge_Patch
        {
            [HarmonyPrefix]
            static void Player_UpdateDodge_Prefix(Player __instance)
            {
                // Acts only when a dodge is queued (m_queuedDodgeTimer above zero) and a reload is
                // at the front of the queue.
                if (__instance.m_queuedDodgeTimer > 0f && Cfg.reloadPause.Value && isPlayerReloading(__instance))
                {
                    Log.Debug("Pausing reload on dodge");
                    bypassAction = BypassableAction.Dodging;
                    // Dodging sets the longest pause, 1.5 s, and replaces any pending value.
                    __instance.m_actionQueuePause = 1.5f;
                }
            }

            [HarmonyPostfix]
            static void Player_UpdateDodge_Postfix(Player __instance)
            {
                bypassAction = BypassableAction.None;
            }
        }
    } /* FastArbalest */
} /* namespace */
