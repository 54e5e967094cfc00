// 替身（stand-in）：游戏的 Container（箱子，拥有一个 Inventory，存进自己的 ZDO）。不是真品，只有本插件调用到的成员。
using System;
using System.Linq;
using UnityEngine;

public class Container : MonoBehaviour, Interactable
{
    private static readonly int s_items = "items".GetStableHashCode();
    private static readonly int s_inUse = "InUse".GetStableHashCode();

    public string m_name = "Container";
    public Sprite m_bkg;
    public int m_width = 4;
    public int m_height = 2;

    private ZNetView m_nview;
    private Inventory m_inventory;
    private string m_lastData = "";
    private bool m_loading;
    private bool m_inUse;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_inventory = new Inventory(m_name, m_bkg, m_width, m_height);
        m_inventory.m_onChanged = OnContainerChanged;
        CheckForChanges();
    }

    /// <summary>
    /// This is empty here, so nothing drops when a container is destroyed. The game's container
    /// drops its contents when the owner destroys it.
    /// </summary>
    public void OnDestroyed()
    {
    }

    // 替身：箱子物体被销毁时（拆掉、卸载）走 OnDestroyed。
    private void OnDestroy()
    {
        OnDestroyed();
    }

    public Inventory GetInventory() => m_inventory;

    // 全部拿走（如玩家与自己的墓碑交互）：逐件放进角色的背包，放不下的留在箱里。
    public bool TakeAll(Humanoid character)
    {
        Inventory to = character.GetInventory();
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems().ToArray())
        {
            if (to.AddItem(item))
                m_inventory.RemoveItem(item);
        }
        return true;
    }

    public bool IsOwner()
    {
        return m_nview == null || !m_nview.IsValid() || m_nview.IsOwner();
    }

    public bool IsInUse()
    {
        ZDO zdo = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO() : null;
        return zdo != null ? zdo.GetBool(s_inUse) : m_inUse;
    }

    // InventoryGui 打开/关闭本箱子时调用。
    internal void SetInUse(bool inUse)
    {
        m_inUse = inUse;
        ZDO zdo = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO() : null;
        zdo?.Set(s_inUse, inUse);
    }

    public string GetHoverText()
    {
        return m_name;
    }

    /// <summary>
    /// This always grants access in the stub. The game checks the chest's privacy setting.
    /// </summary>
    private bool CheckAccess(long playerID)
    {
        return true;
    }

    private void UpdateRows()
    {
        if (m_inventory == null)
            return;
        m_inventory.m_width = m_width;
        m_inventory.m_height = m_height;
        m_inventory.Changed();
    }

    // ZDO 里的存档与上次读/写的不同（别处改过）时重新读入。
    private void CheckForChanges()
    {
        ZDO zdo = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO() : null;
        if (zdo == null)
            return;
        string data = zdo.GetString(s_items);
        if (data == m_lastData)
            return;
        m_lastData = data;
        if (data.Length == 0)
            return;
        m_loading = true;
        m_inventory.Load(new ZPackage(Convert.FromBase64String(data)));
        m_loading = false;
    }

    private void OnContainerChanged()
    {
        if (!m_loading && IsOwner())
            Save();
    }

    private void Save()
    {
        ZDO zdo = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO() : null;
        if (zdo == null)
            return;
        ZPackage pkg = new ZPackage();
        m_inventory.Save(pkg);
        m_lastData = Convert.ToBase64String(pkg.GetArray());
        zdo.Set(s_items, m_lastData);
    }
}
