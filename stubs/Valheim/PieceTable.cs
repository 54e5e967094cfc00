// 替身（stand-in）：游戏的 PieceTable。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new();
    public Piece.PieceCategory m_selectedCategory;
    // 选中的建筑件在建造网格里的格（列, 行）。
    public Vector2Int m_selectedPiece;

    public void NextCategory()
    {
        int count = System.Enum.GetValues(typeof(Piece.PieceCategory)).Length;
        m_selectedCategory = (Piece.PieceCategory)(((int)m_selectedCategory + 1) % count);
    }

    public void PrevCategory()
    {
        int count = System.Enum.GetValues(typeof(Piece.PieceCategory)).Length;
        m_selectedCategory = (Piece.PieceCategory)(((int)m_selectedCategory - 1 + count) % count);
    }
}
