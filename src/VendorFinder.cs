/*
 * Adds a craftable compass tool that points the local player toward a vendor location. Once per
 * ObjectDB instance, the compass is cloned from an existing item prefab and registered, together
 * with its recipe. While the compass is in the right hand, TrySwitch cycles through the offerings
 * parsed from the config table, and TryOffer consumes one offering and asks the game for the
 * closest matching location. In the two text modes, TryIntercept claims the reply by its pin name,
 * turns it into a direction hint and arms a minimap arrow. UpdateLocal drives registration, the
 * arrow and the query timeout, all through the static state below.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;

namespace SolviZo;

internal static class VendorFinder {
  private const string PrefabName = "VELNEVEX_VendorCompass";
  private const string RecipeName = "Recipe_VELNEVEX_VendorCompass";
  private const string CloneSource = "StaffSpiritCaller";
  private const string PinName = "商人";
  private const string EmotePoint = "point";
  /// <summary>
  /// Minimum seconds between accepted offer clicks.
  /// </summary>
  private const float OfferCooldown = 0.5f;
  /// <summary>
  /// Minimum seconds between messages sent through Notify.
  /// </summary>
  private const float NotifyCooldown = 2f;
  private const string HintColor = "#7DFFB2";
  /// <summary>
  /// Inactive parent for the cloned compass prefab, created lazily by PrefabRoot.
  /// </summary>
  private static GameObject _prefabRoot;
  /// <summary>
  /// Registration runs once per ObjectDB instance, so a new instance triggers it again.
  /// </summary>
  private static ObjectDB _registeredDb;
  private static bool _querying;
  /// <summary>
  /// Number of location replies TryIntercept may still claim; TryOffer sets it to 1 for each
  /// text-mode query.
  /// </summary>
  private static int _pending;
  /// <summary>
  /// Vendor prefab name used both as the pin name of the request and as the key TryIntercept
  /// matches replies against.
  /// </summary>
  private static string _pendingName;
  /// <summary>
  /// Index into Table; EnsureTable resets it to 0 when it falls out of range.
  /// </summary>
  private static int _selected;
  private static float _offerCooldown;
  private static float _notifyCooldown;
  private static float _queryStartTime;
  /// 这一次查询已经把字给出来了，图钉回包和超时都不该再补一条。
  private static bool _hintShown;
  private static Vector3 _arrowTarget;
  /// <summary>
  /// Time at which the arrow expires; 0 means no arrow is active.
  /// </summary>
  private static float _arrowEndTime;
  private static RectTransform _arrow;
  private static Sprite _arrowSprite;
  internal static ConfigEntry<bool> Enabled;
  internal static ConfigEntry<VendorHintMode> HintMode;
  internal static ConfigEntry<int> QueryTimeoutSeconds;
  internal static ConfigEntry<int> ArrowSeconds;
  internal static ConfigEntry<string> OfferingTable;
  internal static ConfigEntry<string> ItemName;
  internal static ConfigEntry<string> RecipeItem;
  internal static ConfigEntry<int> RecipeAmount;
  internal static ConfigEntry<string> Station;
  internal static ConfigEntry<int> StationLevel;

  /// <summary>
  /// Requires both the global mod switch and this feature's own switch.
  /// </summary>
  internal static bool Active => SolviZoPlugin.ModEnabled.Value && Enabled!.Value;

  /// <summary>
  /// Must run before any other member reads these entries, because they are dereferenced without
  /// null checks.
  /// </summary>
  internal static void BindConfig(SolviZoPlugin plugin) {
    Enabled = plugin.BindUnsynced("38 - 寻找商人", "启用寻找商人", true, "提供工具「商人罗盘」：装备到手上后，右键切换要献祭的祭品、左键献祭掉 1 个祭品去问对应的商人，按「提示档位」给出指引。罗盘本身不会被消耗，祭品与商人的对应关系见「祭品对照表」。关闭后罗盘不再生效，已做出来的罗盘就只是一件普通工具。查询走原版维京石碑那条通道，服务器不装本 mod 也能用。");
    HintMode = plugin.BindUnsynced("38 - 寻找商人", "提示档位", VendorHintMode.方向与距离, "给指引的方式，从含蓄到直接：只给方向 = 只说商人在你的哪个方位、大致多远，地图上不留痕迹；方向与距离 = 在方位之外再报一个精确到 10 米的距离，地图上不留痕迹；直接标图钉 = 与原版维京石碑一样，在地图上插一个「商人」图钉并把地图打开。");
    QueryTimeoutSeconds = plugin.BindUnsynced("38 - 寻找商人", "查询超时秒数", 5, "等服务器回包的最长时间（秒）。超时还没回就提示「暂时没找到商人」。服务器那一带还没生成过商人地点时不会回包，所以超时是查不到的唯一判据。", new AcceptableValueRange<int>(1, 30));
    ArrowSeconds = plugin.BindUnsynced("38 - 寻找商人", "方向箭头显示秒数", 10, "档 1/2 给指引时，在小地图边缘额外显示一个指向商人的箭头，这里填它显示多少秒，填 0 表示不显示箭头、只留文字提示。箭头固定钉在小地图外圈、只反映方向：小地图本身只渲染可视范围内的图钉（Minimap.cs:1266 的 IsPointVisible），远处的商人根本画不出来，所以箭头不能按商人的真实坐标摆。档 3（直接标图钉）本来就有图钉，不会显示箭头。", new AcceptableValueRange<int>(0, 60));
    OfferingTable = plugin.BindUnsynced("38 - 寻找商人", "祭品对照表", "Vendor_BlackForest:Amber:哈尔多,Hildir_camp:AmberPearl:希尔迪,BogWitch_Camp:Ruby:女巫", "祭品与商人的对应关系，逗号分隔可以填多组，每组写成「地点预制体名:祭品预制体名:商人显示名」。右键罗盘就在这张表里循环切换，左键献祭掉当前这组的祭品并去查对应的商人。默认三组是游戏里全部商人：Vendor_BlackForest 哈尔多（黑森林，祭品琥珀 Amber）、Hildir_camp 希尔迪（祭品珍珠 AmberPearl）、BogWitch_Camp 女巫（沼泽，祭品红宝石 Ruby）。前两个地点预制体名取自 EpicLoot 的 gotomerchant 命令映射表，不是猜的；祭品预制体名写错不会报错、只是背包里永远找不到这个祭品。不想要的商人直接删掉那一组即可。");
    ItemName = plugin.BindUnsynced("38 - 寻找商人", "物品名称", "商人罗盘", "罗盘在游戏里显示的名字。改名字不影响已经做出来的罗盘，因为它们都是同一个预制体。");
    RecipeItem = plugin.BindUnsynced("38 - 寻找商人", "配方材料", "Amber", "制作罗盘需要的材料（填 ObjectDB 里的预制体名，默认 Amber 琥珀）。填错会没有配方，并在日志里给出警告。");
    RecipeAmount = plugin.BindUnsynced("38 - 寻找商人", "配方材料数量", 5, "制作 1 个罗盘需要的材料数量。", new AcceptableValueRange<int>(1, 100));
    Station = plugin.BindUnsynced("38 - 寻找商人", "制作站", "piece_workbench", "在哪个制作站制作（填 ZNetScene 里的预制体名，默认 piece_workbench 工作台）。留空表示徒手制作，不需要制作站。");
    StationLevel = plugin.BindUnsynced("38 - 寻找商人", "制作站等级", 1, "制作站的等级要求。", new AcceptableValueRange<int>(1, 5));
  }

  /// <summary>
  /// On each call, registers the compass if needed, redraws the arrow and ends a text-mode query
  /// once more than QueryTimeoutSeconds have passed. With a timeout of 5 and a query started at
  /// t=100, the first call after t=105 ends it.
  /// </summary>
  internal static void UpdateLocal() {
    EnsureRegistered();
    UpdateArrow();
    if (!_querying || Time.time - _queryStartTime <= QueryTimeoutSeconds!.Value) {
      return;
    }
    // _pending is left as it is here, so a reply that arrives after the timeout is still claimed
    // by TryIntercept.
    _querying = false;
    // Skips the not-found message when a reply already produced a hint.
    if (!_hintShown) {
      Message("暂时没找到商人，那一带可能还没生成过，换个地方再试试。");
    }
  }

  internal static void EnsureRegistered() {
    if (!Active || ObjectDB.instance == null || ZNetScene.instance == null) {
      return;
    }
    // Same ObjectDB instance as last time, so the compass is already registered there.
    if (_registeredDb == ObjectDB.instance) {
      return;
    }
    // The instance is recorded before the source lookup, so a missing clone source is checked only
    // once per instance.
    _registeredDb = ObjectDB.instance;
    // Skips cloning when this ObjectDB already holds a prefab with the compass name.
    if (ObjectDB.instance.GetItemPrefab(PrefabName) != null) {
      return;
    }
    GameObject source = ObjectDB.instance.GetItemPrefab(CloneSource);
    if (source == null) {
      WarnOnce(CloneSource, "寻找商人：找不到要克隆的物品预制体「StaffSpiritCaller」，商人罗盘暂不可用。");
      return;
    }
    Register(source);
  }

  /// <summary>
  /// Returns true whenever the local player holds the compass in the right hand, even when the
  /// table is empty, and false otherwise.
  /// </summary>
  internal static bool TrySwitch(Humanoid humanoid) {
    if (!Active || humanoid != Player.m_localPlayer) {
      return false;
    }
    ItemDrop.ItemData right = (ItemDrop.ItemData)Access.HumanoidGetRightItem.Invoke(humanoid, null);
    // The compass is recognised by its shared display name, compared with the current ItemName
    // value.
    if (right == null || right.m_shared.m_name != ItemName!.Value) {
      return false;
    }
    Player player = Player.m_localPlayer;
    EnsureTable();
    if (Table.Count == 0) {
      player.Message(MessageHud.MessageType.Center, "罗盘的祭品对照表是空的，检查配置。");
      return true;
    }
    // Wraps around the table; with 3 entries, _selected 2 becomes 0.
    _selected = (_selected + 1) % Table.Count;
    Offering offering = Table[_selected];
    int count = CountOffering(player, offering.Item);
    player.Message(MessageHud.MessageType.Center, count > 0 ? $"已切换献祭物为：{OfferingName(offering.Item)}（背包 {count} 个）" : "已切换献祭物为：" + OfferingName(offering.Item) + "（背包里没有）");
    return true;
  }

  /// <summary>
  /// Returns true for every press made with the compass in the right hand, including presses
  /// ignored because of emotes, attacks, cooldown, a running query, an empty table or a missing
  /// offering.
  /// </summary>
  internal static bool TryOffer(Humanoid humanoid) {
    if (!Active || humanoid != Player.m_localPlayer) {
      return false;
    }
    ItemDrop.ItemData right = (ItemDrop.ItemData)Access.HumanoidGetRightItem.Invoke(humanoid, null);
    if (right == null || right.m_shared.m_name != ItemName!.Value) {
      return false;
    }
    Player player = Player.m_localPlayer;
    if (player.InEmote() || humanoid.InAttack()) {
      return true;
    }
    if (Time.time < _offerCooldown) {
      return true;
    }
    // The cooldown is restarted before the later checks, so rejected clicks also start it.
    _offerCooldown = Time.time + OfferCooldown;
    if (_querying) {
      Notify(player, "罗盘还在寻找中，稍等一下。");
      return true;
    }
    EnsureTable();
    if (Table.Count == 0) {
      Notify(player, "罗盘的祭品对照表是空的，检查配置。");
      return true;
    }
    Offering offering = Table[_selected];
    // Removes one offering before querying; nothing in this class gives it back when the query
    // times out.
    if (!ConsumeOffering(player, offering.Item)) {
      Notify(player, "背包里没有祭品「" + OfferingName(offering.Item) + "」，按右键（格挡键）可以换一个。");
      return true;
    }
    player.Message(MessageHud.MessageType.TopLeft, "献祭 " + OfferingName(offering.Item) + "，罗盘开始转动…");
    PlayPoint(player);
    // Pin mode passes PinName as the label and sets no pending state, so the game's own pin
    // handling shows the result.
    if (HintMode!.Value == VendorHintMode.直接标图钉) {
      Game.instance.DiscoverClosestLocation(offering.Vendor, player.transform.position, PinName, (int)PinTypeFor(offering.Vendor), true);
      return true;
    }
    // Records the pending query; the vendor prefab name doubles as the pin name so that
    // TryIntercept can recognise the reply.
    _pendingName = offering.Vendor;
    _pending = 1;
    _querying = true;
    _queryStartTime = Time.time;
    _hintShown = false;
    Game.instance.DiscoverClosestLocation(offering.Vendor, player.transform.position, _pendingName, (int)PinTypeFor(offering.Vendor), true);
    return true;
  }

  /// <summary>
  /// Claims a location reply only when a query is pending and the name matches, then builds the
  /// hint from the horizontal offset to the player.
  /// </summary>
  internal static bool TryIntercept(Vector3 pos, string name) {
    if (_pending <= 0 || name != _pendingName) {
      return false;
    }
    _pending--;
    _querying = false;
    _hintShown = true;
    Player player = Player.m_localPlayer;
    if (player == null) {
      return true;
    }
    Vector3 offset = pos - player.transform.position;
    // Height is dropped so that both the angle and the distance are measured on the ground plane.
    offset.y = 0f;
    string hint = LabelFor(_pendingName) + "在你的" + DirectionText(player, offset);
    if (HintMode!.Value == VendorHintMode.方向与距离) {
      // Rounds to the nearest 10 m: 1234 m gives 123.4, which rounds to 123 and prints 1230.
      hint += $"，约 {Mathf.RoundToInt(offset.magnitude / 10f) * 10} 米";
    } else {
      // Every other mode gets a coarse distance band from RangeText.
      hint += "，" + RangeText(offset.magnitude);
    }
    player.Message(MessageHud.MessageType.Center, hint + "。");
    // A setting of 0 leaves _arrowEndTime untouched, so no new arrow starts.
    if (ArrowSeconds!.Value > 0) {
      _arrowTarget = pos;
      _arrowEndTime = Time.time + ArrowSeconds.Value;
    }
    return true;
  }

  /// <summary>
  /// Two known prefab names get their own pin types; any other name uses Icon0.
  /// </summary>
  private static Minimap.PinType PinTypeFor(string prefabName) {
    if (prefabName == "Hildir_camp") {
      return Minimap.PinType.Hildir1;
    }
    if (prefabName == "BogWitch_Camp") {
      return Minimap.PinType.Icon1;
    }
    return Minimap.PinType.Icon0;
  }

  private struct Offering {
    public string Vendor;
    public string Item;
    public string Label;
  }

  /// <summary>
  /// Parsed form of OfferingTable; _tableSource holds the raw string it was built from.
  /// </summary>
  private static readonly List<Offering> Table = new List<Offering>();
  private static string _tableSource;

  /// <summary>
  /// Re-parses only when the config string has changed. Each comma-separated group needs exactly
  /// three colon-separated, non-empty parts. For example, "A:B:C,bad,D::E" yields one entry.
  /// Duplicate groups are kept.
  /// </summary>
  private static void EnsureTable() {
    if (_tableSource == OfferingTable!.Value) {
      return;
    }
    _tableSource = OfferingTable.Value;
    Table.Clear();
    // One struct is reused for every entry; Add stores a copy of it, so later edits do not affect
    // earlier entries.
    Offering last = default;
    foreach (string raw in _tableSource.Split(',')) {
      string[] parts = raw.Split(':');
      if (parts.Length != 3) {
        continue;
      }
      string vendor = parts[0].Trim();
      string item = parts[1].Trim();
      string label = parts[2].Trim();
      if (vendor.Length == 0 || item.Length == 0 || label.Length == 0) {
        continue;
      }
      last.Vendor = vendor;
      last.Item = item;
      last.Label = label;
      Table.Add(last);
    }
    if (_selected >= Table.Count) {
      _selected = 0;
    }
  }

  /// <summary>
  /// Returns the label of the first entry with this vendor, or PinName when no entry matches.
  /// </summary>
  private static string LabelFor(string vendor) {
    foreach (Offering offering in Table) {
      if (offering.Vendor == vendor) {
        return offering.Label;
      }
    }
    return PinName;
  }

  /// <summary>
  /// Sums the stack sizes of all inventory items whose drop prefab has this name.
  /// </summary>
  private static int CountOffering(Player player, string prefab) {
    int total = 0;
    foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems()) {
      if (item.m_dropPrefab != null && item.m_dropPrefab.name == prefab) {
        total += item.m_stack;
      }
    }
    return total;
  }

  /// <summary>
  /// Takes one unit from the first matching stack only.
  /// </summary>
  private static bool ConsumeOffering(Player player, string prefab) {
    foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems()) {
      if (item.m_dropPrefab != null && item.m_dropPrefab.name == prefab) {
        player.GetInventory().RemoveItem(item, 1);
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Localized display name of the item prefab, or the raw prefab name when ObjectDB or the
  /// ItemDrop is missing.
  /// </summary>
  private static string OfferingName(string prefab) {
    GameObject go = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
    ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
    return drop == null ? prefab : Localization.instance.Localize(drop.m_itemData.m_shared.m_name);
  }

  /// 当前祭品的名字和背包里剩几个会变，每次 ItemDrop.ItemData.GetTooltip() 都现拼，覆盖不进 ObjectDB 里那一份说明。
  internal static void AppendTooltip(ItemDrop.ItemData item, ref string result) {
    // Appends only for the compass, and only when it is in the local player's inventory and the
    // table has entries.
    if (!Active || item == null || item.m_shared.m_name != ItemName!.Value) {
      return;
    }
    Player player = Player.m_localPlayer;
    if (player == null) {
      return;
    }
    Inventory inventory = player.GetInventory();
    if (inventory == null || !inventory.ContainsItem(item)) {
      return;
    }
    EnsureTable();
    if (Table.Count == 0) {
      return;
    }
    Offering offering = Table[_selected];
    int count = CountOffering(player, offering.Item);
    result += $"\n\n<color={HintColor}>祭品：{OfferingName(offering.Item)}（背包 {count}）→ {offering.Label}\n左键献祭，右键切换</color>";
  }

  /// <summary>
  /// SignedAngle around the up axis is positive when the target lies to the right of the player's
  /// facing. The result picks one of eight 45° sectors; for example, −90° has abs 90 and falls in
  /// the left-side band.
  /// </summary>
  internal static string DirectionText(Player player, Vector3 offset) {
    float angle = Vector3.SignedAngle(player.transform.forward, offset, Vector3.up);
    float abs = Mathf.Abs(angle);
    if (abs < 22.5f) {
      return "正前方";
    }
    if (abs < 67.5f) {
      return angle > 0 ? "右前方" : "左前方";
    }
    if (abs < 112.5f) {
      return angle > 0 ? "右侧" : "左侧";
    }
    if (abs < 157.5f) {
      return angle > 0 ? "右后方" : "左后方";
    }
    return "正后方";
  }

  /// <summary>
  /// Bands: under 500 m, under 1500 m, and anything farther.
  /// </summary>
  private static string RangeText(float distance) {
    if (distance < 500f) {
      return "不算太远";
    }
    if (distance < 1500f) {
      return "比较远";
    }
    return "非常远";
  }

  /// <summary>
  /// Hides the arrow when it has expired, when the minimap or player is missing, when the map mode
  /// is None or when the small-map UI parts are absent. Otherwise the arrow is placed along the
  /// world x/z direction at 0.42 of the small-map diameter from the centre.
  /// </summary>
  private static void UpdateArrow() {
    if (_arrowEndTime <= 0f) {
      return;
    }
    Minimap minimap = Minimap.instance;
    Player player = Player.m_localPlayer;
    if (Time.time > _arrowEndTime || minimap == null || player == null || minimap.m_mode == Minimap.MapMode.None || minimap.m_pinRootSmall == null || minimap.m_mapImageSmall == null) {
      HideArrow();
      return;
    }
    Vector3 offset = _arrowTarget - player.transform.position;
    Vector2 direction = new Vector2(offset.x, offset.z);
    // The target is practically under the player, so there is no usable direction.
    if (direction.sqrMagnitude < 0.01f) {
      HideArrow();
      return;
    }
    direction.Normalize();
    RectTransform arrow = EnsureArrow(minimap);
    arrow.gameObject.SetActive(true);
    arrow.anchoredPosition = direction * (SmallMapDiameter(minimap) * 0.42f);
    // Atan2(x, z) gives the bearing measured from +z; it is negated because UI rotation about z is
    // counterclockwise. A target due east gives (1, 0), 90°, and a rotation of −90°, which turns
    // the upward-pointing sprite to the right.
    arrow.localRotation = Quaternion.Euler(0f, 0f, -Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg);
  }

  /// <summary>
  /// Uses the shorter side of the small map image, so the arrow stays inside a non-square map.
  /// </summary>
  private static float SmallMapDiameter(Minimap minimap) {
    Rect rect = minimap.m_mapImageSmall.rectTransform.rect;
    return Mathf.Min(rect.width, rect.height);
  }

  /// <summary>
  /// Zeroing the end time makes UpdateArrow return early until a new hint arms the arrow.
  /// </summary>
  private static void HideArrow() {
    _arrowEndTime = 0f;
    if (_arrow != null) {
      _arrow.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Creates the arrow image once under the small-map pin root, sized at 9% of the map diameter.
  /// raycastTarget is off so the arrow does not catch pointer events. Unity's null check recreates
  /// the arrow if it was destroyed.
  /// </summary>
  private static RectTransform EnsureArrow(Minimap minimap) {
    if (_arrow != null) {
      return _arrow;
    }
    if (_arrowSprite == null) {
      _arrowSprite = BuildArrowSprite();
    }
    GameObject go = new GameObject("VELNEVEX_VendorArrow", typeof(RectTransform), typeof(Image));
    RectTransform rect = (RectTransform)go.transform;
    rect.SetParent(minimap.m_pinRootSmall, false);
    rect.anchorMin = new Vector2(0.5f, 0.5f);
    rect.anchorMax = new Vector2(0.5f, 0.5f);
    rect.pivot = new Vector2(0.5f, 0.5f);
    float size = SmallMapDiameter(minimap) * 0.09f;
    rect.sizeDelta = new Vector2(size, size);
    Image image = go.GetComponent<Image>();
    image.sprite = _arrowSprite;
    image.color = ArrowColor;
    image.raycastTarget = false;
    _arrow = rect;
    return rect;
  }

  private static readonly Color ArrowColor = new Color(1f, 0.78f, 0.2f, 0.95f);

  /// <summary>
  /// Draws a white triangle whose tip is at the top row; the Image colour tints it. The half-width
  /// shrinks linearly from 13.44 px at row 0 to 0 at row 31, measured from centre column 15.5.
  /// </summary>
  private static Sprite BuildArrowSprite() {
    const int size = 32;
    Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
    Color pixel = Color.white;
    Color clear = new Color(1f, 1f, 1f, 0f);
    float center = (size - 1) / 2f;
    for (int y = 0; y < size; y++) {
      float half = (1f - y / (float)(size - 1)) * 13.44f;
      for (int x = 0; x < size; x++) {
        texture.SetPixel(x, y, Mathf.Abs(x - center) <= half ? pixel : clear);
      }
    }
    texture.Apply();
    return Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
  }

  private static void Message(string text) {
    Player player = Player.m_localPlayer;
    if (player != null) {
      player.Message(MessageHud.MessageType.Center, text);
    }
  }

  /// <summary>
  /// One shared throttle, so any Notify call within 2 s of the previous one is dropped.
  /// </summary>
  private static void Notify(Player player, string text) {
    if (Time.time < _notifyCooldown) {
      return;
    }
    _notifyCooldown = Time.time + NotifyCooldown;
    player.Message(MessageHud.MessageType.Center, text);
  }

  private static void PlayPoint(Player player) {
    // Turns the player to face the look direction only when the emote actually started.
    if (player.StartEmote(EmotePoint, true)) {
      player.FaceLookDirection();
    }
  }

  /// <summary>
  /// Because this parent is inactive, clones placed under it stay inactive in the hierarchy even
  /// after their own SetActive(true).
  /// </summary>
  private static GameObject PrefabRoot() {
    if (_prefabRoot == null) {
      _prefabRoot = new GameObject("VELNEVEX_VendorCompass_Prefabs");
      _prefabRoot.SetActive(false);
    }
    return _prefabRoot;
  }

  /// <summary>
  /// Clones the source item and reshapes it into a single-stack tool. Missing attacks are filled
  /// in, the name and description come from config, and a tinted copy of the source icon is used.
  /// It then adds the prefab to ObjectDB, refreshes the registries, and adds it to ZNetScene's
  /// prefab list and named-prefab dictionary under its stable name hash. The recipe is added last.
  /// </summary>
  private static void Register(GameObject source) {
    ObjectDB db = ObjectDB.instance;
    ZNetScene scene = ZNetScene.instance;
    GameObject prefab = UnityEngine.Object.Instantiate(source, PrefabRoot().transform);
    prefab.name = PrefabName;
    prefab.SetActive(true);
    ItemDrop drop = prefab.GetComponent<ItemDrop>();
    ItemDrop.ItemData data = drop.m_itemData;
    data.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Tool;
    if (data.m_shared.m_attack == null) {
      data.m_shared.m_attack = new Attack();
    }
    if (data.m_shared.m_secondaryAttack == null) {
      data.m_shared.m_secondaryAttack = new Attack();
    }
    data.m_shared.m_name = ItemName!.Value;
    data.m_shared.m_description = BuildDescription();
    data.m_shared.m_icons = IconUtils.Tint(source.GetComponent<ItemDrop>().m_itemData.GetIcon(), IconTint);
    data.m_shared.m_maxStackSize = 1;
    // Points the drop prefab at the clone itself, so dropped or counted compasses resolve to this
    // prefab.
    data.m_dropPrefab = prefab;
    db.m_items.Add(prefab);
    Access.ObjectDBUpdateRegisters.Invoke(db, null);
    scene.m_prefabs.Add(prefab);
    ((Dictionary<int, GameObject>)Access.ZNetSceneMNamedPrefabs.GetValue(scene))[prefab.name.GetStableHashCode()] = prefab;
    StackWeightUtils.Apply();
    AddRecipe(db, drop);
    SolviZoPlugin.Log.LogInfo($"寻找商人：已注册物品「{data.m_shared.m_name}」与配方。");
  }

  /// <summary>
  /// Adds nothing when a recipe with this name already exists. A blank station means no crafting
  /// station is required. An unknown material or station logs one warning and adds no recipe.
  /// </summary>
  private static void AddRecipe(ObjectDB db, ItemDrop compassDrop) {
    if (db.m_recipes.Find(recipe => recipe != null && recipe.name == RecipeName) != null) {
      return;
    }
    string materialPrefab = RecipeItem!.Value;
    GameObject materialObject = ObjectDB.instance.GetItemPrefab(materialPrefab);
    ItemDrop material = materialObject != null ? materialObject.GetComponent<ItemDrop>() : null;
    if (material == null) {
      WarnOnce("material:" + materialPrefab, "寻找商人：找不到配方材料「" + materialPrefab + "」，没有生成配方。");
      return;
    }
    CraftingStation station = null;
    string stationPrefab = Station!.Value.Trim();
    if (stationPrefab.Length > 0) {
      GameObject stationObject = ZNetScene.instance.GetPrefab(stationPrefab);
      station = stationObject != null ? stationObject.GetComponent<CraftingStation>() : null;
      if (station == null) {
        WarnOnce("station:" + stationPrefab, "寻找商人：找不到制作站「" + stationPrefab + "」，没有生成配方。");
        return;
      }
    }
    Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
    recipe.name = RecipeName;
    recipe.m_item = compassDrop;
    recipe.m_amount = 1;
    recipe.m_craftingStation = station;
    recipe.m_minStationLevel = StationLevel!.Value;
    recipe.m_resources = new[] { new Piece.Requirement { m_resItem = material, m_amount = RecipeAmount!.Value } };
    db.m_recipes.Add(recipe);
  }

  /// <summary>
  /// The text follows HintMode at registration time only; a later mode change does not update the
  /// stored description.
  /// </summary>
  private static string BuildDescription() {
    string how;
    if (HintMode!.Value == VendorHintMode.只给方向) {
      how = "只报方位与大致远近，不留地图标记。";
    } else if (HintMode.Value == VendorHintMode.方向与距离) {
      how = "报方位与精确到 10 米的距离，不留地图标记。";
    } else {
      how = "直接在地图上插图钉，同原版石碑。";
    }
    return $"手持后左键献祭 1 个，右键（格挡）换祭品。\n{how}\n问不到时不指路（可能未生成），祭品照常消耗。";
  }

  private static readonly Color IconTint = new Color(0.5f, 1f, 0.7f);

  private static readonly HashSet<string> WarnedKeys = new HashSet<string>();

  /// <summary>
  /// Keys combine a kind and a prefab name, so each distinct problem is logged once for the
  /// lifetime of the static set.
  /// </summary>
  private static void WarnOnce(string key, string message) {
    if (WarnedKeys.Add(key)) {
      SolviZoPlugin.Log.LogWarning(message);
    }
  }

  /// <summary>
  /// Changes only the visual equipment: it clears the right-hand visual and shows the compass
  /// prefab in the left hand, with the same variant and quality. Ragdolls are skipped.
  /// </summary>
  internal static void MoveCompassToLeftHand(Humanoid humanoid, VisEquipment visEq, bool isRagdoll) {
    if (isRagdoll || visEq == null) {
      return;
    }
    ItemDrop.ItemData right = (ItemDrop.ItemData)Access.HumanoidGetRightItem.Invoke(humanoid, null);
    if (right == null || right.m_shared.m_name != ItemName!.Value || right.m_dropPrefab == null) {
      return;
    }
    visEq.SetRightItem(0, 0);
    visEq.SetLeftItem(right.m_dropPrefab.name.GetStableHashCode(), right.m_variant, right.m_quality);
  }
}
