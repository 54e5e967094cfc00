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

    // 游戏里 Hud 的各部分来自场景预制体；替身在 Awake 时把缺的搭起来：
    // hudroot（含 HotKeyBar 快捷栏、BuildHud 建造菜单、船的风向指示）、建造选择窗口（Mask/Root 与关闭按钮，隐藏）、
    // 建造图标模板（icon、selected、upgrade）。
    public void Awake()
    {
        instance = this;
        if (m_rootObject == null)
        {
            m_rootObject = InventoryElement.NewChild(transform, "hudroot");
            InventoryElement.NewChild(m_rootObject.transform, "HotKeyBar", typeof(HotkeyBar));
        }
        if (m_buildUi == null)
        {
            GameObject build = InventoryElement.NewChild(m_rootObject.transform, "BuildHud", typeof(BuildUi));
            InventoryElement.NewChild(build.transform, "bar", typeof(Image));
            m_buildUi = build.GetComponent<BuildUi>();
            build.SetActive(false);
        }
        if (m_shipWindIndicatorRoot == null)
            m_shipWindIndicatorRoot = (RectTransform)InventoryElement.NewChild(m_rootObject.transform, "ShipWindIndicator").transform;
        if (m_pieceSelectionWindow == null)
        {
            m_pieceSelectionWindow = InventoryElement.NewChild(m_rootObject.transform, "PieceSelection");
            m_pieceSelectionWindow.SetActive(false);
        }
        if (m_pieceListMask == null)
            m_pieceListMask = (RectTransform)InventoryElement.NewChild(m_pieceSelectionWindow.transform, "Mask").transform;
        if (m_pieceListRoot == null)
            m_pieceListRoot = (RectTransform)InventoryElement.NewChild(m_pieceListMask, "Root").transform;
        if (m_closePieceSelectionButton == null)
        {
            m_closePieceSelectionButton = InventoryElement.NewChild(m_pieceSelectionWindow.transform, "Close", typeof(Image), typeof(Button)).GetComponent<Button>();
            m_closePieceSelectionButton.gameObject.SetActive(false);
        }
        if (m_pieceIconPrefab == null)
        {
            GameObject holder = InventoryElement.NewChild(transform, "templates");
            holder.SetActive(false);
            m_pieceIconPrefab = InventoryElement.NewChild(holder.transform, "PieceIcon", typeof(Image), typeof(UIInputHandler), typeof(UITooltip));
            InventoryElement.NewChild(m_pieceIconPrefab.transform, "icon", typeof(Image));
            InventoryElement.NewChild(m_pieceIconPrefab.transform, "selected", typeof(Image));
            InventoryElement.NewChild(m_pieceIconPrefab.transform, "upgrade", typeof(Image));
        }
    }

    public bool IsVisible() => m_rootObject != null && m_rootObject.activeSelf;

    public static bool IsPieceSelectionVisible()
    {
        return instance != null && instance.m_pieceSelectionWindow != null && instance.m_pieceSelectionWindow.activeSelf;
    }

    public static bool InRadial() => instance != null && instance.m_inRadial;

    // 每帧刷新建造界面。
    public void Update()
    {
        if (Player.m_localPlayer != null)
        {
            UpdateBuild(Player.m_localPlayer, false);
        }
    }

    // 拿着建造工具、选择窗口开着时，按工具当前的分类与选中格刷新建造列表。
    public void UpdateBuild(Player player, bool forceUpdateAllBuildStatuses)
    {
        PieceTable tool = player.GetBuildTool();
        if (tool != null && IsPieceSelectionVisible())
        {
            UpdatePieceList(player, tool.m_selectedPiece, tool.m_selectedCategory, forceUpdateAllBuildStatuses);
        }
    }

    /// <summary>
    /// Empty in this stub, so no piece icons are ever built; the game's Hud fills and refreshes the
    /// icon grid here.
    /// </summary>
    public void UpdatePieceList(Player player, Vector2Int selectedNr, Piece.PieceCategory category, bool updateAllBuildStatuses)
    {
    }

    /// <summary>
    /// Fixed at (-1, -1) in this stub, unlike the game, which returns the clicked icon's grid
    /// position; so OnLeftClickPiece never changes the selected piece here.
    /// </summary>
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

    // 左键点建造图标：选中它所在的格。
    private void OnLeftClickPiece(UIInputHandler ih)
    {
        Vector2Int grid = GetSelectedGrid(ih);
        PieceTable tool = Player.m_localPlayer != null ? Player.m_localPlayer.GetBuildTool() : null;
        if (tool != null && grid.x >= 0)
        {
            tool.m_selectedPiece = grid;
        }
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
