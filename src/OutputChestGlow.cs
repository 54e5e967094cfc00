/*
 * Puts a child light on a chest that pulses in brightness and then removes itself. Show creates
 * the glow or resets its timer, and Update drives the pulse each frame until the end time.
 */
using UnityEngine;

// 产出箱指示：箱子上亮起青绿色的光，一明一暗地呼吸，10 秒后自行消失
namespace SolviZo
{
    internal sealed class OutputChestGlow : MonoBehaviour
    {
        const float Duration = 10f;
        const float BreathSeconds = 1.6f;
        static readonly Color GlowColor = new Color(0.25f, 1f, 0.8f);
        Light _light;
        float _endTime;

        internal static void Show(GameObject chest)
        {
            // 同一口箱子再按一次只重新计时，不叠加
            var glow = chest.GetComponentInChildren<OutputChestGlow>();
            if (glow == null)
            {
                var go = new GameObject("VELNEVEX_OutputChestGlow");
                go.transform.SetParent(chest.transform, false);
                // Sits one unit above the chest's origin.
                go.transform.localPosition = Vector3.up;
                glow = go.AddComponent<OutputChestGlow>();
                glow._light = go.AddComponent<Light>();
                glow._light.color = GlowColor;
                glow._light.range = 4f;
            }
            glow._endTime = Time.time + Duration;
        }

        void Update()
        {
            if (Time.time >= _endTime)
            {
                // Only the glow's own child object is destroyed; the chest stays.
                Destroy(gameObject);
                return;
            }
            // 亮度在 0.5 到 3 之间按正弦起伏
            var breath = 0.5f + 0.5f * Mathf.Sin(Time.time * 2f * Mathf.PI / BreathSeconds);
            _light.intensity = Mathf.Lerp(0.5f, 3f, breath);
        }
    }
}
