// 替身（stand-in）：游戏的 Hud（屏幕上的状态栏与建造面板）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject m_pieceSelectionWindow;
    public Button m_closePieceSelectionButton;
    public RectTransform m_pieceListRoot;
    public RectTransform m_pieceListMask;
    public float m_pieceIconSpacing = 64f;
    public BuildUi m_buildUi;
    public RectTransform m_shipWindIndicatorRoot;

    private GameObject m_rootObject;
    private GameObject m_pieceIconPrefab;
    private List<PieceIconData> m_pieceIcons = new();
    private PieceIconData m_lastSelectedPiece;
    private Piece.PieceCategory m_lastPieceCategory;
    private EffectList m_selectItemCategoryEffect = new();
    private bool m_inRadial;

    private class PieceIconData
    {
        public GameObject m_go;
        public Image m_icon;
        public GameObject m_marker;
        public GameObject m_upgrade;
        public UITooltip m_tooltip;
    }

    public void Awake()
    {
        instance = this;
    }

    public bool IsVisible() => m_rootObject != null && m_rootObject.activeSelf;

    public static bool IsPieceSelectionVisible()
    {
        return instance != null && instance.m_pieceSelectionWindow != null && instance.m_pieceSelectionWindow.activeSelf;
    }

    public static bool InRadial() => instance != null && instance.m_inRadial;

    public void UpdateBuild(Player player, bool forceUpdateAllBuildStatuses)
    {
    }

    public void UpdatePieceList(Player player, Vector2Int selectedNr, Piece.PieceCategory category, bool updateAllBuildStatuses)
    {
    }

    public Vector2Int GetSelectedGrid(UIInputHandler ih)
    {
        return new Vector2Int(-1, -1);
    }

    private void UpdatePieceBuildStatus(List<Piece> pieces, Player player)
    {
    }

    private void UpdatePieceBuildStatusAll(List<Piece> pieces, Player player)
    {
    }

    private void OnLeftClickPiece(UIInputHandler ih)
    {
    }

    private void OnRightClickPiece(UIInputHandler ih)
    {
    }

    private void OnHoverPiece(UIInputHandler ih)
    {
    }

    private void OnHoverPieceExit(UIInputHandler ih)
    {
    }
}
