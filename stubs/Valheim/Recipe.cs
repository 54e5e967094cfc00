// 替身（stand-in）：游戏的 Recipe。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public bool m_requireOnlyOneIngredient;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];

    // 只需一种材料的配方：看本地玩家背包里先凑够的是哪一种，产量加上那种材料的额外数量。
    public int GetAmount(int quality, out int need, out ItemDrop.ItemData singleReqItem, int craftMultiplier = 1)
    {
        need = 0;
        singleReqItem = null;
        int amount = m_amount * craftMultiplier;
        Player player = Player.m_localPlayer;
        if (m_requireOnlyOneIngredient && player != null)
        {
            singleReqItem = player.GetFirstRequiredItem(player.GetInventory(), this, quality, out need, out int extraAmount, craftMultiplier);
            amount += extraAmount * craftMultiplier;
        }
        return amount;
    }
}
