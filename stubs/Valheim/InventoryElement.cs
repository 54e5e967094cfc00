// 替身（stand-in）：游戏的 InventoryElement（背包格子的一个元素）。不是真品，只有本插件调用到的成员。
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryElement : MonoBehaviour
{
    public Vector2i Position;

    private UITooltip m_tooltip;

    private void Awake()
    {
        m_tooltip = GetComponent<UITooltip>();
    }

    // 游戏里格子元素来自界面预制体；替身在这里搭一个同样结构的模板：
    // icon、amount、binding、durability(bar)、equiped、queued、selected 这些子物体，以及它的悬停提示预制体。
    // 模板挂在一个未激活的容器下，所以不会醒来，克隆出来的副本才是激活的。
    internal static GameObject CreateTemplate(Transform owner)
    {
        GameObject holder = NewChild(owner, "templates");
        holder.SetActive(false);
        GameObject element = NewChild(holder.transform, "InventoryElement", typeof(UIInputHandler), typeof(UITooltip), typeof(InventoryElement));
        NewChild(element.transform, "icon", typeof(Image));
        NewChild(element.transform, "amount", typeof(TextMeshProUGUI));
        NewChild(element.transform, "binding", typeof(TextMeshProUGUI));
        GameObject durability = NewChild(element.transform, "durability", typeof(GuiBar));
        NewChild(durability.transform, "bar", typeof(Image));
        NewChild(element.transform, "equiped", typeof(Image));
        NewChild(element.transform, "queued", typeof(Image));
        NewChild(element.transform, "selected", typeof(Image));
        // 悬停提示的预制体：Bkg 下的 Topic 与 Text 两个文字框。
        GameObject tooltip = NewChild(holder.transform, "InventoryTooltip");
        GameObject bkg = NewChild(tooltip.transform, "Bkg", typeof(Image));
        NewChild(bkg.transform, "Topic", typeof(TextMeshProUGUI));
        NewChild(bkg.transform, "Text", typeof(TextMeshProUGUI));
        element.GetComponent<UITooltip>().m_tooltipPrefab = tooltip;
        // 预制体上的引用是存好的，不等 Awake。
        element.GetComponent<InventoryElement>().m_tooltip = element.GetComponent<UITooltip>();
        return element;
    }

    internal static GameObject NewChild(Transform parent, string name, params Type[] components)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        foreach (Type type in components)
            go.AddComponent(type);
        return go;
    }
}
