// 替身（stand-in）：游戏的 Piece。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class Piece : MonoBehaviour
{
    private static readonly List<Piece> s_allPieces = new();

    public string m_name = "";
    public Sprite m_icon;
    public bool m_isUpgrade;
    public bool m_repairPiece;
    public PieceCategory m_category;
    public Requirement[] m_resources = new Requirement[0];

    public enum PieceCategory
    {
        Misc,
        Crafting,
        Building,
        Furniture,
    }

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public int m_extraAmountOnlyOneIngredient;
        public bool m_recover = true;
        public bool m_upgraderResource;

        public int GetAmount(int qualityLevel)
        {
            return qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
        }
    }

    public void Awake()
    {
        if (!s_allPieces.Contains(this))
        {
            s_allPieces.Add(this);
        }
    }

    public void OnDestroy()
    {
        s_allPieces.Remove(this);
    }

    // 建造者记在 ZDO 的 creator 里（没有 ZNetView 的不记）。
    public void SetCreator(long uid)
    {
        ZNetView nview = GetComponent<ZNetView>();
        if (nview != null)
        {
            nview.GetZDO().Set("creator", uid);
        }
    }

    public static void GetAllPiecesInRadius(Vector3 p, float radius, List<Piece> pieces)
    {
        foreach (Piece piece in s_allPieces)
        {
            if (piece && piece.gameObject.activeInHierarchy && Vector3.Distance(p, piece.transform.position) < radius)
            {
                pieces.Add(piece);
            }
        }
    }
}
