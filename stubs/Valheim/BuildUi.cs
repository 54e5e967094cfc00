// 替身（stand-in）：游戏的 BuildUi（建造菜单）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class BuildUi : MonoBehaviour
{
    private Component m_searchField;
    private RectTransform m_specialButtonsContainer;

    public void OpenBuildMenu()
    {
    }
}
