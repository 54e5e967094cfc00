/*
 * Shows a read-only row of quick-slot elements and refills it from the local player's inventory
 * every frame. Update decides whether the bar exists at all: while the feature is off, there is no
 * local player or the player is dead, every element is destroyed. Otherwise Refresh has
 * EnsureElements build the elements on demand, then Fill copies each slot's item state onto its
 * element. Setup must supply the prefab before the bar is first shown, because EnsureElements
 * instantiates it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolviZo;

// 快捷物品栏：底栏 8 格的常驻只读镜像(装备/排队高亮、耐久、数量)，不打开背包也能看清快捷栏。

internal class QuickSlotBar : MonoBehaviour
{
    /// <summary>
    /// One entry per quick slot, where index i matches slot i; the list is empty while the bar is
    /// hidden.
    /// </summary>
    readonly List<Element> _elements = new();
    GameObject _elementPrefab;
    /// <summary>
    /// Horizontal distance between slot origins in local units; Setup overwrites this default.
    /// </summary>
    float      _elementSpace = 70f;

    internal void Setup(GameObject elementPrefab, float elementSpace)
    {
        _elementPrefab = elementPrefab;
        _elementSpace  = elementSpace;
    }

    void Update()
    {
        Player player = Player.m_localPlayer;

        // Clearing rather than hiding means the elements are rebuilt from the prefab the next time
        // the bar becomes visible.
        if (!QuickSlots.Active || player == null || player.IsDead())
        {
            Clear();
            return;
        }

        Refresh(player);
    }

    void Refresh(Player player)
    {
        Inventory inventory = player.GetInventory();
        EnsureElements();

        for (int i = 0; i < QuickSlots.SlotCount; i++)
        {
            // SlotLayout decides which grid cell counts as quick slot i, so the bar follows the
            // same mapping as the rest of the layout code; an empty cell yields null and Fill
            // shows a blank slot.
            Vector2i cell = SlotLayout.QuickPos(inventory, i);
            Fill(_elements[i], player, inventory.GetItemAt(cell.x, cell.y));
        }
    }

    // 元素数量不是 8 格时重建
    void EnsureElements()
    {
        // A count equal to SlotCount means the bar is already built; any other count, including
        // zero after Clear, discards everything and rebuilds it.
        if (_elements.Count == QuickSlots.SlotCount)
        {
            return;
        }

        Clear();

        for (int i = 0; i < QuickSlots.SlotCount; i++)
        {
            GameObject go = Instantiate(_elementPrefab, transform);
            // Slots run left to right from the bar's origin: with the default spacing of 70, slot
            // 3 sits at x = 210.
            go.transform.localPosition = new Vector3(i * _elementSpace, 0f, 0f);

            // 键位编号：把元素预制件自带的编号文字(binding)横向拉伸到整格宽度并居中，显示对应的按键文字
            TMP_Text bind = go.transform.Find("binding").GetComponent<TMP_Text>();
            if (bind != null)
            {
                RectTransform bindRect = bind.rectTransform;
                bindRect.anchorMin = new Vector2(0f, bindRect.anchorMin.y);
                bindRect.anchorMax = new Vector2(1f, bindRect.anchorMax.y);
                bindRect.offsetMin = new Vector2(0f, bindRect.offsetMin.y);
                bindRect.offsetMax = new Vector2(0f, bindRect.offsetMax.y);
                bind.horizontalAlignment = HorizontalAlignmentOptions.Center;
                // 不换行，避免按键文字被折行
                bind.textWrappingMode = TextWrappingModes.NoWrap;

                // The key text is set once, when the element is built, and is not refreshed by
                // Fill.
                bind.text = QuickSlots.KeyText(i);
            }

            // The prefab must have children named icon, durability, amount, equiped, queued and
            // selected, since each lookup goes straight to GetComponent or gameObject.
            _elements.Add(new Element
            {
                Go        = go,
                Icon      = go.transform.Find("icon").GetComponent<Image>(),
                Durability = go.transform.Find("durability").GetComponent<GuiBar>(),
                Amount    = go.transform.Find("amount").GetComponent<TMP_Text>(),
                Equiped   = go.transform.Find("equiped").gameObject,
                Queued    = go.transform.Find("queued").gameObject,
                Selection = go.transform.Find("selected").gameObject
            });
        }
    }

    static void Fill(Element element, Player player, ItemDrop.ItemData item)
    {
        bool hasItem = item != null;

        // Every indicator is set on every call, so nothing from the previous frame or a previous
        // item lingers; the selection frame stays hidden because the bar is display-only.
        element.Selection.SetActive(false);
        element.Icon.gameObject.SetActive(hasItem);
        element.Equiped.SetActive(hasItem && item.m_equipped);
        // The queued check is a reflective call on the player for this item; the hasItem guard
        // short-circuits it for empty slots.
        element.Queued.SetActive(hasItem && (bool)Access.PlayerIsEquipActionQueued.Invoke(player, new object[] { item }));

        // The bar appears only for items that use durability and are below maximum, so a fully
        // repaired tool shows none.
        bool showDurability = hasItem && item.m_shared.m_useDurability && item.m_durability < item.GetMaxDurability();
        element.Durability.gameObject.SetActive(showDurability);

        bool showAmount = hasItem && item.m_shared.m_maxStackSize > 1;
        element.Amount.gameObject.SetActive(showAmount);

        if (!hasItem)
        {
            return;
        }

        element.Icon.sprite = item.GetIcon();

        if (showAmount)
        {
            // For example, a stack of 12 with a limit of 100 reads "12 / 100".
            element.Amount.text = $"{item.m_stack} / {item.m_shared.m_maxStackSize}";
        }

        if (!showDurability)
        {
            return;
        }

        // A broken item shows a full bar that blinks: sin(time × 10) changes sign about every 0.31
        // seconds, switching between red and fully transparent.
        if (item.m_durability <= 0f)
        {
            element.Durability.SetValue(1f);
            element.Durability.SetColor(Mathf.Sin(Time.time * 10f) > 0f ? Color.red : new Color(0f, 0f, 0f, 0f));
        }
        else
        {
            element.Durability.SetValue(item.GetDurabilityPercentage());
            element.Durability.ResetColor();
        }
    }

    void Clear()
    {
        if (_elements.Count == 0)
        {
            return;
        }

        foreach (Element element in _elements)
        {
            // Destroying each root object also removes its children, and the list is then emptied
            // so EnsureElements sees zero.
            Destroy(element.Go);
        }

        _elements.Clear();
    }

    /// <summary>
    /// Cached handles to one element's parts, looked up once in EnsureElements so Fill does not
    /// search children every frame.
    /// </summary>
    class Element
    {
        internal GameObject Go;
        internal Image      Icon;
        internal GuiBar     Durability;
        internal TMP_Text   Amount;
        internal GameObject Equiped;
        internal GameObject Queued;
        internal GameObject Selection;
    }
}
