/*
 * Enumerations that back configuration choices: the sort key, where cooked food goes, how
 * durations get their bonus, the build menu layout and how much detail the vendor hint gives.
 */
namespace SolviZo
{
    /* 整理的排序依据 */
    public enum SortCriteriaEnum
    {
        Type,
        Name,
        Value,
        Weight
    }

    /* 熟食取出去向（CookedFood.CycleTarget 按顺序循环） */
    public enum CookedFoodTargetEnum
    {
        弹到地面,
        放进背包,
        送进附近箱子
    }

    /* 食物与增益时长的加成模式 */
    public enum DurationModeEnum
    {
        直接配置,
        联动控制
    }

    /* 工具锤建造界面布局 */
    public enum BuildHudLayoutEnum
    {
        老版界面,
        新版界面
    }

    /* 寻找商人的提示档位 */
    public enum VendorHintMode
    {
        只给方向,
        方向与距离,
        直接标图钉
    }
}
