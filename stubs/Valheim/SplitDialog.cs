// 替身（stand-in）：游戏的 SplitDialog（拆分数量对话框）。不是真品，只有本插件调用到的成员。
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SplitDialog : MonoBehaviour
{
    private Slider m_splitSlider;
    private Button m_splitOkButton;
    private Button m_splitCancelButton;
    private Image m_splitIcon;
    private TMP_Text m_splitIconName;
    private TMP_Text m_splitAmount;

    // 游戏里对话框的各个部件来自界面预制体；替身在 Awake 时把缺的搭起来。
    private void Awake()
    {
        if (m_splitSlider == null)
            m_splitSlider = InventoryElement.NewChild(transform, "Slider", typeof(Slider)).GetComponent<Slider>();
        if (m_splitOkButton == null)
            m_splitOkButton = NewButton("ok");
        if (m_splitCancelButton == null)
            m_splitCancelButton = NewButton("cancel");
        if (m_splitIcon == null)
            m_splitIcon = InventoryElement.NewChild(transform, "icon", typeof(Image)).GetComponent<Image>();
        if (m_splitIconName == null)
            m_splitIconName = InventoryElement.NewChild(transform, "name", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        if (m_splitAmount == null)
            m_splitAmount = InventoryElement.NewChild(transform, "amount", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
    }

    private Button NewButton(string name)
    {
        GameObject go = InventoryElement.NewChild(transform, name, typeof(Image), typeof(Button));
        InventoryElement.NewChild(go.transform, "Text", typeof(TextMeshProUGUI));
        return go.GetComponent<Button>();
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
