// 替身（stand-in）：游戏的 Humanoid（人形角色：背包与装备栏）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class Humanoid : Character
{
    protected Inventory m_inventory;

    protected ItemDrop.ItemData m_rightItem;
    protected ItemDrop.ItemData m_leftItem;
    protected ItemDrop.ItemData m_helmetItem;
    protected ItemDrop.ItemData m_chestItem;
    protected ItemDrop.ItemData m_legItem;
    protected ItemDrop.ItemData m_shoulderItem;
    protected ItemDrop.ItemData m_utilityItem;
    protected ItemDrop.ItemData m_trinketItem;

    private HashSet<StatusEffect> m_equipmentStatusEffects = new();

    private VisEquipment m_visEquipment;
    private Attack m_currentAttack;
    protected bool m_blocking;

    public override void Awake()
    {
        base.Awake();
        m_inventory ??= new Inventory("Inventory", null, 8, 4);
        m_visEquipment = GetComponent<VisEquipment>();
    }

    // 替身的一次攻击只持续到下一个物理步。
    public override void FixedUpdate()
    {
        base.FixedUpdate();
        m_currentAttack = null;
    }

    // 用右手的物品攻击（主攻击或副攻击）；正在攻击或空手时不发起。
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (InAttack() || m_rightItem == null)
        {
            return false;
        }
        m_currentAttack = secondaryAttack ? m_rightItem.m_shared.m_secondaryAttack : m_rightItem.m_shared.m_attack;
        return m_currentAttack != null;
    }

    public override bool InAttack() => m_currentAttack != null;

    public bool IsBlocking() => m_blocking;

    public Inventory GetInventory() => m_inventory;

    public ItemDrop.ItemData GetRightItem() => m_rightItem;

    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        inventory ??= m_inventory;
        if (item == null || !inventory.ContainsItem(item))
        {
            return;
        }
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
        {
            if (this is Player player)
            {
                player.ConsumeItem(inventory, item);
            }
            return;
        }
        if (this is Player self)
        {
            // 玩家换装要等动作时间：排进动作队列
            if (item.m_equipped)
            {
                self.QueueUnequipAction(item);
            }
            else
            {
                self.QueueEquipAction(item);
            }
            return;
        }
        if (item.m_equipped)
        {
            UnequipItem(item);
        }
        else
        {
            EquipItem(item);
        }
    }

    /// <summary>
    /// autoequip and autoPickupDelay have no effect in this stub, while the game can auto-equip a
    /// picked-up weapon when the hands are empty.
    /// </summary>
    public bool Pickup(GameObject go, bool autoequip = true, bool autoPickupDelay = true)
    {
        ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
        if (drop == null || m_inventory == null || !m_inventory.CanAddItem(drop.m_itemData))
        {
            return false;
        }
        if (!m_inventory.AddItem(drop.m_itemData))
        {
            return false;
        }
        Object.Destroy(go);
        return true;
    }

    public void DropInvalidItems()
    {
    }

    public void UpdateEquipmentStatusEffects()
    {
        HashSet<StatusEffect> hashSet = new HashSet<StatusEffect>();
        AddEquipEffect(hashSet, m_leftItem);
        AddEquipEffect(hashSet, m_rightItem);
        AddEquipEffect(hashSet, m_chestItem);
        AddEquipEffect(hashSet, m_legItem);
        AddEquipEffect(hashSet, m_helmetItem);
        AddEquipEffect(hashSet, m_shoulderItem);
        AddEquipEffect(hashSet, m_utilityItem);
        AddEquipEffect(hashSet, m_trinketItem);
        foreach (StatusEffect old in m_equipmentStatusEffects)
        {
            if (!hashSet.Contains(old))
            {
                m_seman.RemoveStatusEffect(old.NameHash());
            }
        }
        foreach (StatusEffect effect in hashSet)
        {
            if (!m_equipmentStatusEffects.Contains(effect))
            {
                m_seman.AddStatusEffect(effect);
            }
        }
        m_equipmentStatusEffects = hashSet;
    }

    private static void AddEquipEffect(HashSet<StatusEffect> effects, ItemDrop.ItemData item)
    {
        if (item != null && item.m_shared.m_equipStatusEffect != null)
        {
            effects.Add(item.m_shared.m_equipStatusEffect);
        }
    }

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null)
        {
            return false;
        }
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Torch when m_rightItem != null && m_rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon:
                // 右手拿着单手武器时，火把拿在左手
                UnequipItem(m_leftItem, triggerEquipEffects);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Torch:
            case ItemDrop.ItemData.ItemType.Tool:
                UnequipItem(m_rightItem, triggerEquipEffects);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
            case ItemDrop.ItemData.ItemType.Bow:
                UnequipItem(m_rightItem, triggerEquipEffects);
                UnequipItem(m_leftItem, triggerEquipEffects);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shield:
                UnequipItem(m_leftItem, triggerEquipEffects);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Helmet:
                UnequipItem(m_helmetItem, triggerEquipEffects);
                m_helmetItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Chest:
                UnequipItem(m_chestItem, triggerEquipEffects);
                m_chestItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Legs:
                UnequipItem(m_legItem, triggerEquipEffects);
                m_legItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shoulder:
                UnequipItem(m_shoulderItem, triggerEquipEffects);
                m_shoulderItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Utility:
                UnequipItem(m_utilityItem, triggerEquipEffects);
                m_utilityItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Trinket:
                UnequipItem(m_trinketItem, triggerEquipEffects);
                m_trinketItem = item;
                break;
            default:
                return false;
        }
        item.m_equipped = true;
        if (triggerEquipEffects)
        {
            UpdateEquipmentStatusEffects();
        }
        SetupVisEquipment(m_visEquipment, false);
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null)
        {
            return;
        }
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_helmetItem == item) m_helmetItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_shoulderItem == item) m_shoulderItem = null;
        if (m_utilityItem == item) m_utilityItem = null;
        if (m_trinketItem == item) m_trinketItem = null;
        item.m_equipped = false;
        if (triggerEquipEffects)
        {
            UpdateEquipmentStatusEffects();
        }
        SetupVisEquipment(m_visEquipment, false);
    }

    // 身上看得见的装备：两只手拿的物品按掉落预制体名的哈希写进 VisEquipment。
    public void SetupVisEquipment(VisEquipment visEq, bool isRagdoll)
    {
        if (visEq == null)
        {
            return;
        }
        visEq.SetRightItem(ItemHash(m_rightItem), m_rightItem != null ? m_rightItem.m_quality : 0);
        visEq.SetLeftItem(ItemHash(m_leftItem), m_leftItem != null ? m_leftItem.m_variant : 0, m_leftItem != null ? m_leftItem.m_quality : 0);
    }

    private static int ItemHash(ItemDrop.ItemData item) => item != null && item.m_dropPrefab != null ? item.m_dropPrefab.name.GetStableHashCode() : 0;

    public bool IsTeleportable() => m_inventory.IsTeleportable();
}
