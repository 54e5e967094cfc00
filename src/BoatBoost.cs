/*
 * Adds a fuel-burning thrust boost to ships. A shortcut flips a per-ship enabled flag stored in
 * the ship's ZDO. Apply, acting only for the ship's owner, loads one fuel item from the ship's
 * container into a tick budget when it runs out. It then pushes the rigidbody along the ship's
 * axis, scaled by the current speed setting's multiplier. UpdateLocal handles the toggle for the
 * local player's ship and shows a fuel icon on the HUD wind indicator, crossed out once the ZDO
 * tick count reaches zero.
 */
using BepInEx;
using UnityEngine;
using UnityEngine.UI;

namespace SolviZo;

internal static class BoatBoost
{
  private const string EnabledKey = "surtlingEnabled";
  private const string TicksKey = "surtlingTicksRemaining";

  private static GameObject _icon;
  private static GameObject _cross;
  private static string _cachedPrefab;
  private static string _cachedItemName;
  private static bool _loggedBoost;

  /// <summary>
  /// Searches the ship's children for a container only once and stores the result, null included,
  /// on a BoatHoldCache component. Searched keeps a ship with no hold from being searched again on
  /// every call.
  /// </summary>
  private static Container HoldOf(Ship ship)
  {
    if (!ship.TryGetComponent(out BoatHoldCache cache))
      cache = ship.gameObject.AddComponent<BoatHoldCache>();
    if (!cache.Searched)
    {
      cache.Searched = true;
      cache.Hold = ship.GetComponentInChildren<Container>();
    }
    return cache.Hold;
  }

  // 用配置 SecondsPerCore 计算，游戏平衡调整无需改代码
  private static float TicksPerCore => SolviZoPlugin.BoatSecondsPerCore.Value / Time.fixedDeltaTime * 10f;

  private static Ship.Speed SpeedOf(Ship ship) =>
    (Ship.Speed)Access.ShipMSpeed.GetValue(ship);

  private static ZNetView Nview(Ship ship) => (ZNetView)Access.ShipMNview.GetValue(ship);

  private static bool GetEnabled(Ship ship) =>
    Nview(ship).GetZDO().GetBool(EnabledKey, false);

  private static void SetEnabled(Ship ship, bool value) =>
    Nview(ship).GetZDO().Set(EnabledKey, value);

  /// <summary>
  /// With infinite fuel this always reports one full core, so the boost never runs dry and no cross
  /// is shown; SetTicks then skips writing, leaving the stored count as it was.
  /// </summary>
  private static float GetTicks(Ship ship)
  {
    if (SolviZoPlugin.BoatInfiniteFuel.Value)
      return TicksPerCore;
    return Nview(ship).GetZDO().GetFloat(TicksKey, 0f);
  }

  private static void SetTicks(Ship ship, float value)
  {
    if (SolviZoPlugin.BoatInfiniteFuel.Value)
      return;
    Nview(ship).GetZDO().Set(TicksKey, value);
  }

  private static ItemDrop FuelDrop()
  {
    if (ObjectDB.instance == null)
      return null;
    var prefab = ObjectDB.instance.GetItemPrefab(SolviZoPlugin.BoatFuelItem.Value);
    return prefab != null ? prefab.GetComponent<ItemDrop>() : null;
  }

  /// <summary>
  /// Inventory lookups use the item's shared name, not the prefab name. The lookup is redone only
  /// when the configured prefab string changes. If the prefab cannot be resolved, the raw setting
  /// is used and stays cached until the setting changes.
  /// </summary>
  private static string FuelItemName()
  {
    var value = SolviZoPlugin.BoatFuelItem.Value;
    if (value != _cachedPrefab)
    {
      _cachedPrefab = value;
      var fuelDrop = FuelDrop();
      _cachedItemName =
        fuelDrop != null ? fuelDrop.m_itemData.m_shared.m_name : value;
    }
    return _cachedItemName;
  }

  internal static void Apply(Ship ship)
  {
    if (ship == null || !SolviZoPlugin.ModEnabled.Value ||
        !SolviZoPlugin.BoatBoostEnabled.Value)
      return;
    var nview = Nview(ship);
    // Only the owner reads, spends and writes the tick count, so one client drives the budget and
    // the force.
    if (nview == null || !nview.IsValid() || !nview.IsOwner())
      return;

    var hold = HoldOf(ship);
    var inventory = hold != null ? (Inventory)Access.ContainerMInventory.GetValue(hold) : null;
    if (inventory == null || !GetEnabled(ship))
      return;

    var speed = SpeedOf(ship);
    // Any speed not listed gives 0, which applies no force and spends no ticks.
    var multiplier = speed switch
    {
      Ship.Speed.Back => SolviZoPlugin.BoatSpeedBack.Value,
      Ship.Speed.Slow => SolviZoPlugin.BoatSpeedSlow.Value,
      Ship.Speed.Half => SolviZoPlugin.BoatSpeedHalf.Value,
      Ship.Speed.Full => SolviZoPlugin.BoatSpeedFull.Value,
      _ => 0f,
    };

    var ticks = GetTicks(ship);
    // A core is loaded whenever the budget is at or below zero, even if the multiplier is 0.
    if (ticks <= 0f && !SolviZoPlugin.BoatInfiniteFuel.Value)
    {
      var itemName = FuelItemName();
      if (inventory.HaveItem(itemName, false))
      {
        inventory.RemoveItem(itemName, 1);
        // TicksPerCore is seconds / fixedDeltaTime * 10, so 60 s at a 0.02 s step gives 30000
        // ticks. Each call then subtracts the multiplier, so at multiplier 10 one core lasts 3000
        // calls.
        ticks += TicksPerCore;
      }
    }

    if (ticks > 0f && multiplier > 0f)
    {
      // This can drop below zero; the next refill adds a full core on top of the negative
      // remainder.
      ticks -= multiplier;
      var transform = ship.transform;
      var pos = transform.position + transform.forward * ship.m_stearForceOffset;
      var direction = speed == Ship.Speed.Back ? -1f : 1f;
      var body = (Rigidbody)Access.ShipMBody.GetValue(ship);
      var rudderValue = (float)Access.ShipMRudderValue.GetValue(ship);
      // VelocityChange ignores mass. Speed gained scales with backward force times multiplier and
      // with fixedDeltaTime, and falls as the rudder turns: a rudder of 0.5 halves it. The push is
      // applied at the steer offset along the ship's forward axis and reversed when going Back.
      body.AddForceAtPosition(
        direction * transform.forward * (ship.m_backwardForce * multiplier) *
          (1f - Mathf.Abs(rudderValue)) * Time.fixedDeltaTime,
        pos,
        ForceMode.VelocityChange);
      // The static flag limits this debug line to the first boost after load.
      if (!_loggedBoost)
      {
        _loggedBoost = true;
        SolviZoPlugin.Log.LogDebug(
          $"燃核加速生效：档位 {speed}，倍率 {multiplier}，船体质量 {(body != null ? body.mass : 0f)}");
      }
    }

    SetTicks(ship, ticks);
  }

  internal static void UpdateLocal()
  {
    var player = Player.m_localPlayer;
    var ship = player != null ? player.GetControlledShip() : null;
    if (!SolviZoPlugin.ModEnabled.Value ||
        !SolviZoPlugin.BoatBoostEnabled.Value || ship == null)
    {
      HideIcon();
      return;
    }

    // The toggle happens only when the player's input check returns true, and it writes to the
    // ship's ZDO.
    if (SolviZoPlugin.BoatBoostShortcut.Value.IsKeyDown() &&
        (bool)Access.PlayerTakeInput.Invoke(player, null))
      SetEnabled(ship, !GetEnabled(ship));

    UpdateIcon(GetEnabled(ship), GetTicks(ship) <= 0f);
  }

  private static void UpdateIcon(bool enabled, bool outOfFuel)
  {
    if (!enabled)
    {
      HideIcon();
      return;
    }

    // Created once. If the fuel prefab cannot be found, nothing is shown and the cross is not
    // built either.
    if (_icon == null)
    {
      var fuelDrop = FuelDrop();
      if (fuelDrop == null)
        return;
      _icon = new GameObject("SolviZoBoatFuelIcon");
      _icon.AddComponent<Image>().sprite = fuelDrop.m_itemData.GetIcon();
    }
    if (_cross == null)
    {
      _cross = new GameObject("SolviZoBoatFuelCross");
      var image = _cross.AddComponent<Image>();
      image.sprite = CreateCrossSprite();
      image.color = new Color(1f, 1f, 1f, 0.6f);
    }

    // Reparenting and resizing on every call keeps both under the current HUD wind indicator root.
    // The cross is drawn slightly smaller over the icon.
    Attach(_icon, 25f);
    Attach(_cross, 20f);

    _icon.SetActive(true);
    _cross.SetActive(outOfFuel);
  }

  private static void Attach(GameObject go, float size)
  {
    // Adding an Image gives the object a RectTransform, so this is not null here.
    var rect = go.GetComponent<RectTransform>();
    rect.SetParent(Hud.instance.m_shipWindIndicatorRoot);
    rect.localPosition = Vector3.zero;
    rect.localRotation = Quaternion.identity;
    rect.localScale = Vector3.one;
    rect.sizeDelta = new Vector2(size, size);
  }

  private static Sprite CreateCrossSprite()
  {
    var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
    for (var y = 0; y < 32; y++)
    {
      for (var x = 0; x < 32; x++)
      {
        // Two diagonal bands, each 7 pixels wide. For example, (0,0) and (0,31) are drawn, but
        // (16,0) is clear.
        var drawn = Mathf.Abs(x - y) <= 3 || Mathf.Abs(x + y - 31) <= 3;
        texture.SetPixel(x, y, drawn ? Color.white : Color.clear);
      }
    }
    texture.Apply();
    return Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
  }

  /// <summary>
  /// The objects are hidden, not destroyed, so UpdateIcon reuses them.
  /// </summary>
  private static void HideIcon()
  {
    if (_icon != null)
      _icon.SetActive(false);
    if (_cross != null)
      _cross.SetActive(false);
  }
}
