// 替身（stand-in）：EpicLoot 界面库的 InventoryManagement。不是真品，本插件只用它的存在判断 EpicLoot 是否已加载。
namespace EpicLoot_UnityLib
{
    public class InventoryManagement
    {
    }
}
