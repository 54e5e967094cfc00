/*
 * Animates a picked-up object flying to the player and then destroys it. Setup must set the start,
 * end and duration before the first Update.
 */
using UnityEngine;

// 吸物动效：把刚拾起的物体沿一条抛物线抛向玩家
namespace SolviZo
{
    internal sealed class PickupFlyer : MonoBehaviour
    {
        const float Height = 1.2f;
        Vector3 _start;
        Vector3 _end;
        float _duration;
        float _elapsed;

        internal void Setup(Vector3 start, Vector3 end, float duration)
        {
            _start = start;
            _end = end;
            _duration = duration;
        }

        void Update()
        {
            _elapsed += Time.deltaTime;
            // A zero duration drives t to 1 on the first frame with a positive deltaTime, so the
            // object is destroyed at once.
            var t = Mathf.Clamp01(_elapsed / _duration);
            // The straight-line path is lifted by sin(πt) times Height: zero at both ends and the
            // full 1.2 at t = 0.5.
            transform.position = Vector3.Lerp(_start, _end, t) + Vector3.up * (Mathf.Sin(t * Mathf.PI) * Height);
            transform.Rotate(Vector3.up * (720f * Time.deltaTime));
            // Spins 720 degrees per second while shrinking from full size to 0.4 at the end.
            transform.localScale = Vector3.one * (1f - 0.6f * t);
            if (t >= 1f)
            {
                Destroy(gameObject);
            }
        }
    }
}
