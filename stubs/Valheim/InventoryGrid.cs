// 替身（stand-in）：游戏的 InventoryGrid（把一个 Inventory 画成格子）。不是真品，只有本插件调用到的成员。
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGrid : MonoBehaviour
{
    public RectTransform m_gridRoot;

    // 点中格子时通知 InventoryGui（参数：本格网、格里的物品或 null、格子坐标）。
    internal Action<InventoryGrid, ItemDrop.ItemData, Vector2i> m_onSelected;

    private GameObject m_elementPrefab;
    private float m_elementSpace = 70f;
    private Color m_foodHealthColor = new(1f, 0.5f, 0.5f, 1f);
    private Color m_foodStaminaColor = new(1f, 1f, 0.5f, 1f);
    private Color m_foodEitrColor = new(0.6f, 0.6f, 1f, 1f);
    private Inventory m_inventory;
    private List<InventoryElement> m_elements = new();
    private int m_width;
    private int m_height;

    private void Awake()
    {
        if (m_gridRoot == null)
            m_gridRoot = (RectTransform)InventoryElement.NewChild(transform, "Root").transform;
        if (m_elementPrefab == null)
            m_elementPrefab = InventoryElement.CreateTemplate(transform);
    }

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        UpdateGui(player, dragItem);
    }

    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        if (m_inventory == null)
            return;
        int width = m_inventory.GetWidth();
        int height = m_inventory.GetHeight();
        if (m_width != width || m_height != height || m_elements.Count != width * height)
            Rebuild(width, height);
        // Only the icon, stack count, equipped and selected marks and tooltip text are set; the
        // durability bar, binding and queued children stay as built, whereas the game fills them
        // too.
        foreach (InventoryElement element in m_elements)
        {
            ItemDrop.ItemData item = m_inventory.GetItemAt(element.Position.x, element.Position.y);
            Transform t = element.transform;
            Image icon = t.Find("icon")?.GetComponent<Image>();
            if (icon != null)
            {
                icon.sprite = item?.GetIcon();
                icon.enabled = item != null;
            }
            TMP_Text amount = t.Find("amount")?.GetComponent<TMP_Text>();
            if (amount != null)
                amount.text = item != null && item.m_shared.m_maxStackSize > 1 ? item.m_stack + "/" + item.m_shared.m_maxStackSize : "";
            t.Find("equiped")?.gameObject.SetActive(item != null && item.m_equipped);
            t.Find("selected")?.gameObject.SetActive(item != null && item == dragItem);
            // 格子的悬停提示：物品名与物品说明。
            UITooltip tooltip = element.GetComponent<UITooltip>();
            if (tooltip != null)
            {
                tooltip.m_topic = item != null ? item.m_shared.m_name : "";
                tooltip.m_text = item != null ? item.GetTooltip() : "";
            }
        }
    }

    private void Rebuild(int width, int height)
    {
        foreach (InventoryElement old in m_elements)
        {
            if (old != null)
                Destroy(old.gameObject);
        }
        m_elements.Clear();
        m_width = width;
        m_height = height;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                GameObject go = Instantiate(m_elementPrefab, m_gridRoot);
                go.SetActive(true);
                ((RectTransform)go.transform).anchoredPosition = new Vector2(x * m_elementSpace, -y * m_elementSpace);
                InventoryElement element = go.GetComponent<InventoryElement>() ?? go.AddComponent<InventoryElement>();
                element.Position = new Vector2i(x, y);
                UIInputHandler handler = go.GetComponent<UIInputHandler>() ?? go.AddComponent<UIInputHandler>();
                handler.m_onLeftDown = OnLeftDown;
                handler.m_onRightDown = OnRightDown;
                m_elements.Add(element);
            }
        }
    }

    // 把拖着的物品放到本格网的格子上（同类可叠加）；放下了返回 true。
    public bool DropItem(Inventory fromInventory, ItemDrop.ItemData item, int amount, Vector2i pos)
    {
        return m_inventory != null && m_inventory.MoveItemToThis(fromInventory, item, amount, pos.x, pos.y);
    }

    /// <summary>
    /// Modifier keys are not read here; in the game they change what a left click does.
    /// </summary>
    public void OnLeftDown(UIInputHandler clickHandler)
    {
        Vector2i pos = GetButtonPos(clickHandler.gameObject);
        if (pos.x < 0 || m_inventory == null)
            return;
        m_onSelected?.Invoke(this, m_inventory.GetItemAt(pos.x, pos.y), pos);
    }

    /// <summary>
    /// Right-click does nothing in this stub, while in the game it uses or equips the clicked item.
    /// </summary>
    private void OnRightDown(UIInputHandler element)
    {
    }

    private Vector2i GetButtonPos(GameObject go)
    {
        foreach (InventoryElement element in m_elements)
        {
            if (element != null && element.gameObject == go)
                return element.Position;
        }
        return new Vector2i(-1, -1);
    }
}
