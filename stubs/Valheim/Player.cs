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
        if (!TakeInput())
        {
            return;
        }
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
            if (piece != null)
            {
                pieces.Add(piece);
            }
        }
        return pieces;
    }

    public bool NoCostCheat() => m_noPlacementCost;

    public void UpdatePlacement(bool takeInput, float dt)
    {
    }

    public void Repair(ItemDrop.ItemData toolItem, Piece repairPiece)
    {
        if (!InPlaceMode() || m_hoveringPiece == null)
        {
            return;
        }
        float cost = toolItem.m_shared.m_attack.m_attackStamina;
        if (!HaveStamina(cost))
        {
            return;
        }
        m_stamina -= cost;
        if (toolItem.m_shared.m_useDurability)
        {
            toolItem.m_durability = Mathf.Max(0f, toolItem.m_durability - 1f);
        }
    }

    public override bool HaveStamina(float amount = 0f) => m_stamina >= amount;

    public void SetMaxStamina(float stamina, bool flashBar)
    {
        m_maxStamina = stamina;
        m_stamina = Mathf.Min(m_stamina, m_maxStamina);
    }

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
    }

    protected override void OnDamaged(HitData hit)
    {
    }

    private bool Interact(GameObject go, bool hold, bool alt)
    {
        return go != null && go.GetComponentInParent<Interactable>() != null;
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

    public void FaceLookDirection()
    {
    }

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

    public Ship GetControlledShip() => null;

    private IDoodadController GetDoodadController() => null;

    public void CreateTombStone()
    {
    }

    public void OnSpawned(bool spawnValkyrie)
    {
    }
}
