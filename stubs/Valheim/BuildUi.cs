// 替身（stand-in）：游戏的 BuildUi（建造菜单）。不是真品，只有本插件调用到的成员。
using TMPro;
using UnityEngine;

public class BuildUi : MonoBehaviour
{
    private Component m_searchField;
    private RectTransform m_specialButtonsContainer;

    // 搜索框与特殊按钮栏来自界面预制体；替身在 Awake 时补上。
    private void Awake()
    {
        if (m_searchField == null)
            m_searchField = InventoryElement.NewChild(transform, "SearchField", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        if (m_specialButtonsContainer == null)
            m_specialButtonsContainer = (RectTransform)InventoryElement.NewChild(transform, "SpecialButtons").transform;
    }

    public void OpenBuildMenu()
    {
        gameObject.SetActive(true);
    }
}
