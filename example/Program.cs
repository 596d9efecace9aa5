// The host's part: loads the plug-in as BepInEx does inside the game, plays a short session with a
// crossbow in the local player's hand, then destroys the plug-in.
using BepInEx;
using soldavex.ValheimMods;
using System;
using UnityEngine;

// Set before the plug-in is made, because its base constructor puts the config file under this
// folder.
Paths.ConfigPath = args.Length > 0 ? args[0] : "BepInEx/config";
var plugin = new GameObject("BepInEx_Manager").AddComponent<FastArbalest>();

var crossbow = new ItemDrop.ItemData();
crossbow.m_shared.m_name = "$item_crossbow_arbalest";
crossbow.m_shared.m_skillType = Skills.SkillType.Crossbows;
crossbow.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Bow;
crossbow.m_shared.m_attack.m_reloadTime = 4f;
crossbow.m_shared.m_attack.m_recoilPushback = 10f;
var player = new Player();
// The tests show that recoil and knockback change only the local player's crossbow, so this is set
// before the attack.
Player.m_localPlayer = player;
player.EquipItem(crossbow);
Console.WriteLine($"Reload time: {crossbow.GetWeaponLoadingTime()} s");

foreach (var (name, interrupt) in new (string, Action)[]
{
    ("running", () => { player.m_run = true; player.CheckRun(); player.m_run = false; }),
    ("a jump", player.OnJump),
    ("a dodge", () => { player.m_queuedDodgeTimer = 0.5f; player.UpdateDodge(0.1f); })
})
{
    // Zero the pause each round. A pause left by the last interrupt would make UpdateActionQueue
    // only count it down and never advance the reload.
    player.m_actionQueuePause = 0f;
    player.QueueReloadAction();
    // A 0.1 s step starts the reload but does not finish it, so the interrupt meets a reload in
    // progress.
    player.UpdateActionQueue(0.1f);
    interrupt();
    Console.WriteLine($"Reload interrupted by {name}: still queued {player.m_actionQueue.Count > 0}, pause {player.m_actionQueuePause} s");
    player.ClearActionQueue();
}

player.m_actionQueuePause = 0f;
player.QueueReloadAction();
// One step as long as the whole reload time completes the queued reload.
player.UpdateActionQueue(crossbow.GetWeaponLoadingTime());
player.HideHandItems();
player.ShowHandItems();
Console.WriteLine($"Reloaded, then hidden and shown: still loaded {FastArbalest.backLeftWeaponLoaded}, next reload time {crossbow.GetWeaponLoadingTime()} s");

var attack = new Attack { m_character = player, m_weapon = crossbow, m_recoilPushback = crossbow.m_shared.m_attack.m_recoilPushback };
player.m_currentAttack = attack;
attack.OnAttackTrigger();
var hit = new HitData();
hit.m_damage.m_pierce = 100f;
new SEMan(player).ModifyAttack(Skills.SkillType.Crossbows, ref hit);
Console.WriteLine($"Fired: force multiplier {attack.m_forceMultiplier}, recoil pushback {attack.m_recoilPushback}, stagger multiplier {attack.m_staggerMultiplier}, pierce damage {hit.m_damage.m_pierce}");

UnityEngine.Object.Destroy(plugin);
