// 替身（stand-in）：Unity 引擎的 UnityEngine.U2D。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    /// <summary>
    /// GetSprite returns a clone under the original name; Unity's clone name ends "(Clone)".
    /// </summary>
    public class SpriteAtlas : Object
    {
        private readonly List<Sprite> _packed = new();

        public SpriteAtlas()
        {
            RegisterAsset(this);
        }

        public void Add(Sprite[] sprites)
        {
            _packed.AddRange(sprites);
        }

        // 按名字取图集里的精灵，返回一份副本（名字同原精灵）；没有就返回 null。
        public Sprite GetSprite(string name)
        {
            foreach (Sprite s in _packed)
            {
                if (s != null && s.name == name)
                {
                    Sprite copy = Instantiate(s);
                    copy.name = s.name;
                    return copy;
                }
            }
            return null;
        }
    }
}
