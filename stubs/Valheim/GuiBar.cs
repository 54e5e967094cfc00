// 替身（stand-in）：游戏的 GuiBar（界面上的进度条）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class GuiBar : MonoBehaviour
{
    private static readonly Color s_defaultColor = Color.white;

    private float m_value = 1f;
    private Color m_color = s_defaultColor;

    public void SetValue(float value)
    {
        // Only stored here; the game also resizes the bar.
        m_value = Mathf.Clamp01(value);
    }

    public void SetColor(Color color)
    {
        m_color = color;
    }

    public void ResetColor()
    {
        m_color = s_defaultColor;
    }
}
