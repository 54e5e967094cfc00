/*
 * Holds extra UI references (binding rect, label, lock image, keep marker) on an InventoryElement
 * object; Of returns the element's existing kit or adds one, so repeated calls reuse the same kit.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolviZo
{
    /// <summary>
    /// 挂在原版 InventoryElement 预制体上的附加引用。
    /// </summary>
    internal sealed class ElementKit : MonoBehaviour
    {
        internal RectTransform Binding;

        internal TMP_Text Label;
        internal Image LockMark;
        internal TMP_Text KeepMark;

        internal static ElementKit Of(InventoryElement element)
        {
            ElementKit kit = element.GetComponent<ElementKit>();
            return kit != null ? kit : element.gameObject.AddComponent<ElementKit>();
        }
    }
}
