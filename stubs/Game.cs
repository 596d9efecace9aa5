// Stand-in for the game's own types (the game is not served): their plain behaviour, with only
// the members that the plug-in's patches and the example use. Fields that the game keeps private
// are public here.
using System.Collections.Generic;
using UnityEngine;

public class Skills
{
    public enum SkillType
    {
        None,
        Bows,
        ElementalMagic,
        Crossbows
    }
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public float GetWeaponLoadingTime()
        {
            return m_shared.m_attack.m_reloadTime;
        }

        public enum ItemType
        {
            None,
            Bow
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public Skills.SkillType m_skillType;
            public Attack m_attack = new Attack();
        }
    }
}

public class Character
{
}

public class Humanoid : Character
{
    public Attack m_currentAttack;
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_hiddenRightItem;

    /// <summary>
    /// Every item goes to the right hand here, whereas the game picks the slot by item type.
    /// </summary>
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        m_rightItem = item;
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (m_rightItem == item)
        {
            m_rightItem = null;
        }
    }

    public void HideHandItems()
    {
        if (m_rightItem != null)
        {
            m_hiddenRightItem = m_rightItem;
            UnequipItem(m_rightItem, false);
        }
    }

    public void ShowHandItems()
    {
        if (m_hiddenRightItem != null)
        {
            EquipItem(m_hiddenRightItem, false);
            m_hiddenRightItem = null;
        }
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public List<MinorActionData> m_actionQueue = new List<MinorActionData>();
    public float m_actionQueuePause;
    public bool m_run;
    public float m_queuedDodgeTimer;
    public ItemDrop.ItemData m_weaponLoaded;

    public class MinorActionData
    {
        public enum ActionType
        {
            Equip,
            Unequip,
            Reload
        }

        public ActionType m_type;
        public ItemDrop.ItemData m_item;
        public float m_duration;
        public float m_time;
    }

    public void QueueReloadAction()
    {
        m_actionQueue.Add(new MinorActionData
        {
            m_type = MinorActionData.ActionType.Reload,
            m_item = m_rightItem,
            m_duration = m_rightItem.GetWeaponLoadingTime()
        });
    }

    public void UpdateActionQueue(float dt)
    {
        if (m_actionQueuePause > 0f)
        {
            m_actionQueuePause -= dt;
            return;
        }
        if (m_actionQueue.Count == 0)
        {
            return;
        }
        var action = m_actionQueue[0];
        action.m_time += dt;
        if (action.m_time >= action.m_duration)
        {
            m_actionQueue.RemoveAt(0);
            if (action.m_type == MinorActionData.ActionType.Reload)
            {
                SetWeaponLoaded(action.m_item);
            }
        }
    }

    public void SetWeaponLoaded(ItemDrop.ItemData weapon)
    {
        m_weaponLoaded = weapon;
    }

    public void ClearActionQueue()
    {
        m_actionQueue.Clear();
    }

    public void CheckRun()
    {
        if (m_run)
        {
            ClearActionQueue();
        }
    }

    public void OnJump()
    {
        ClearActionQueue();
    }

    public void UpdateDodge(float dt)
    {
        if (m_queuedDodgeTimer > 0f)
        {
            m_queuedDodgeTimer = 0f;
            ClearActionQueue();
        }
    }
}

public class Attack
{
    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;
    public float m_forceMultiplier = 1f;
    public float m_staggerMultiplier = 1f;
    public float m_recoilPushback;
    public float m_reloadTime;

    public ItemDrop.ItemData GetWeapon()
    {
        return m_weapon;
    }

    public void OnAttackTrigger()
    {
        ProjectileAttackTriggered();
    }

    /// <summary>
    /// Where the bolt leaves the weapon; the stand-in has no projectile to send.
    /// </summary>
    public void ProjectileAttackTriggered()
    {
    }
}

public class SEMan
{
    public Character m_character;

    public SEMan(Character character)
    {
        m_character = character;
    }

    /// <summary>
    /// Where the character's status effects change a hit; the stand-in has none.
    /// </summary>
    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
    }
}

public class HitData
{
    public DamageTypes m_damage;

    public struct DamageTypes
    {
        public float m_pierce;
        public float m_lightning;

        public void Modify(float multiplier)
        {
            m_pierce *= multiplier;
            m_lightning *= multiplier;
        }
    }
}
