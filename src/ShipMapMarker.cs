/*
 * Keeps extra ship arrows on the minimap and the large map for ships the player has steered.
 * Update adds the steered ship's id to a comma-joined list in the player's custom data, clones a
 * pair of markers for each remembered ship when it first needs them, places or hides them, and
 * destroys markers whose ship is gone.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SolviZo;

// 船只地图标记：掌舵过的船算作自己的船，记进玩家存档（m_customData），下船后小地图与大地图上仍用原版船箭头标出，带船头朝向。
// 关闭后与原版一致：只在掌舵时画船标。
internal static class ShipMapMarker
{
  private const string SavedKey = "VELNEVEX_OwnShips";

  // 每条船一对标记（小地图、大地图），克隆自原版船标
  private static readonly Dictionary<Ship, RectTransform[]> Markers = new();

  // Minimap.UpdatePlayerMarker 之后调用：原版已画好正在掌舵的船，这里补上其余自己的船
  internal static void Update(Minimap minimap, Player player)
  {
    var active = SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.ShipMapMarkerEnabled.Value;
    var steered = player.GetControlledShip();
    player.m_customData.TryGetValue(SavedKey, out var saved);
    // A missing or empty entry gives an empty set, because empty pieces are dropped.
    var own = new HashSet<string>((saved ?? "").Split(',', System.StringSplitOptions.RemoveEmptyEntries));
    // Add is false for ids already known, so the saved data changes only for a new ship, and only
    // while the feature is on.
    if (active && steered != null && own.Add(IdOf(steered)))
      player.m_customData[SavedKey] = string.Join(",", own);

    // The list of current ships is read from a static field through reflection.
    foreach (var ship in (List<Ship>)Access.ShipSCurrentShips.GetValue(null))
    {
      // 掌舵中的船由原版画，不重复
      var show = active && ship != steered && own.Contains(IdOf(ship));
      // Markers are never created for ships that are not shown. Ships that already have markers go
      // through Place, which hides them when show is false.
      if (!Markers.TryGetValue(ship, out var markers))
      {
        if (!show)
          continue;
        markers = new[] { Clone(minimap.m_smallShipMarker), Clone(minimap.m_largeShipMarker) };
        Markers[ship] = markers;
      }
      Place(minimap, ship, markers[0], minimap.m_mapImageSmall, show);
      Place(minimap, ship, markers[1], minimap.m_mapImageLarge, show);
    }

    // 船没了（沉了或卸载了），标记跟着销毁
    foreach (var gone in Markers.Keys.Where(ship => ship == null).ToList())
    {
      foreach (var marker in Markers[gone])
        Object.Destroy(marker.gameObject);
      Markers.Remove(gone);
    }
  }

  // 船的 ZDOID 跟着世界存档，重进游戏不变
  private static string IdOf(Ship ship) => ((ZNetView)Access.ShipMNview.GetValue(ship)).GetZDO().m_uid.ToString();

  private static RectTransform Clone(RectTransform template)
  {
    var marker = Object.Instantiate(template, template.parent);
    marker.name = "VELNEVEX_ShipMarker";
    return marker;
  }

  // 与原版掌舵船标同样摆放：船在这张地图的可见范围内才显示，按船头朝向旋转
  private static void Place(Minimap minimap, Ship ship, RectTransform marker, RawImage map, bool show)
  {
    var pos = ship.transform.position;
    show = show && (bool)Access.MinimapIsPointVisible.Invoke(minimap, new object[] { pos, map });
    marker.gameObject.SetActive(show);
    if (!show)
      return;
    // WorldToMapPoint writes its two out values back into this array, so point[1] and point[2]
    // hold the map coordinates afterwards.
    var point = new object[] { pos, 0f, 0f };
    Access.MinimapWorldToMapPoint.Invoke(minimap, point);
    marker.anchoredPosition = (Vector2)Access.MinimapMapPointToLocalGuiPos.Invoke(minimap, new[] { point[1], point[2], map });
    // Yaw is negated because a UI rotation about z turns counterclockwise while a world heading
    // turns clockwise seen from above.
    marker.rotation = Quaternion.Euler(0f, 0f, -ship.transform.rotation.eulerAngles.y);
  }
}
