/*
 * Binds the mod's BepInEx settings and keeps each entry in a static field that the Harmony patches
 * read through .Value. BepInExConfig creates each DelegatedConfigEntry and then assigns the
 * ConfigEntry returned by Config.Bind. It must run after FastArbalest.Log exists, because it sets
 * the log level. ChangeLogging keeps that level in step with later edits.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using soldavex.ModSdk;
using System;
using System.Linq;
using UnityEngine;
using static soldavex.ValheimMods.FastArbalest;

namespace soldavex.ValheimMods
{
    class Cfg
    {
        /// <summary>
        /// Each of these stays null until BepInExConfig runs, so reading .Value before then throws
        /// a NullReferenceException.
        /// </summary>
        public static DelegatedConfigEntry<bool> proportionalDamage = null;
        public static DelegatedConfigEntry<int> reloadSpeed = null;
        public static DelegatedConfigEntry<bool> reloadPause = null;
        public static DelegatedConfigEntry<bool> slingLoaded = null;
        public static DelegatedConfigEntry<bool> realisticRecoil = null;
        public static DelegatedConfigEntry<bool> realisticKnockback = null;
        public static DelegatedConfigEntry<bool> disableJumpPause = null;
        public static DelegatedConfigEntry<Logging.LogLevels> debugLevel = null;

        /// <summary>
        /// Declared above keyConfigItemDefault because static field initializers run in text order,
        /// so the array already exists when the shortcut is built from it.
        /// </summary>
        private static KeyCode[] keyModifiers = { KeyCode.LeftAlt };

        public static KeyboardShortcut keyConfigItemDefault = new KeyboardShortcut(KeyCode.T, keyModifiers);

        public static void BepInExConfig(BaseUnityPlugin _instance)
        {
            // ChangeLogging is passed as the callback so that later edits of LogLevel reach it.
            debugLevel = new DelegatedConfigEntry<Logging.LogLevels>(
                defaultValue: false,
                configurationCallback: ChangeLogging);
            debugLevel.ConfigEntry = _instance.Config.Bind(
                "Utility", "LogLevel", Logging.LogLevels.Info,
                "Controls the level of information contained in the log");
            // Applies the bound value once at startup; ChangeLogging handles any change after
            // that.
            Log.LogLevel = debugLevel.Value;

            proportionalDamage = new DelegatedConfigEntry<bool>(defaultValue: true);
            proportionalDamage.ConfigEntry = _instance.Config.Bind(
                "General", "Proportional Damage", true,
                "Reduces damage proportionaly to the Reload Rate to maintain DPS, e.g. a 50% reload time results in 50% of full damage. Also reduces recoil by the same proportion.@");

            reloadSpeed = new DelegatedConfigEntry<int>(defaultValue: true);
            // AcceptableValueRange keeps the value between 10 and 100, and the patches divide it
            // by 100. For example, 50 gives a factor of 0.5 that is applied to reload time and,
            // when enabled, to damage and force.
            reloadSpeed.ConfigEntry = _instance.Config.Bind(
                "General", "Reload Rate", 100,
                new ConfigDescription("Percentage of 'normal' time to reload the Crossbow, from 10 to 100, e.g. 50 is 50% of the reload time of a 'regular' Crossbow.@",
                    new AcceptableValueRange<int>(10, 100)));

            reloadPause = new DelegatedConfigEntry<bool>(defaultValue: true);
            reloadPause.ConfigEntry = _instance.Config.Bind(
                "General", "Pausable Reload", false,
                "Pauses reload action when running, jumping or dodging, rather than restarting it.@");

            slingLoaded = new DelegatedConfigEntry<bool>(defaultValue: true);
            slingLoaded.ConfigEntry = _instance.Config.Bind(
                "General", "Sling Loaded", false,
                "Allows slinging a crossbow on your back (show/hide or swim) while loaded. Unslinging does not require a reload before use.@");

            realisticRecoil = new DelegatedConfigEntry<bool>(defaultValue: true);
            realisticRecoil.ConfigEntry = _instance.Config.Bind(
                "Realism", "Realistic Recoil", false,
                "Removes recoil (except for a small jolt), in line with the actual physics of a crossbow.@");

            realisticKnockback = new DelegatedConfigEntry<bool>(defaultValue: true);
            realisticKnockback.ConfigEntry = _instance.Config.Bind(
                "Realism", "Realistic Knockback", false,
                "Adjusts Valheim's Arbalest 'knockback' to be more in line with a sharp piercing weapon.@");
        }

        public static void ChangeLogging(object s, EventArgs e)
        {
            // Cast so the changed key and its new boxed value can go into the debug message.
            var args = e as SettingChangedEventArgs;
            Log.Debug($"ChangeLog {args.ChangedSetting.Definition.Key} to {args.ChangedSetting.BoxedValue}");
            // The level comes from debugLevel.Value, not from the event arguments.
            Log.LogLevel = debugLevel.Value;
        }
    }
}
