// 替身（stand-in）：游戏的 Player（玩家：食物、合成需求、交互、快捷栏）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class Player : Humanoid
{
    public static Player m_localPlayer;

    private static readonly List<Player> s_players = new();

    public float m_baseHP = 25f;
    public float m_baseStamina = 50f;

    public Dictionary<string, string> m_customData = new();

    private int m_interactMask = -1;
    private float m_maxInteractDistance = 5f;
    private GameObject m_placementGhost;
    private PieceTable m_buildPieces;
    private bool m_noPlacementCost;
    private Piece m_hoveringPiece;
    private GameObject m_hovering;
    private CraftingStation m_currentStation;
    private float m_foodUpdateTimer;
    private readonly List<Food> m_foods = new();
    private float m_stamina = 50f;
    private float m_maxStamina = 50f;
    private float m_maxEitr;
    private int m_comfortLevel;
    private string m_emote = "";
    private string m_playerName = "Player";
    private readonly Dictionary<string, string> m_uniqueKeyValues = new();
    private readonly List<MinorActionData> m_actionQueue = new();
    private readonly HashSet<string> m_shownTutorials = new();

    public class Food
    {
        public string m_name = "";
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health;
        public float m_stamina;
        public float m_eitr;
    }

    public class MinorActionData
    {
        public enum ActionType
        {
            Equip,
            Unequip,
            Reload,
        }

        public ActionType m_type;
        public ItemDrop.ItemData m_item;
        public string m_progressText = "";
        public float m_time;
        public float m_duration;
    }

    public enum RequirementMode
    {
        CanBuild,
        IsKnown,
        CanAlmostBuild,
    }

    public override void Awake()
    {
        base.Awake();
        if (!s_players.Contains(this))
        {
            s_players.Add(this);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }
    }

    public void Update()
    {
        UpdateHover();
        UpdateActionQueue(Time.deltaTime);
        if (!TakeInput())
        {
            return;
        }
        UpdatePlacement(true, Time.deltaTime);
        bool alt = ZInput.GetButton("AltPlace");
        if (m_hovering != null)
        {
            if (ZInput.GetButtonDown("Use"))
            {
                Interact(m_hovering, false, alt);
            }
            else if (ZInput.GetButton("Use"))
            {
                Interact(m_hovering, true, alt);
            }
        }
        for (int i = 1; i <= 8; i++)
        {
            if (ZInput.GetButtonDown("Hotbar" + i))
            {
                UseHotbarItem(i);
            }
        }
    }

    // 替身没有视线射线：取交互距离内最近的可交互物（和最近的建筑件）当作悬停目标。
    private void UpdateHover()
    {
        m_hovering = null;
        m_hoveringPiece = null;
        float bestInteract = float.MaxValue;
        float bestPiece = float.MaxValue;
        foreach (Collider collider in Physics.OverlapSphere(transform.position, m_maxInteractDistance, m_interactMask))
        {
            if (collider == null || collider.transform.root == transform.root)
            {
                continue;
            }
            float distance = Vector3.Distance(collider.transform.position, transform.position);
            if (distance < bestInteract && collider.GetComponentInParent<Interactable>() != null)
            {
                bestInteract = distance;
                m_hovering = collider.gameObject;
            }
            Piece piece = collider.GetComponentInParent<Piece>();
            if (distance < bestPiece && piece != null && InPlaceMode())
            {
                bestPiece = distance;
                m_hoveringPiece = piece;
            }
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        UpdateFood(Time.fixedDeltaTime, false);
    }

    private bool TakeInput() => this == m_localPlayer && !IsDead() && !InCutscene() && !IsTeleporting();

    public static bool IsPlayerInRange(Vector3 point, float range)
    {
        foreach (Player player in s_players)
        {
            if (player && Vector3.Distance(player.transform.position, point) < range)
            {
                return true;
            }
        }
        return false;
    }

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer && MessageHud.instance != null)
        {
            MessageHud.instance.ShowMessage(type, msg, amount, icon);
        }
    }

    public string GetPlayerName() => m_playerName;

    public void SetCraftingStation(CraftingStation station)
    {
        m_currentStation = station;
    }

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;

    public GameObject GetHoverObject() => m_hovering;

    public Piece GetHoveringPiece() => m_hoveringPiece;

    public PieceTable GetBuildTool()
    {
        m_buildPieces = m_rightItem != null ? m_rightItem.m_shared.m_buildPieces : null;
        return m_buildPieces;
    }

    public bool InPlaceMode() => GetBuildTool() != null;

    // 建造工具当前分类里的建筑件。
    public List<Piece> GetBuildPieces()
    {
        List<Piece> pieces = new();
        PieceTable table = GetBuildTool();
        if (table == null)
        {
            return pieces;
        }
        foreach (GameObject go in table.m_pieces)
        {
            Piece piece = go != null ? go.GetComponent<Piece>() : null;
            if (piece != null && piece.m_category == table.m_selectedCategory)
            {
                pieces.Add(piece);
            }
        }
        return pieces;
    }

    public bool NoCostCheat() => m_noPlacementCost;

    // 建造模式下按攻击键：在放置虚影处放下虚影所示的建筑件。材料不够（HaveRequirements CanBuild）不放；放下后扣材料、体力与工具耐久。
    // 虚影所示的是修理件（m_repairPiece）时改为修理悬停的建筑件。
    public void UpdatePlacement(bool takeInput, float dt)
    {
        if (!takeInput || !InPlaceMode() || m_placementGhost == null || !ZInput.GetButtonDown("Attack"))
        {
            return;
        }
        Piece piece = m_placementGhost.GetComponent<Piece>();
        if (piece == null)
        {
            return;
        }
        ItemDrop.ItemData tool = GetRightItem();
        if (piece.m_repairPiece)
        {
            Repair(tool, piece);
            return;
        }
        if (!HaveRequirements(piece, RequirementMode.CanBuild))
        {
            Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return;
        }
        PlacePiece(piece, m_placementGhost.transform.position, m_placementGhost.transform.rotation, true);
    }

    // 替身不查地形与空间：在给定位置放下建筑件的一个副本，记下建造者，随即扣材料、体力与工具耐久。
    private bool PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack)
    {
        Object.Instantiate(piece.gameObject, pos, rot).GetComponent<Piece>().SetCreator(Game.instance.GetPlayerProfile().GetPlayerID());
        ItemDrop.ItemData tool = GetRightItem();
        if (!m_noPlacementCost)
        {
            ConsumeResources(piece.m_resources, 0);
        }
        UseStamina(tool.m_shared.m_attack.m_attackStamina);
        if (tool.m_shared.m_useDurability)
        {
            tool.m_durability -= tool.m_shared.m_useDurabilityDrain;
        }
        return true;
    }

    // 修理悬停的建筑件：受损的（WearNTear.Repair）回满血，扣一次体力与工具耐久；满血的不花费。
    public void Repair(ItemDrop.ItemData toolItem, Piece repairPiece)
    {
        if (!InPlaceMode() || m_hoveringPiece == null)
        {
            return;
        }
        float cost = toolItem.m_shared.m_attack.m_attackStamina;
        WearNTear wear = m_hoveringPiece.GetComponent<WearNTear>();
        if (!HaveStamina(cost) || wear == null || !wear.Repair())
        {
            return;
        }
        UseStamina(cost);
        if (toolItem.m_shared.m_useDurability)
        {
            toolItem.m_durability = Mathf.Max(0f, toolItem.m_durability - toolItem.m_shared.m_useDurabilityDrain);
        }
    }

    public override bool HaveStamina(float amount = 0f) => m_stamina >= amount;

    public void UseStamina(float v)
    {
        m_stamina = Mathf.Max(0f, m_stamina - v);
    }

    /// <summary>
    /// flashBar is ignored in this stub, while the game uses it to flash the stamina bar on the
    /// HUD.
    /// </summary>
    public void SetMaxStamina(float stamina, bool flashBar)
    {
        m_maxStamina = stamina;
        m_stamina = Mathf.Min(m_stamina, m_maxStamina);
    }

    /// <summary>
    /// Only stores the maximum; flashBar is ignored here, while the game flashes the eitr bar on
    /// the HUD.
    /// </summary>
    public void SetMaxEitr(float eitr, bool flashBar)
    {
        m_maxEitr = eitr;
    }

    public int GetComfortLevel() => m_comfortLevel;

    public override float GetSkillFactor(Skills.SkillType skill)
    {
        Skills skills = GetComponent<Skills>();
        return skills != null ? skills.GetSkillFactor(skill) : 0f;
    }

    public override void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        Skills skills = GetComponent<Skills>();
        if (skills != null)
        {
            skills.RaiseSkill(skill, value);
        }
    }

    /// <summary>
    /// This stub only records the name as shown and displays nothing, while the game shows the
    /// tutorial text to the player.
    /// </summary>
    public void ShowTutorial(string name, bool force = false)
    {
        m_shownTutorials.Add(name);
    }

    public List<Food> GetFoods() => m_foods;

    public bool EatFood(ItemDrop.ItemData item)
    {
        if (item.m_shared.m_food <= 0f && item.m_shared.m_foodStamina <= 0f && item.m_shared.m_foodEitr <= 0f)
        {
            return false;
        }
        foreach (Food food in m_foods)
        {
            if (food.m_item.m_shared.m_name == item.m_shared.m_name)
            {
                return false;
            }
        }
        if (m_foods.Count >= 3)
        {
            return false;
        }
        m_foods.Add(new Food
        {
            m_name = item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name,
            m_item = item,
            m_time = item.m_shared.m_foodBurnTime,
            m_health = item.m_shared.m_food,
            m_stamina = item.m_shared.m_foodStamina,
            m_eitr = item.m_shared.m_foodEitr,
        });
        UpdateFood(0f, true);
        return true;
    }

    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
        foreach (Food food in m_foods)
        {
            hp += food.m_health;
            stamina += food.m_stamina;
            eitr += food.m_eitr;
        }
    }

    public void UpdateFood(float dt, bool forceUpdate)
    {
        m_foodUpdateTimer += dt * Game.m_foodRate;
        if (m_foodUpdateTimer >= 1f || forceUpdate)
        {
            if (m_foodUpdateTimer >= 1f)
            {
                m_foodUpdateTimer -= 1f;
                for (int i = m_foods.Count - 1; i >= 0; i--)
                {
                    Food food = m_foods[i];
                    food.m_time -= 1f;
                    float left = food.m_item.m_shared.m_foodBurnTime > 0f
                        ? Mathf.Clamp01(food.m_time / food.m_item.m_shared.m_foodBurnTime)
                        : 0f;
                    food.m_health = food.m_item.m_shared.m_food * left;
                    food.m_stamina = food.m_item.m_shared.m_foodStamina * left;
                    food.m_eitr = food.m_item.m_shared.m_foodEitr * left;
                    if (food.m_time <= 0f)
                    {
                        Message(MessageHud.MessageType.Center, "$msg_food_done");
                        m_foods.RemoveAt(i);
                    }
                }
            }
            GetTotalFoodValue(out float hp, out float stamina, out float eitr);
            SetMaxHealth(hp, true);
            SetMaxStamina(stamina, true);
            SetMaxEitr(eitr, true);
        }
    }

    public bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        bool isFood = item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f;
        StatusEffect effect = item.m_shared.m_consumeStatusEffect;
        if (isFood && !EatFood(item))
        {
            return false;
        }
        if (effect != null)
        {
            m_seman.AddStatusEffect(effect, true);
        }
        else if (!isFood)
        {
            return false;
        }
        inventory.RemoveItem(item, 1);
        return true;
    }

    public void UseHotbarItem(int index)
    {
        ItemDrop.ItemData item = m_inventory.GetItemAt(index - 1, 0);
        if (item != null)
        {
            UseItem(null, item, false);
        }
    }

    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        if (piece == null)
        {
            return false;
        }
        if (mode == RequirementMode.IsKnown || m_noPlacementCost)
        {
            return true;
        }
        foreach (Piece.Requirement requirement in piece.m_resources)
        {
            if (requirement == null || requirement.m_resItem == null || requirement.m_amount <= 0)
            {
                continue;
            }
            int needed = mode == RequirementMode.CanAlmostBuild ? 1 : requirement.m_amount;
            if (m_inventory.CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) < needed)
            {
                return false;
            }
        }
        return true;
    }

    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount = 1)
    {
        if (!discover && !RequiredCraftingStation(recipe, qualityLevel, true))
        {
            return false;
        }
        return HaveRequirementItems(recipe, discover, qualityLevel, amount);
    }

    public bool HaveRequirementItems(Recipe piece, bool discover, int qualityLevel, int amount = 1)
    {
        bool any = false;
        foreach (Piece.Requirement requirement in piece.m_resources)
        {
            if (requirement == null || requirement.m_resItem == null)
            {
                continue;
            }
            int needed = discover ? 1 : requirement.GetAmount(qualityLevel) * amount;
            if (needed <= 0)
            {
                continue;
            }
            bool enough = m_inventory.CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) >= needed;
            if (piece.m_requireOnlyOneIngredient)
            {
                any |= enough;
            }
            else if (!enough)
            {
                return false;
            }
        }
        return !piece.m_requireOnlyOneIngredient || any;
    }

    /// <summary>
    /// qualityLevel and checkLevel are ignored in this stub, so only the station name is compared,
    /// while the game also checks the station's level against the recipe.
    /// </summary>
    public bool RequiredCraftingStation(Recipe recipe, int qualityLevel, bool checkLevel)
    {
        CraftingStation required = recipe.m_craftingStation;
        if (required == null)
        {
            return true;
        }
        return m_currentStation != null && m_currentStation.m_name == required.m_name;
    }

    public ItemDrop.ItemData GetFirstRequiredItem(Inventory inventory, Recipe recipe, int qualityLevel, out int amount, out int extraAmount, int craftMultiplier)
    {
        foreach (Piece.Requirement requirement in recipe.m_resources)
        {
            if (requirement == null || requirement.m_resItem == null)
            {
                continue;
            }
            int needed = requirement.GetAmount(qualityLevel) * craftMultiplier;
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                if (item.m_shared.m_name == requirement.m_resItem.m_itemData.m_shared.m_name && inventory.CountItems(item.m_shared.m_name) >= needed)
                {
                    amount = needed;
                    extraAmount = requirement.m_extraAmountOnlyOneIngredient;
                    return item;
                }
            }
        }
        amount = 0;
        extraAmount = 0;
        return null;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (Piece.Requirement requirement in requirements)
        {
            if (requirement == null || requirement.m_resItem == null)
            {
                continue;
            }
            int amount = requirement.GetAmount(qualityLevel) * multiplier;
            if (amount > 0)
            {
                m_inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, amount, itemQuality, true);
            }
        }
    }

    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold,
        bool block, bool blockHold, bool jump, bool crouch, bool run, bool autoRun, bool dodge)
    {
        // attack / secondaryAttack / block 是本帧刚按下，blockHold 是按住。一动就停下表情动作。
        if (movedir != Vector3.zero)
        {
            StopEmote();
        }
        if (attack || secondaryAttack)
        {
            StartAttack(null, secondaryAttack);
        }
        m_blocking = blockHold;
    }

    protected override void OnDamaged(HitData hit)
    {
    }

    private bool Interact(GameObject go, bool hold, bool alt)
    {
        Interactable interactable = go != null ? go.GetComponentInParent<Interactable>() : null;
        return interactable != null && interactable.Interact(this, hold, alt);
    }

    public void GetActionProgress(out string name, out float progress, out MinorActionData data)
    {
        name = "";
        progress = 0f;
        data = m_actionQueue.Count > 0 ? m_actionQueue[0] : null;
        if (data != null)
        {
            name = data.m_progressText;
            progress = data.m_duration > 0f ? Mathf.Clamp01(data.m_time / data.m_duration) : 1f;
        }
    }

    private bool IsEquipActionQueued(ItemDrop.ItemData item)
    {
        foreach (MinorActionData action in m_actionQueue)
        {
            if (action.m_item == item && (action.m_type == MinorActionData.ActionType.Equip || action.m_type == MinorActionData.ActionType.Unequip))
            {
                return true;
            }
        }
        return false;
    }

    // 换装要花时间：装备/卸下先排进动作队列，动作时间（物品的 m_equipDuration）到了才真正装上/卸下。
    public void QueueEquipAction(ItemDrop.ItemData item)
    {
        QueueAction(MinorActionData.ActionType.Equip, item, "$hud_equipping");
    }

    public void QueueUnequipAction(ItemDrop.ItemData item)
    {
        QueueAction(MinorActionData.ActionType.Unequip, item, "$hud_unequipping");
    }

    private void QueueAction(MinorActionData.ActionType type, ItemDrop.ItemData item, string text)
    {
        if (item == null || IsEquipActionQueued(item))
        {
            return;
        }
        m_actionQueue.Add(new MinorActionData { m_type = type, m_item = item, m_progressText = text, m_duration = item.m_shared.m_equipDuration });
    }

    // 队首的动作计时；到时执行并出队。
    private void UpdateActionQueue(float dt)
    {
        if (m_actionQueue.Count == 0)
        {
            return;
        }
        MinorActionData action = m_actionQueue[0];
        action.m_time += dt;
        if (action.m_time < action.m_duration)
        {
            return;
        }
        m_actionQueue.RemoveAt(0);
        if (action.m_type == MinorActionData.ActionType.Equip)
        {
            EquipItem(action.m_item);
        }
        else if (action.m_type == MinorActionData.ActionType.Unequip)
        {
            UnequipItem(action.m_item);
        }
    }

    public void RemoveEquipAction(ItemDrop.ItemData item)
    {
        m_actionQueue.RemoveAll(action => action.m_item == item);
    }

    public bool StartEmote(string emote, bool oneshot = true)
    {
        if (IsDead() || InAttack())
        {
            return false;
        }
        m_emote = emote;
        return true;
    }

    private void StopEmote()
    {
        m_emote = "";
    }

    public bool InEmote() => m_emote.Length > 0;

    /// <summary>
    /// Empty in this stub; in the game it turns the character to face the direction the player is
    /// looking.
    /// </summary>
    public void FaceLookDirection()
    {
    }

    /// <summary>
    /// This stub moves the player at once, while a game teleport waits for the destination to load
    /// before placing the player.
    /// </summary>
    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        if (IsTeleporting())
        {
            return false;
        }
        transform.position = pos;
        transform.rotation = rot;
        return true;
    }

    private bool TryGetUniqueKeyValue(string key, out string value) => m_uniqueKeyValues.TryGetValue(key, out value);

    private void AddUniqueKeyValue(string key, string value)
    {
        m_uniqueKeyValues[key] = value;
    }

    // 正在操控的东西（船舵、坐骑的鞍）：船舵控制的是船，鞍控制的是坐骑。
    private IDoodadController m_doodadController;

    public void StartDoodadControl(IDoodadController shipControl)
    {
        m_doodadController = shipControl;
    }

    public void StopDoodadControl()
    {
        m_doodadController = null;
    }

    public Ship GetControlledShip() => m_doodadController?.GetControlledComponent() as Ship;

    public override bool IsRiding() => m_doodadController?.GetControlledComponent() is Character;

    private IDoodadController GetDoodadController() => m_doodadController;

    // 死亡时：脱下身上的全部装备，建一座墓碑箱子，把背包物品按原格子全部搬进去（背包空时不建）。
    public void CreateTombStone()
    {
        if (m_inventory.GetAllItems().Count == 0)
        {
            return;
        }
        foreach (ItemDrop.ItemData worn in new[] { m_rightItem, m_leftItem, m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem, m_trinketItem })
        {
            UnequipItem(worn);
        }
        GameObject tomb = new GameObject(m_playerName + "_tombstone");
        tomb.SetActive(false);
        tomb.transform.position = transform.position;
        tomb.AddComponent<ZNetView>();
        Container container = tomb.AddComponent<Container>();
        container.m_name = m_playerName;
        container.m_width = m_inventory.GetWidth();
        container.m_height = m_inventory.GetHeight();
        tomb.SetActive(true);
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems().ToArray())
        {
            container.GetInventory().MoveItemToThis(m_inventory, item, item.m_stack, item.m_gridPos.x, item.m_gridPos.y);
        }
    }

    /// <summary>
    /// Empty in this stub; in the game it starts the spawn sequence, including the Valkyrie arrival
    /// when spawnValkyrie is true.
    /// </summary>
    public void OnSpawned(bool spawnValkyrie)
    {
    }
}
