// 替身（stand-in）：游戏的 Minimap（小地图/大地图：图钉、模式、掌舵时的船标）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Minimap : MonoBehaviour
{
    public static Minimap instance;

    public MapMode m_mode = MapMode.Small;
    public GameObject m_smallRoot;
    public GameObject m_largeRoot;
    public RectTransform m_pinRootSmall;
    public RectTransform m_pinRootLarge;
    public RawImage m_mapImageSmall;
    public RawImage m_mapImageLarge;
    public RectTransform m_smallShipMarker;
    public RectTransform m_largeShipMarker;

    // 地图纹理的边长（像素）与每像素的世界米数；两张地图各显示纹理里以玩家为中心的一块（uvRect），边长是纹理的 zoom 倍。
    public int m_textureSize = 256;
    public float m_pixelSize = 64f;
    public float m_smallZoom = 0.1f;
    public float m_largeZoom = 0.5f;

    /// <summary>
    /// Pins only live in this list and are never drawn, unlike the game, which shows their icons on
    /// the maps.
    /// </summary>
    private readonly List<PinData> m_pins = new();

    public enum MapMode
    {
        None,
        Small,
        Large,
    }

    public enum PinType
    {
        Icon0,
        Icon1,
        Hildir1,
    }

    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
        public bool m_save;
        public bool m_checked;
    }

    // 游戏里两张地图与船标来自场景预制体；替身在 Awake 时把缺的搭起来：小地图、大地图（各有图钉根与隐藏的船标）。
    public void Awake()
    {
        instance = this;
        if (m_mapImageSmall == null)
            BuildMap("small", 200f, out m_smallRoot, out m_mapImageSmall, out m_pinRootSmall, out m_smallShipMarker);
        if (m_mapImageLarge == null)
            BuildMap("large", 1000f, out m_largeRoot, out m_mapImageLarge, out m_pinRootLarge, out m_largeShipMarker);
        SetMapMode(m_mode);
    }

    private void BuildMap(string name, float size, out GameObject root, out RawImage image, out RectTransform pinRoot, out RectTransform shipMarker)
    {
        root = InventoryElement.NewChild(transform, name);
        // The map images get no texture here, whereas the game paints explored terrain onto them.
        image = InventoryElement.NewChild(root.transform, "map", typeof(RawImage)).GetComponent<RawImage>();
        image.rectTransform.sizeDelta = new Vector2(size, size);
        pinRoot = (RectTransform)InventoryElement.NewChild(image.transform, "pin_root").transform;
        shipMarker = (RectTransform)InventoryElement.NewChild(image.transform, "ship_marker", typeof(Image)).transform;
        shipMarker.gameObject.SetActive(false);
    }

    public void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            return;
        }
        CenterMap(player.transform.position);
        UpdatePlayerMarker(player, player.transform.rotation);
    }

    // 大地图打开时算“打开”。
    public static bool IsOpen() => instance != null && instance.m_mode == MapMode.Large;

    public void SetMapMode(MapMode mode)
    {
        m_mode = mode;
        m_smallRoot.SetActive(mode == MapMode.Small);
        m_largeRoot.SetActive(mode == MapMode.Large);
    }

    private void CenterMap(Vector3 centerPoint)
    {
        WorldToMapPoint(centerPoint, out float mx, out float my);
        m_mapImageSmall.uvRect = new Rect(mx - m_smallZoom / 2f, my - m_smallZoom / 2f, m_smallZoom, m_smallZoom);
        m_mapImageLarge.uvRect = new Rect(mx - m_largeZoom / 2f, my - m_largeZoom / 2f, m_largeZoom, m_largeZoom);
    }

    // 掌舵时在两张地图上画船标（按船头朝向转）；不掌舵就收起。
    private void UpdatePlayerMarker(Player player, Quaternion playerRot)
    {
        Ship ship = player.GetControlledShip();
        m_smallShipMarker.gameObject.SetActive(ship != null);
        m_largeShipMarker.gameObject.SetActive(ship != null);
        if (ship == null)
        {
            return;
        }
        WorldToMapPoint(ship.transform.position, out float mx, out float my);
        Quaternion heading = Quaternion.Euler(0f, 0f, -ship.transform.rotation.eulerAngles.y);
        m_smallShipMarker.anchoredPosition = MapPointToLocalGuiPos(mx, my, m_mapImageSmall);
        m_largeShipMarker.anchoredPosition = MapPointToLocalGuiPos(mx, my, m_mapImageLarge);
        m_smallShipMarker.rotation = heading;
        m_largeShipMarker.rotation = heading;
    }

    // 世界坐标 → 地图纹理上的 0..1 坐标（世界原点在纹理中心）。
    private void WorldToMapPoint(Vector3 p, out float mx, out float my)
    {
        float worldSize = m_textureSize * m_pixelSize;
        mx = p.x / worldSize + 0.5f;
        my = p.z / worldSize + 0.5f;
    }

    // 纹理坐标 → 地图图片上以图片中心为原点的界面坐标。
    private Vector2 MapPointToLocalGuiPos(float mx, float my, RawImage img)
    {
        Rect uv = img.uvRect;
        Rect rect = img.rectTransform.rect;
        return new Vector2((mx - uv.xMin) / uv.width * rect.width + rect.xMin, (my - uv.yMin) / uv.height * rect.height + rect.yMin);
    }

    // 点落在这张地图显示的那一块里才画得出来。
    private bool IsPointVisible(Vector3 p, RawImage map)
    {
        WorldToMapPoint(p, out float mx, out float my);
        return map.uvRect.Contains(new Vector2(mx, my));
    }

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked)
    {
        PinData pin = new PinData { m_name = name, m_type = type, m_pos = pos, m_save = save, m_checked = isChecked };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        m_pins.Remove(pin);
    }

    // 发现一个地点：同一处已有同类图钉就不再插；showMap 时打开大地图。
    public void DiscoverLocation(Vector3 pos, PinType type, string name, bool showMap)
    {
        if (!m_pins.Exists(pin => pin.m_type == type && Vector3.Distance(pin.m_pos, pos) < 1f))
        {
            AddPin(pos, type, name, true, false);
        }
        if (showMap)
        {
            SetMapMode(MapMode.Large);
        }
    }
}
