/*
 * Resolves reflection handles to non-public fields, methods and nested types of game classes
 * through HarmonyLib's AccessTools, and keeps them in static readonly fields for other code to
 * read, write or invoke. Every handle is built by the static initializer of Access the first time
 * any member of it is touched, in the order written, so a later field can use an earlier one. A
 * small Unity component, BoatHoldCache, holds a container reference and a flag on a game object.
 */
using System.Reflection;
using HarmonyLib;

namespace SolviZo
{
    /// <summary>
    /// Each member is a FieldInfo, MethodInfo or Type, so each lookup is paid only once per run. A
    /// FieldInfo is used through GetValue(instance) or SetValue(instance, value), and a MethodInfo
    /// through Invoke(instance, args), with value-type results returned boxed as object.
    /// AccessTools returns null and logs a warning when a name is not found, so a missing game
    /// member shows up as a null handle rather than an error here.
    /// </summary>
    internal static class Access
    {
        internal static readonly FieldInfo ContainerNview = AccessTools.Field(typeof(Container), "m_nview");
        /// <summary>
        /// The explicit parameter list picks the overload taking one long, so Invoke needs the
        /// container as target and a one-element object array holding a boxed long.
        /// </summary>
        internal static readonly MethodInfo ContainerCheckAccess = AccessTools.Method(typeof(Container), "CheckAccess", new System.Type[] { typeof(long) });
        /// <summary>
        /// System.Type.EmptyTypes matches only the parameterless overload, so Invoke takes null or
        /// an empty array as its arguments.
        /// </summary>
        internal static readonly MethodInfo ContainerSave = AccessTools.Method(typeof(Container), "Save", System.Type.EmptyTypes);

        /// <summary>
        /// Whatever TakeInput returns comes back from Invoke as object and must be cast by the
        /// caller.
        /// </summary>
        internal static readonly MethodInfo PlayerTakeInput = AccessTools.Method(typeof(Player), "TakeInput", System.Type.EmptyTypes);
        internal static readonly FieldInfo PlayerInteractMask = AccessTools.Field(typeof(Player), "m_interactMask");
        internal static readonly FieldInfo PlayerPlacementGhost = AccessTools.Field(typeof(Player), "m_placementGhost");
        internal static readonly FieldInfo PlayerBuildPieces = AccessTools.Field(typeof(Player), "m_buildPieces");
        internal static readonly FieldInfo PlayerNoPlacementCost = AccessTools.Field(typeof(Player), "m_noPlacementCost");
        /// <summary>
        /// Looked up on Humanoid, so the target passed to Invoke must be a Humanoid or of a type
        /// derived from it.
        /// </summary>
        internal static readonly MethodInfo HumanoidGetRightItem = AccessTools.Method(typeof(Humanoid), "GetRightItem", System.Type.EmptyTypes);
        internal static readonly FieldInfo PlayerHoveringPiece = AccessTools.Field(typeof(Player), "m_hoveringPiece");
        /// <summary>
        /// Repair is matched on the pair (ItemDrop.ItemData, Piece) in that order; ItemData is a
        /// type nested in ItemDrop.
        /// </summary>
        internal static readonly MethodInfo PlayerRepair = AccessTools.Method(typeof(Player), "Repair", new System.Type[] { typeof(ItemDrop.ItemData), typeof(Piece) });

        /// <summary>
        /// Of the four Smelter handles, only GetItemConversion takes an argument, a single string.
        /// </summary>
        internal static readonly MethodInfo SmelterGetFuel = AccessTools.Method(typeof(Smelter), "GetFuel", System.Type.EmptyTypes);
        internal static readonly MethodInfo SmelterGetQueueSize = AccessTools.Method(typeof(Smelter), "GetQueueSize", System.Type.EmptyTypes);
        internal static readonly MethodInfo SmelterGetItemConversion = AccessTools.Method(typeof(Smelter), "GetItemConversion", new System.Type[] { typeof(string) });
        internal static readonly MethodInfo SmelterSpawnProcessed = AccessTools.Method(typeof(Smelter), "SpawnProcessed", System.Type.EmptyTypes);

        internal static readonly MethodInfo CookingStationGetFuel = AccessTools.Method(typeof(CookingStation), "GetFuel", System.Type.EmptyTypes);
        internal static readonly MethodInfo CookingStationHaveDoneItem = AccessTools.Method(typeof(CookingStation), "HaveDoneItem", System.Type.EmptyTypes);
        internal static readonly MethodInfo CookingStationIsFireLit = AccessTools.Method(typeof(CookingStation), "IsFireLit", System.Type.EmptyTypes);
        internal static readonly MethodInfo CookingStationGetFreeSlot = AccessTools.Method(typeof(CookingStation), "GetFreeSlot", System.Type.EmptyTypes);
        /// <summary>
        /// FindCookableItem is looked up separately on CookingStation and on Fermenter, because a
        /// MethodInfo taken from one type cannot be invoked on an instance of the other.
        /// </summary>
        internal static readonly MethodInfo CookingStationFindCookableItem = AccessTools.Method(typeof(CookingStation), "FindCookableItem", new System.Type[] { typeof(Inventory) });
        internal static readonly MethodInfo CookingStationOnUseItem = AccessTools.Method(typeof(CookingStation), "OnUseItem", new System.Type[] { typeof(Humanoid), typeof(ItemDrop.ItemData) });
        internal static readonly FieldInfo CookingStationSlots = AccessTools.Field(typeof(CookingStation), "m_slots");
        /// <summary>
        /// GetSlot and SetSlot are given no parameter list and match by name alone, which resolves
        /// only while each name has a single declaration on CookingStation.
        /// </summary>
        internal static readonly MethodInfo CookingStationGetSlot = AccessTools.Method(typeof(CookingStation), "GetSlot");
        internal static readonly MethodInfo CookingStationSetSlot = AccessTools.Method(typeof(CookingStation), "SetSlot");
        internal static readonly MethodInfo CookingStationIsItemDone = AccessTools.Method(typeof(CookingStation), "IsItemDone", new System.Type[] { typeof(string) });
        /// <summary>
        /// Binds the RPC handler itself by its (long, Vector3, int) signature; Vector3 is written
        /// fully qualified because only System.Reflection and HarmonyLib are imported here.
        /// </summary>
        internal static readonly MethodInfo CookingStationRemoveDoneItem = AccessTools.Method(typeof(CookingStation), "RPC_RemoveDoneItem", new System.Type[] { typeof(long), typeof(UnityEngine.Vector3), typeof(int) });
        /// <summary>
        /// AccessTools.Inner returns the nested Status type itself rather than a member, so callers
        /// can handle that type only through reflection.
        /// </summary>
        internal static readonly System.Type CookingStationStatus = AccessTools.Inner(typeof(CookingStation), "Status");

        internal static readonly MethodInfo PlayerGetDoodadController = AccessTools.Method(typeof(Player), "GetDoodadController", System.Type.EmptyTypes);

        internal static readonly FieldInfo FermenterHasRoof = AccessTools.Field(typeof(Fermenter), "m_hasRoof");
        internal static readonly FieldInfo FermenterExposed = AccessTools.Field(typeof(Fermenter), "m_exposed");
        internal static readonly MethodInfo FermenterGetStatus = AccessTools.Method(typeof(Fermenter), "GetStatus", System.Type.EmptyTypes);
        /// <summary>
        /// The argument array for UpdateCover must hold a boxed float then a boxed bool, for
        /// example new object[] { 1f, true }; a boxed double such as 1.0 does not convert to the
        /// float parameter.
        /// </summary>
        internal static readonly MethodInfo FermenterUpdateCover = AccessTools.Method(typeof(Fermenter), "UpdateCover", new System.Type[] { typeof(float), typeof(bool) });
        internal static readonly MethodInfo FermenterFindCookableItem = AccessTools.Method(typeof(Fermenter), "FindCookableItem", new System.Type[] { typeof(Inventory) });

        internal static readonly MethodInfo ShieldGeneratorGetFuel = AccessTools.Method(typeof(ShieldGenerator), "GetFuel", System.Type.EmptyTypes);

        /// <summary>
        /// SetValue on a FieldInfo writes the field directly and runs no game code, so nothing else
        /// is updated when this field is changed.
        /// </summary>
        internal static readonly FieldInfo InventoryMHeight = AccessTools.Field(typeof(Inventory), "m_height");
        internal static readonly MethodInfo InventoryGuiSetInventorySize = AccessTools.Method(typeof(InventoryGui), "SetInventorySize", new System.Type[] { typeof(int) });

        /// <summary>
        /// MakeByRefType describes the out or ref string parameter. Invoke writes the result back
        /// into the argument array, not into a local: with args = new object[] { key, null }, the
        /// string is read from args[1] after the call.
        /// </summary>
        internal static readonly MethodInfo PlayerTryGetUniqueKeyValue = AccessTools.Method(typeof(Player), "TryGetUniqueKeyValue", new System.Type[] { typeof(string), typeof(string).MakeByRefType() });
        internal static readonly MethodInfo PlayerAddUniqueKeyValue = AccessTools.Method(typeof(Player), "AddUniqueKeyValue", new System.Type[] { typeof(string), typeof(string) });

        internal static readonly FieldInfo HudMRootObject = AccessTools.Field(typeof(Hud), "m_rootObject");

        internal static readonly FieldInfo HotkeyBarElementPrefab = AccessTools.Field(typeof(HotkeyBar), "m_elementPrefab");
        internal static readonly FieldInfo HotkeyBarElementSpace = AccessTools.Field(typeof(HotkeyBar), "m_elementSpace");

        /// <summary>
        /// The order of the parameter types is Inventory, item, bool, and the argument array must
        /// follow the same order.
        /// </summary>
        internal static readonly MethodInfo HumanoidUseItem = AccessTools.Method(typeof(Humanoid), "UseItem", new System.Type[] { typeof(Inventory), typeof(ItemDrop.ItemData), typeof(bool) });

        internal static readonly MethodInfo PlayerIsEquipActionQueued = AccessTools.Method(typeof(Player), "IsEquipActionQueued", new System.Type[] { typeof(ItemDrop.ItemData) });

        /// <summary>
        /// These InventoryGrid handles are separate from the Inventory ones below, even where a
        /// field name such as m_width repeats, because a FieldInfo is bound to the type that
        /// declares it.
        /// </summary>
        internal static readonly FieldInfo InventoryGridMInventory = AccessTools.Field(typeof(InventoryGrid), "m_inventory");
        internal static readonly FieldInfo InventoryGridMElements = AccessTools.Field(typeof(InventoryGrid), "m_elements");
        internal static readonly FieldInfo InventoryGridMElementSpace = AccessTools.Field(typeof(InventoryGrid), "m_elementSpace");
        internal static readonly FieldInfo InventoryGridMWidth = AccessTools.Field(typeof(InventoryGrid), "m_width");

        /// <summary>
        /// There is one handle per equipment field; reading several slots takes one GetValue call
        /// for each.
        /// </summary>
        internal static readonly FieldInfo HumanoidHelmetItem = AccessTools.Field(typeof(Humanoid), "m_helmetItem");
        internal static readonly FieldInfo HumanoidChestItem = AccessTools.Field(typeof(Humanoid), "m_chestItem");
        internal static readonly FieldInfo HumanoidLegItem = AccessTools.Field(typeof(Humanoid), "m_legItem");
        internal static readonly FieldInfo HumanoidShoulderItem = AccessTools.Field(typeof(Humanoid), "m_shoulderItem");
        internal static readonly FieldInfo HumanoidUtilityItem = AccessTools.Field(typeof(Humanoid), "m_utilityItem");
        internal static readonly FieldInfo HumanoidTrinketItem = AccessTools.Field(typeof(Humanoid), "m_trinketItem");
        internal static readonly FieldInfo HumanoidLeftItem = AccessTools.Field(typeof(Humanoid), "m_leftItem");
        /// <summary>
        /// Found by name alone, with no parameter list.
        /// </summary>
        internal static readonly MethodInfo HumanoidUpdateEquipmentStatusEffects = AccessTools.Method(typeof(Humanoid), "UpdateEquipmentStatusEffects");

        internal static readonly FieldInfo ShipMNview = AccessTools.Field(typeof(Ship), "m_nview");
        internal static readonly FieldInfo ShipMSpeed = AccessTools.Field(typeof(Ship), "m_speed");
        internal static readonly FieldInfo ShipMBody = AccessTools.Field(typeof(Ship), "m_body");
        internal static readonly FieldInfo ShipMRudderValue = AccessTools.Field(typeof(Ship), "m_rudderValue");
        /// <summary>
        /// s_currentShips is static, so GetValue and SetValue take null as the instance.
        /// </summary>
        internal static readonly FieldInfo ShipSCurrentShips = AccessTools.Field(typeof(Ship), "s_currentShips");
        /// <summary>
        /// The three Minimap handles carry no parameter list and match by name alone.
        /// </summary>
        internal static readonly MethodInfo MinimapWorldToMapPoint = AccessTools.Method(typeof(Minimap), "WorldToMapPoint");
        internal static readonly MethodInfo MinimapMapPointToLocalGuiPos = AccessTools.Method(typeof(Minimap), "MapPointToLocalGuiPos");
        internal static readonly MethodInfo MinimapIsPointVisible = AccessTools.Method(typeof(Minimap), "IsPointVisible");

        internal static readonly FieldInfo ContainerMInventory = AccessTools.Field(typeof(Container), "m_inventory");
        internal static readonly MethodInfo ContainerUpdateRows = AccessTools.Method(typeof(Container), "UpdateRows", System.Type.EmptyTypes);
        internal static readonly MethodInfo BeehiveExtract = AccessTools.Method(typeof(Beehive), "Extract", System.Type.EmptyTypes);

        internal static readonly MethodInfo ContainerCheckForChanges = AccessTools.Method(typeof(Container), "CheckForChanges", System.Type.EmptyTypes);

        /// <summary>
        /// The five parameter types single out the AddItem overload that takes an item, three ints
        /// and a bool; only that exact signature matches.
        /// </summary>
        internal static readonly MethodInfo InventoryAddItemAt = AccessTools.Method(typeof(Inventory), "AddItem", new System.Type[] { typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int), typeof(bool) });
        /// <summary>
        /// Changed is matched on two bools, so its arguments are two boxed bools in that order.
        /// </summary>
        internal static readonly MethodInfo InventoryChanged = AccessTools.Method(typeof(Inventory), "Changed", new System.Type[] { typeof(bool), typeof(bool) });
        internal static readonly FieldInfo InventoryMWidth = AccessTools.Field(typeof(Inventory), "m_width");
        internal static readonly FieldInfo InventoryMBkg = AccessTools.Field(typeof(Inventory), "m_bkg");
        internal static readonly FieldInfo InventoryMInventory = AccessTools.Field(typeof(Inventory), "m_inventory");

        /// <summary>
        /// The drag-state fields are separate handles, so code that changes several of them sets
        /// each one with its own SetValue call.
        /// </summary>
        internal static readonly FieldInfo InventoryGuiMCurrentContainer = AccessTools.Field(typeof(InventoryGui), "m_currentContainer");
        internal static readonly FieldInfo InventoryGuiMContainerGrid = AccessTools.Field(typeof(InventoryGui), "m_containerGrid");
        internal static readonly FieldInfo InventoryGuiMDragGo = AccessTools.Field(typeof(InventoryGui), "m_dragGo");
        internal static readonly FieldInfo InventoryGuiMDragItem = AccessTools.Field(typeof(InventoryGui), "m_dragItem");
        internal static readonly FieldInfo InventoryGuiMDragInventory = AccessTools.Field(typeof(InventoryGui), "m_dragInventory");
        internal static readonly FieldInfo InventoryGuiMDragAmount = AccessTools.Field(typeof(InventoryGui), "m_dragAmount");
        /// <summary>
        /// SetupDragItem takes the item, its inventory and an int, in that order.
        /// </summary>
        internal static readonly MethodInfo InventoryGuiSetupDragItem = AccessTools.Method(typeof(InventoryGui), "SetupDragItem", new System.Type[] { typeof(ItemDrop.ItemData), typeof(Inventory), typeof(int) });
        internal static readonly MethodInfo InventoryGuiUpdateCraftingPanel = AccessTools.Method(typeof(InventoryGui), "UpdateCraftingPanel", new System.Type[] { typeof(bool) });

        internal static readonly FieldInfo InventoryGridMFoodEitrColor = AccessTools.Field(typeof(InventoryGrid), "m_foodEitrColor");
        internal static readonly FieldInfo InventoryGridMFoodHealthColor = AccessTools.Field(typeof(InventoryGrid), "m_foodHealthColor");
        internal static readonly FieldInfo InventoryGridMFoodStaminaColor = AccessTools.Field(typeof(InventoryGrid), "m_foodStaminaColor");

        /// <summary>
        /// These fields are declared on Character, so the same handles work on any instance of a
        /// type derived from it.
        /// </summary>
        internal static readonly FieldInfo CharacterMNview = AccessTools.Field(typeof(Character), "m_nview");
        internal static readonly FieldInfo CharacterMZanim = AccessTools.Field(typeof(Character), "m_zanim");
        internal static readonly FieldInfo CharacterMSeman = AccessTools.Field(typeof(Character), "m_seman");

        internal static readonly FieldInfo ZNetViewMZdo = AccessTools.Field(typeof(ZNetView), "m_zdo");

        /// <summary>
        /// Matched by name alone, since no parameter list is given.
        /// </summary>
        internal static readonly MethodInfo ObjectDBUpdateRegisters = AccessTools.Method(typeof(ObjectDB), "UpdateRegisters");

        internal static readonly FieldInfo ZNetSceneMNamedPrefabs = AccessTools.Field(typeof(ZNetScene), "m_namedPrefabs");
        internal static readonly MethodInfo PlayerStopEmote = AccessTools.Method(typeof(Player), "StopEmote");

        /// <summary>
        /// The SplitDialog handles below need a SplitDialog instance as their target, and cannot be
        /// read from the InventoryGui itself.
        /// </summary>
        internal static readonly FieldInfo InventoryGuiMSplitDialog = AccessTools.Field(typeof(InventoryGui), "m_splitDialog");
        internal static readonly FieldInfo SplitDialogMSplitSlider = AccessTools.Field(typeof(SplitDialog), "m_splitSlider");
        internal static readonly FieldInfo SplitDialogMSplitOkButton = AccessTools.Field(typeof(SplitDialog), "m_splitOkButton");
        internal static readonly FieldInfo SplitDialogMSplitCancelButton = AccessTools.Field(typeof(SplitDialog), "m_splitCancelButton");
        internal static readonly FieldInfo SplitDialogMSplitIcon = AccessTools.Field(typeof(SplitDialog), "m_splitIcon");
        internal static readonly FieldInfo SplitDialogMSplitIconName = AccessTools.Field(typeof(SplitDialog), "m_splitIconName");
        internal static readonly FieldInfo SplitDialogMSplitAmount = AccessTools.Field(typeof(SplitDialog), "m_splitAmount");

        /// <summary>
        /// MineRock5 and MineRock each need their own m_hitAreas handle, since a FieldInfo applies
        /// only to the type it was taken from.
        /// </summary>
        internal static readonly FieldInfo MineRock5HitAreas = AccessTools.Field(typeof(MineRock5), "m_hitAreas");
        internal static readonly MethodInfo MineRock5DamageArea = AccessTools.Method(typeof(MineRock5), "DamageArea", new System.Type[] { typeof(int), typeof(HitData) });

        internal static readonly FieldInfo MineRockHitAreas = AccessTools.Field(typeof(MineRock), "m_hitAreas");
        /// <summary>
        /// new[] builds a Type[] here, the same as the explicit new System.Type[] form used
        /// elsewhere.
        /// </summary>
        internal static readonly MethodInfo MineRockRPCHit = AccessTools.Method(typeof(MineRock), "RPC_Hit", new[] { typeof(long), typeof(HitData), typeof(int) });

        internal static readonly MethodInfo PlantTimeSincePlanted = AccessTools.Method(typeof(Plant), "TimeSincePlanted");
        internal static readonly MethodInfo PlantGetGrowTime = AccessTools.Method(typeof(Plant), "GetGrowTime");

        /// <summary>
        /// The parameter is the closed generic List&lt;Piece&gt;, written in full; only that exact
        /// constructed type matches.
        /// </summary>
        internal static readonly MethodInfo HudUpdatePieceBuildStatus = AccessTools.Method(typeof(Hud), "UpdatePieceBuildStatus", new[] { typeof(System.Collections.Generic.List<Piece>), typeof(Player) });
        internal static readonly MethodInfo HudUpdatePieceBuildStatusAll = AccessTools.Method(typeof(Hud), "UpdatePieceBuildStatusAll", new[] { typeof(System.Collections.Generic.List<Piece>), typeof(Player) });

        internal static readonly FieldInfo HudMPieceIcons = AccessTools.Field(typeof(Hud), "m_pieceIcons");
        internal static readonly FieldInfo HudMPieceIconPrefab = AccessTools.Field(typeof(Hud), "m_pieceIconPrefab");
        internal static readonly FieldInfo HudMLastSelectedPiece = AccessTools.Field(typeof(Hud), "m_lastSelectedPiece");
        internal static readonly FieldInfo HudMLastPieceCategory = AccessTools.Field(typeof(Hud), "m_lastPieceCategory");

        internal static readonly FieldInfo HudMSelectItemCategoryEffect = AccessTools.Field(typeof(Hud), "m_selectItemCategoryEffect");
        /// <summary>
        /// The four piece-icon handlers each take one UIInputHandler, so Invoke receives a
        /// one-element array.
        /// </summary>
        internal static readonly MethodInfo HudOnLeftClickPiece = AccessTools.Method(typeof(Hud), "OnLeftClickPiece", new[] { typeof(UIInputHandler) });
        internal static readonly MethodInfo HudOnRightClickPiece = AccessTools.Method(typeof(Hud), "OnRightClickPiece", new[] { typeof(UIInputHandler) });
        internal static readonly MethodInfo HudOnHoverPiece = AccessTools.Method(typeof(Hud), "OnHoverPiece", new[] { typeof(UIInputHandler) });
        internal static readonly MethodInfo HudOnHoverPieceExit = AccessTools.Method(typeof(Hud), "OnHoverPieceExit", new[] { typeof(UIInputHandler) });

        internal static readonly FieldInfo BuildUiSearchField = AccessTools.Field(typeof(BuildUi), "m_searchField");
        internal static readonly FieldInfo BuildUiSpecialButtons = AccessTools.Field(typeof(BuildUi), "m_specialButtonsContainer");

        /// <summary>
        /// PieceIconDataType must stay above the five fields that follow, because static
        /// initializers run in textual order and those fields read it while being built.
        /// </summary>
        internal static readonly System.Type PieceIconDataType = AccessTools.Inner(typeof(Hud), "PieceIconData");
        /// <summary>
        /// These handles belong to the nested PieceIconData type, so their GetValue target is a
        /// PieceIconData instance, not the Hud.
        /// </summary>
        internal static readonly FieldInfo PieceIconGo = AccessTools.Field(PieceIconDataType, "m_go");
        internal static readonly FieldInfo PieceIconIcon = AccessTools.Field(PieceIconDataType, "m_icon");
        internal static readonly FieldInfo PieceIconMarker = AccessTools.Field(PieceIconDataType, "m_marker");
        internal static readonly FieldInfo PieceIconUpgrade = AccessTools.Field(PieceIconDataType, "m_upgrade");
        internal static readonly FieldInfo PieceIconTooltip = AccessTools.Field(PieceIconDataType, "m_tooltip");

        /// <summary>
        /// GetButtonPos takes a UnityEngine.GameObject, named in full because UnityEngine is not
        /// imported.
        /// </summary>
        internal static readonly MethodInfo InventoryGridGetButtonPos = AccessTools.Method(typeof(InventoryGrid), "GetButtonPos", new[] { typeof(UnityEngine.GameObject) });

        internal static readonly MethodInfo InventoryGuiCanRepair = AccessTools.Method(typeof(InventoryGui), "CanRepair", new[] { typeof(ItemDrop.ItemData) });
        internal static readonly MethodInfo ItemDataGetMaxDurability = AccessTools.Method(typeof(ItemDrop.ItemData), "GetMaxDurability", System.Type.EmptyTypes);

        internal static readonly MethodInfo ItemDropGetTimeSinceSpawned = AccessTools.Method(typeof(ItemDrop), "GetTimeSinceSpawned", System.Type.EmptyTypes);
        internal static readonly MethodInfo ItemDropIsInsideBase = AccessTools.Method(typeof(ItemDrop), "IsInsideBase", System.Type.EmptyTypes);

        internal static readonly FieldInfo ItemDropMNview = AccessTools.Field(typeof(ItemDrop), "m_nview");
        /// <summary>
        /// s_instances is static, so it is read with GetValue(null).
        /// </summary>
        internal static readonly FieldInfo ItemDropSInstances = AccessTools.Field(typeof(ItemDrop), "s_instances");

        internal static readonly FieldInfo FishMNview = AccessTools.Field(typeof(Fish), "m_nview");
        internal static readonly FieldInfo FishMItemDrop = AccessTools.Field(typeof(Fish), "m_itemDrop");
        internal static readonly FieldInfo FishingFloatMNibbler = AccessTools.Field(typeof(FishingFloat), "m_nibbler");
        internal static readonly FieldInfo FishingFloatMNibbleTime = AccessTools.Field(typeof(FishingFloat), "m_nibbleTime");

        internal static readonly MethodInfo ItemDropSave = AccessTools.Method(typeof(ItemDrop), "Save", System.Type.EmptyTypes);

        internal static readonly FieldInfo SEDemisterBallInstance = AccessTools.Field(typeof(SE_Demister), "m_ballInstance");
        internal static readonly FieldInfo DemisterMForceField = AccessTools.Field(typeof(Demister), "m_forceField");

        internal static readonly MethodInfo SEManGetStatusEffects = AccessTools.Method(typeof(SEMan), "GetStatusEffects", System.Type.EmptyTypes);
        /// <summary>
        /// AddStatusEffect takes a StatusEffect, bool, int, float and short; the last argument must
        /// be a boxed short such as (short)0, since a boxed int does not convert to it.
        /// </summary>
        internal static readonly MethodInfo SEManAddStatusEffect = AccessTools.Method(typeof(SEMan), "AddStatusEffect", new System.Type[] { typeof(StatusEffect), typeof(bool), typeof(int), typeof(float), typeof(short) });
        /// <summary>
        /// RemoveStatusEffect is matched on a StatusEffect and a bool.
        /// </summary>
        internal static readonly MethodInfo SEManRemoveStatusEffect = AccessTools.Method(typeof(SEMan), "RemoveStatusEffect", new System.Type[] { typeof(StatusEffect), typeof(bool) });
        internal static readonly FieldInfo StatusEffectMName = AccessTools.Field(typeof(StatusEffect), "m_name");
        internal static readonly FieldInfo StatusEffectMIcon = AccessTools.Field(typeof(StatusEffect), "m_icon");
        internal static readonly FieldInfo StatusEffectMTooltip = AccessTools.Field(typeof(StatusEffect), "m_tooltip");
        /// <summary>
        /// m_ttl is declared on StatusEffect, so the handle reads it from any status effect
        /// instance, including those of derived types.
        /// </summary>
        internal static readonly FieldInfo StatusEffectMTtl = AccessTools.Field(typeof(StatusEffect), "m_ttl");

        internal static readonly FieldInfo InventoryGuiMPlayerGrid = AccessTools.Field(typeof(InventoryGui), "m_playerGrid");

        internal static readonly FieldInfo InventoryGridMElementPrefab = AccessTools.Field(typeof(InventoryGrid), "m_elementPrefab");

        internal static readonly FieldInfo InventoryElementMTooltip = AccessTools.Field(typeof(InventoryElement), "m_tooltip");
        internal static readonly FieldInfo UITooltipMTooltipPrefab = AccessTools.Field(typeof(UITooltip), "m_tooltipPrefab");
        /// <summary>
        /// The UITooltip handles are instance fields and need a UITooltip target.
        /// </summary>
        internal static readonly FieldInfo UITooltipMCurrent = AccessTools.Field(typeof(UITooltip), "m_current");
        internal static readonly FieldInfo UITooltipMTooltip = AccessTools.Field(typeof(UITooltip), "m_tooltip");
        internal static readonly FieldInfo UITooltipMShowTimer = AccessTools.Field(typeof(UITooltip), "m_showTimer");

        internal static readonly FieldInfo ChatMHideTimer = AccessTools.Field(typeof(Chat), "m_hideTimer");
    }

    /// <summary>
    /// As a MonoBehaviour, it is created with AddComponent on a GameObject rather than with new,
    /// and it is destroyed along with that object.
    /// </summary>
    internal sealed class BoatHoldCache : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// A flag kept apart from Hold, so its state does not depend on whether Hold is null.
        /// </summary>
        internal bool Searched;

        /// <summary>
        /// Holds a Container reference and starts as null until it is assigned.
        /// </summary>
        internal Container Hold;
    }
}
