/*
 * Keeps a registry of containers the local player may pull from and answers range queries over it.
 * AddContainer and RemoveContainer only queue changes. These are applied at most once per frame
 * when the registry is read, and each pending add is checked for an inventory, owner, valid ZDO
 * with a creator, and access. GetNearby caches one result list per source per frame and wraps each
 * hit in VanillaContainer. The remaining methods sort candidates, apply station and container
 * include/exclude rules from the YAML data, and total item counts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SolviZo;

public static class Boxes
{
  /// <summary>
  /// Registered changes only in FlushRegistry; AddContainer and RemoveContainer touch just the two
  /// queues.
  /// </summary>
  private static readonly HashSet<Container> Registered = new();
  private static readonly HashSet<Container> ToAdd = new();
  private static readonly HashSet<Container> ToRemove = new();
  private static int _lastRegistryFrame;

  internal static void AddContainer(Container container)
  {
    // Containers already registered are ignored, and the set drops repeated queue entries.
    if (container == null || Registered.Contains(container))
      return;
    ToAdd.Add(container);
  }

  internal static void RemoveContainer(Container container)
  {
    // A container still waiting to be added is just dropped from that queue.
    if (container == null || ToAdd.Remove(container) || !Registered.Contains(container))
      return;
    ToRemove.Add(container);
  }

  internal static IEnumerable<Container> RegisteredContainers()
  {
    FlushRegistry();
    return Registered;
  }

  private static void FlushRegistry()
  {
    // The flush happens once per frame. Changes queued after it wait until the first read in a
    // later frame.
    if (_lastRegistryFrame == Time.frameCount)
      return;
    _lastRegistryFrame = Time.frameCount;

    if (ToRemove.Count > 0)
    {
      foreach (var container in ToRemove)
      {
        Registered.Remove(container);
        ToAdd.Remove(container);
      }
      ToRemove.Clear();
    }
    if (ToAdd.Count > 0)
    {
      // Containers failing the check stay in ToAdd and are retried on every flush. A container
      // that gains access or a ZDO later is registered then.
      foreach (var container in ToAdd)
        if (IsUsableSource(container))
          Registered.Add(container);
      ToAdd.RemoveWhere(Registered.Contains);
    }
  }

  private static bool IsUsableSource(Container container)
  {
    if (container == null || container.GetInventory() == null)
      return false;
    // Containers inside another player's hierarchy are rejected; the local player's own are
    // allowed.
    var player = container.GetComponentInParent<Player>();
    if (player != null && player != Player.m_localPlayer)
      return false;
    var nview = (ZNetView)Access.ContainerNview.GetValue(container);
    if (nview == null || !nview.IsValid() || nview.GetZDO() == null)
      return false;
    // A ZDO with no creator recorded, stored as 0, is rejected.
    if (nview.GetZDO().GetLong("creator".GetStableHashCode(), 0L) == 0L)
      return false;
    return PullUtil.HasAccessToContainer(container);
  }

  private static readonly List<IContainer> EmptyResult = new(0);
  private static readonly Dictionary<int, List<IContainer>> FrameCache = new();
  private static int _frameId = -1;

  /// <summary>
  /// The key is the source's instance id, and range is not part of it. A second call in the same
  /// frame with another range returns the first list. A null source uses key 0 and gets the shared
  /// empty list.
  /// </summary>
  public static List<IContainer> GetNearby(Component src, float range)
  {
    if (Time.frameCount != _frameId)
    {
      _frameId = Time.frameCount;
      FrameCache.Clear();
    }
    var key = src != null ? src.GetInstanceID() : 0;
    if (FrameCache.TryGetValue(key, out var result))
      return result;
    result = Query(src, range);
    FrameCache[key] = result;
    return result;
  }

  private static List<IContainer> Query(Component src, float range)
  {
    if (Player.m_localPlayer == null || src == null)
      return EmptyResult;
    FlushRegistry();

    var position = src.transform.position;
    var rangeSqr = range * range;
    var result = new List<IContainer>(Registered.Count);

    foreach (var container in Registered)
    {
      // Squared distances are compared, so a range of 10 checks against 100.
      if (container == null || (container.transform.position - position).sqrMagnitude > rangeSqr)
        continue;

      // 不拾取他人正在操作的容器
      if (container.IsInUse() && !container.IsOwner())
        continue;

      result.Add(new VanillaContainer(container));
    }

    return result;
  }

  // 携带所需物资的容器排在最前，其次按距离由近到远
  #region 取用排序

  public static List<IContainer> SortForStorage(List<IContainer> containers,
    Component src, string itemPrefab)
  {
    var itemDrop = ObjectDB.instance != null
      ? ObjectDB.instance.GetItemPrefab(itemPrefab)?.GetComponent<ItemDrop>()
      : null;
    var itemName = itemDrop?.m_itemData?.m_shared?.m_name;
    var position = src.transform.position;

    // The input list is copied, so callers' order is untouched.
    var sorted = new List<IContainer>(containers);
    sorted.Sort((a, b) =>
    {
      // If the prefab cannot be resolved, itemName is null and no container counts as having the
      // item, so the order is by distance alone. For example, A at 5 m holding the item sorts
      // before B at 2 m without it.
      var aHas = HasItem(a, itemName);
      var bHas = HasItem(b, itemName);
      if (aHas != bHas)
        return aHas ? -1 : 1;
      return (a.GetPosition() - position).sqrMagnitude
          .CompareTo((b.GetPosition() - position).sqrMagnitude);
    });
    return sorted;
  }

  private static bool HasItem(IContainer container, string itemName) =>
    itemName != null && container.ItemCount(itemName) > 0;
  #endregion

  /// <summary>
  /// The current station's rules are checked first and can veto. The container's own rules follow.
  /// A station or container with no YAML entry allows everything.
  /// </summary>
  public static bool CanItemBePulled(string containerPrefab, string itemPrefab)
  {
    var station = SolviZoPlugin.CurrentStationPrefab;
    if (!string.IsNullOrWhiteSpace(station) &&
        SolviZoPlugin.YamlData.TryGetValue(station, out var stationData) &&
        !PassesChecks(stationData, itemPrefab))
      return false;
    return !SolviZoPlugin.YamlData.TryGetValue(containerPrefab, out var containerData) ||
      PassesChecks(containerData, itemPrefab);
  }

  private static bool PassesChecks(Dictionary<string, List<string>> data, string prefab)
  {
    // includeOverride wins over exclude. An exclude entry matches either the prefab itself or a
    // group in Groups containing it.
    if (data.TryGetValue("includeOverride", out var include) && include.Contains(prefab))
      return true;
    if (data.TryGetValue("exclude", out var exclude))
    {
      foreach (var entry in exclude)
      {
        if (entry == prefab)
          return false;
        if (SolviZoPlugin.Groups.TryGetValue(entry, out var group) && group.Contains(prefab))
          return false;
      }
    }
    return true;
  }

  /// <summary>
  /// 5 becomes 4, 1 becomes 0, and 0 stays 0, so the result is never negative.
  /// </summary>
  public static int ApplyLeaveOne(int amount) =>
    amount > 0 && SolviZoPlugin.LeaveOne.Value ? amount - 1 : amount;

  // 全部可用物资 = 玩家背包 + 附近的容器
  public static int CountTotal(Component src, string itemName,
    string itemPrefab, float range)
  {
    var player = Player.m_localPlayer;
    var total = player != null
      ? player.GetInventory().CountItems(itemName)
      : 0;
    // The player's own items count in full; each allowed container gives one less. With LeaveOne
    // on, a player holding 3 and containers holding 5 and 1 give 3 + 4 + 0 = 7.
    foreach (var container in GetNearby(src, range))
      if (CanItemBePulled(container.GetPrefabName(), itemPrefab))
        total += ApplyLeaveOne(container.ItemCount(itemName));
    return total;
  }

  public static int CountTotal(List<IContainer> containers, string itemName, string itemPrefab)
  {
    var player = Player.m_localPlayer;
    var total = player != null
      ? player.GetInventory().CountItems(itemName)
      : 0;
    // Same total as the range overload, but over a given list, skipping null entries.
    foreach (var container in containers)
      if (container != null &&
          CanItemBePulled(container.GetPrefabName(), itemPrefab))
        total += ApplyLeaveOne(container.ItemCount(itemName));
    return total;
  }

  // 返回首个可取用容器中的匹配物品
  public static ItemDrop.ItemData FindRepresentativeItem(List<IContainer> containers,
    string itemName, string itemPrefab)
  {
    foreach (var container in containers)
    {
      if (container == null || !CanItemBePulled(container.GetPrefabName(), itemPrefab))
        continue;
      // This cast requires every entry to be a VanillaContainer, as GetNearby produces. An item is
      // returned even when LeaveOne would leave none to take.
      var inventory = ((VanillaContainer)container).GetInventory();
      var item = inventory?.GetItem(itemName);
      if (item != null)
        return item;
    }
    return null;
  }
}
