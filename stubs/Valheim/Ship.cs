// 替身（stand-in）：游戏的 Ship（船：档位、舵与刚体）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class Ship : MonoBehaviour, IMonoUpdater
{
    public enum Speed
    {
        Stop,
        Back,
        Slow,
        Half,
        Full,
    }

    private static List<Ship> s_currentShips = new List<Ship>();

    public float m_stearForceOffset = 1f;
    public float m_backwardForce = 1f;

    private ZNetView m_nview;
    private Speed m_speed;
    private Rigidbody m_body;
    private float m_rudderValue;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        s_currentShips.Add(this);
    }

    private void OnDestroy()
    {
        s_currentShips.Remove(this);
    }

    // 物理步：游戏统一调度各船的 CustomFixedUpdate。
    private void FixedUpdate()
    {
        CustomFixedUpdate(Time.fixedDeltaTime);
    }

    // 替身里没有风帆与水的力；本插件只在其后加推力。
    public void CustomFixedUpdate(float fixedDeltaTime)
    {
    }

    // 掌舵的玩家加一档 / 减一档：倒船、停、慢速、半速、全速。
    public void Forward()
    {
        // Gear changes apply only on the local copy here, while the game sends them to the ship's
        // owner by RPC.
        m_speed = m_speed == Speed.Back ? Speed.Stop : m_speed == Speed.Stop ? Speed.Slow : m_speed == Speed.Slow ? Speed.Half : Speed.Full;
    }

    public void Backward()
    {
        m_speed = m_speed == Speed.Full ? Speed.Half : m_speed == Speed.Half ? Speed.Slow : m_speed == Speed.Slow ? Speed.Stop : Speed.Back;
    }
}
