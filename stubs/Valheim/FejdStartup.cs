// 替身（stand-in）：游戏的 FejdStartup（主菜单/启动界面）。不是真品，只有本插件调用到的成员。
using UnityEngine;
using UnityEngine.UI;

public class FejdStartup : MonoBehaviour
{
    public GameObject m_mainMenu;

    /// <summary>
    /// This stub never assigns it, so both key handlers return at once; in the game, the menu list
    /// comes from its scene.
    /// </summary>
    private GameObject m_menuList;

    public void Awake()
    {
    }

    // 进主菜单前先播开场视频。
    public void Start()
    {
        if (CinematicsManager.instance != null)
        {
            CinematicsManager.instance.PlayIntro();
        }
    }

    public void Update()
    {
        UpdateKeyboard();
        UpdateGamepad();
    }

    // 回车点下菜单列表里第一个按钮。
    private void UpdateKeyboard()
    {
        if (m_menuList == null || !ZInput.GetKeyDown(KeyCode.Return, false))
        {
            return;
        }
        Button[] buttons = m_menuList.GetComponentsInChildren<Button>();
        if (buttons.Length > 0)
        {
            buttons[0].onClick.Invoke();
        }
    }

    // 手柄 A 键同样点下菜单列表里第一个按钮。
    private void UpdateGamepad()
    {
        if (m_menuList == null || !ZInput.GetButtonDown("JoyButtonA"))
        {
            return;
        }
        Button[] buttons = m_menuList.GetComponentsInChildren<Button>();
        if (buttons.Length > 0)
        {
            buttons[0].onClick.Invoke();
        }
    }
}
