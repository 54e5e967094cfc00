// 替身（stand-in）：游戏的 InventoryGui（背包/箱子/制作界面）。不是真品，只有本插件调用到的成员。
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public RectTransform m_player;
    public RectTransform m_container;
    public InventoryGrid m_playerGrid;
    public Button m_repairButton;

    private InventoryGrid m_containerGrid;
    private SplitDialog m_splitDialog;
    private Container m_currentContainer;
    private GameObject m_dragGo;
    private ItemDrop.ItemData m_dragItem;
    private Inventory m_dragInventory;
    private int m_dragAmount = 1;
    private bool m_visible;
    private int m_visibleRows = 4;
    // 制作面板里选中的配方；DoCrafting 做的就是它。
    private Recipe m_craftRecipe;

    // 游戏里这些面板来自场景预制体；替身在 Awake 时把缺的搭起来：
    // 玩家面板（Bkg 背景 + 格网）、箱子面板（Bkg + 格网，平时隐藏）、拆分对话框（隐藏）。
    private void Awake()
    {
        instance = this;
        if (m_player == null)
            m_player = Panel("Player");
        if (m_playerGrid == null)
            m_playerGrid = InventoryElement.NewChild(m_player, "PlayerGrid", typeof(InventoryGrid)).GetComponent<InventoryGrid>();
        if (m_container == null)
        {
            m_container = Panel("Container");
            m_container.gameObject.SetActive(false);
        }
        if (m_containerGrid == null)
            m_containerGrid = InventoryElement.NewChild(m_container, "ContainerGrid", typeof(InventoryGrid)).GetComponent<InventoryGrid>();
        if (m_splitDialog == null)
        {
            // 先在激活状态下挂上（Awake 搭好部件），再隐藏。
            m_splitDialog = InventoryElement.NewChild(transform, "SplitDialog", typeof(SplitDialog)).GetComponent<SplitDialog>();
            m_splitDialog.gameObject.SetActive(false);
        }
        m_playerGrid.m_onSelected = OnSelectedItem;
        m_containerGrid.m_onSelected = OnSelectedItem;
        if (m_repairButton == null)
        {
            // 修理按钮：只在界面打开、身边有工作台时显示。
            m_repairButton = InventoryElement.NewChild(transform, "RepairButton", typeof(Image), typeof(Button)).GetComponent<Button>();
            m_repairButton.gameObject.SetActive(false);
        }
        m_repairButton.onClick.AddListener(OnRepairPressed);
    }

    private RectTransform Panel(string name)
    {
        GameObject panel = InventoryElement.NewChild(transform, name);
        InventoryElement.NewChild(panel.transform, "Bkg", typeof(Image));
        return (RectTransform)panel.transform;
    }

    public static bool IsVisible() => instance != null && instance.m_visible;

    /// <summary>
    /// Only the flag and the container's in-use state change here; the game also drives its panel
    /// animator to show the window.
    /// </summary>
    public void Show(Container container)
    {
        m_visible = true;
        if (m_currentContainer != null && m_currentContainer != container)
            m_currentContainer.SetInUse(false);
        m_currentContainer = container;
        if (container != null)
            container.SetInUse(true);
    }

    public void Hide()
    {
        m_visible = false;
        if (m_currentContainer != null)
            m_currentContainer.SetInUse(false);
        m_currentContainer = null;
        SetupDragItem(null, null, 1);
    }

    public void Update()
    {
        Player player = Player.m_localPlayer;
        m_repairButton.gameObject.SetActive(m_visible && player != null && player.GetCurrentCraftingStation() != null);
        if (!m_visible || player == null)
            return;
        UpdateInventory(player);
        UpdateContainer(player);
    }

    private void UpdateInventory(Player player)
    {
        if (m_playerGrid != null)
            m_playerGrid.UpdateInventory(player.GetInventory(), player, m_dragItem);
    }

    public void UpdateContainer(Player player)
    {
        if (m_currentContainer != null && m_currentContainer.IsOwner())
        {
            m_container.gameObject.SetActive(true);
            m_containerGrid.UpdateInventory(m_currentContainer.GetInventory(), null, m_dragItem);
        }
        else
        {
            m_container.gameObject.SetActive(false);
        }
    }

    // 点格子：手上没东西就拿起整叠；手上有东西就放到点中的格子（同类可叠加）。
    private void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        Inventory target = grid == m_playerGrid && Player.m_localPlayer != null ? Player.m_localPlayer.GetInventory() : m_currentContainer != null ? m_currentContainer.GetInventory() : null;
        if (target == null)
            return;
        if (m_dragItem == null)
        {
            if (item != null)
                SetupDragItem(item, target, item.m_stack);
            return;
        }
        if (m_dragInventory != null && m_dragInventory.ContainsItem(m_dragItem))
            grid.DropItem(m_dragInventory, m_dragItem, m_dragAmount, pos);
        SetupDragItem(null, null, 1);
    }

    public void OnDropOutside()
    {
        if (m_dragItem == null || m_dragInventory == null)
            return;
        if (m_dragInventory.ContainsItem(m_dragItem))
        {
            Player player = Player.m_localPlayer;
            Transform at = player != null ? player.transform : transform;
            int amount = Mathf.Min(m_dragAmount, m_dragItem.m_stack);
            ItemDrop.DropItem(m_dragItem, amount, at.position + at.forward + Vector3.up, at.rotation);
            m_dragInventory.RemoveItem(m_dragItem, amount);
        }
        SetupDragItem(null, null, 1);
    }

    private void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        if (m_dragGo != null)
        {
            Destroy(m_dragGo);
            m_dragGo = null;
        }
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
        if (item != null)
            m_dragGo = new GameObject("drag_item");
    }

    /// <summary>
    /// Only the amount text is written; the game also fills the resource icon and name and marks
    /// amounts the player lacks.
    /// </summary>
    private bool SetupRequirement(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality, int craftMultiplier)
    {
        if (req == null || req.m_resItem == null)
            return false;
        int need = craft ? req.GetAmount(quality) * craftMultiplier : req.m_amount;
        Transform amount = elementRoot.Find("res_amount");
        TMP_Text text = amount != null ? amount.GetComponent<TMP_Text>() : null;
        if (text != null)
            text.text = need.ToString();
        return true;
    }

    // 做选中的配方：材料够才做，扣材料（只需一种材料时扣先凑够的那种），把产物放进背包。
    public void DoCrafting(Player player)
    {
        Recipe recipe = m_craftRecipe;
        if (recipe == null || recipe.m_item == null || !player.HaveRequirements(recipe, false, 1))
            return;
        Inventory inventory = player.GetInventory();
        int amount = recipe.GetAmount(1, out int need, out ItemDrop.ItemData singleReqItem);
        if (!inventory.CanAddItem(recipe.m_item.gameObject, amount))
            return;
        if (recipe.m_requireOnlyOneIngredient)
        {
            if (singleReqItem == null)
                return;
            inventory.RemoveItem(singleReqItem.m_shared.m_name, need);
        }
        else
        {
            player.ConsumeResources(recipe.m_resources, 1);
        }
        inventory.AddItem(recipe.m_item.gameObject, amount);
        UpdateCraftingPanel();
    }

    /// <summary>
    /// Empty in this stub; the game rebuilds its recipe list and requirement view here.
    /// </summary>
    private void UpdateCraftingPanel(bool focusView = false)
    {
    }

    private void SetInventorySize(int rows)
    {
        m_visibleRows = rows;
    }

    private void OnRepairPressed()
    {
        RepairOneItem();
    }

    // 修理按钮：修好第一件当前工作台能修的受损物品。
    private void RepairOneItem()
    {
        Player player = Player.m_localPlayer;
        if (player == null)
            return;
        var worn = new System.Collections.Generic.List<ItemDrop.ItemData>();
        player.GetInventory().GetWornItems(worn);
        foreach (ItemDrop.ItemData item in worn)
        {
            if (!CanRepair(item))
                continue;
            item.m_durability = item.GetMaxDurability();
            CraftingStation station = player.GetCurrentCraftingStation();
            if (station != null)
                station.m_repairItemDoneEffects.Create(station.transform.position, Quaternion.identity);
            return;
        }
    }

    // 受损、用耐久的物品，当前工作台是做它的那种（按配方的制作台名认）才能修；免费作弊时不看工作台。
    private bool CanRepair(ItemDrop.ItemData item)
    {
        if (item == null || !item.m_shared.m_useDurability || item.m_durability >= item.GetMaxDurability())
            return false;
        Player player = Player.m_localPlayer;
        if (player == null)
            return false;
        if (player.NoCostCheat())
            return true;
        CraftingStation station = player.GetCurrentCraftingStation();
        Recipe recipe = ObjectDB.instance != null ? ObjectDB.instance.GetRecipe(item) : null;
        return station != null && recipe != null && recipe.m_craftingStation != null && recipe.m_craftingStation.m_name == station.m_name;
    }
}
