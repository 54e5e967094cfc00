/*
 * Builds the setup wizard's pages from the plugin's config file and caches them after the first
 * call. Pages makes one page per section that has a bool or ranged entry and adds the bool entries
 * as items. Levels then adds sliders for ranged entries to those same pages. Snapshot, Restore and
 * ResetToDefaults work on every entry the pages hold.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace SolviZo;

// 设置向导的题目：按配置文件的分节各出一页，开关项做成条目，带取值范围的数值项做成滑块。
internal static class WizardQuestions {
  /// <summary>
  /// Null until Pages first runs. Entries added to the config after that never get a place in the
  /// pages.
  /// </summary>
  private static List<WizardPage> _pages;
  private static readonly Dictionary<string, WizardPage> BySection = new Dictionary<string, WizardPage>();

  internal static List<WizardPage> Pages() {
    if (_pages != null) return _pages;
    _pages = new List<WizardPage>();
    foreach (var pair in SolviZoPlugin.CfgFile) {
      var entry = pair.Value;
      bool toggle = entry.SettingType == typeof(bool);
      // Sections whose entries are neither bool nor ranged get no page.
      if (!toggle && !IsLevel(entry)) continue;
      var section = pair.Key.Section;
      // Pages appear in the order the config enumerates its sections.
      if (!BySection.TryGetValue(section, out var page)) {
        page = new WizardPage { Title = section, Intro = $"「{section}」板块的开关与数值，改动即时生效，按「保存并关闭」写入配置文件。" };
        BySection[section] = page;
        _pages.Add(page);
      }
      // Ranged entries only make sure their page exists; their sliders come from Levels.
      if (!toggle) continue;
      page.Items.Add(new WizardItem {
        Label = pair.Key.Key,
        Hint = entry.Description.Description,
        Get = () => (bool)entry.BoxedValue,
        Set = v => entry.BoxedValue = v,
        Entry = entry
      });
    }
    return _pages;
  }

  // 给同一批页面填上数值滑块（重复调用先清空）
  internal static void Levels() {
    // Clearing first keeps repeated calls from adding the same sliders twice.
    foreach (var page in Pages()) page.Levels.Clear();
    foreach (var pair in SolviZoPlugin.CfgFile) {
      var entry = pair.Value;
      if (!IsLevel(entry)) continue;
      bool isInt = entry.Description.AcceptableValues is AcceptableValueRange<int>;
      var range = entry.Description.AcceptableValues;
      // Always found, because Pages made a page for the section of every ranged entry.
      BySection[pair.Key.Section].Levels.Add(new WizardLevel {
        Title = pair.Key.Key,
        Intro = entry.Description.Description,
        Min = isInt ? ((AcceptableValueRange<int>)range).MinValue : ((AcceptableValueRange<float>)range).MinValue,
        Max = isInt ? ((AcceptableValueRange<int>)range).MaxValue : ((AcceptableValueRange<float>)range).MaxValue,
        Unit = "",
        Digits = isInt ? 0 : 2,
        Get = () => Convert.ToSingle(entry.BoxedValue),
        Set = v => entry.BoxedValue = isInt ? (object)Mathf.RoundToInt(v) : v,
        When = () => true,
        Entry = entry
      });
    }
  }

  private static bool IsLevel(ConfigEntryBase entry) =>
    entry.Description.AcceptableValues is AcceptableValueRange<int> or AcceptableValueRange<float>;

  // 向导管理的每一项当前的值
  internal static Dictionary<ConfigEntryBase, object> Snapshot() {
    var values = new Dictionary<ConfigEntryBase, object>();
    // Before Levels has run, only the toggle entries are captured.
    foreach (var entry in Entries()) values[entry] = entry.BoxedValue;
    return values;
  }

  internal static void Restore(Dictionary<ConfigEntryBase, object> values) {
    foreach (var pair in values) pair.Key.BoxedValue = pair.Value;
  }

  // 只改内存里的值，写盘由「保存并关闭」负责
  internal static void ResetToDefaults() {
    bool saveOnConfigSetPrev = SolviZoPlugin.CfgFile.SaveOnConfigSet;
    // Auto-save is paused while the defaults are written, and the previous setting is put back
    // afterwards.
    SolviZoPlugin.CfgFile.SaveOnConfigSet = false;
    foreach (var entry in Entries()) entry.BoxedValue = entry.DefaultValue;
    SolviZoPlugin.CfgFile.SaveOnConfigSet = saveOnConfigSetPrev;
  }

  private static IEnumerable<ConfigEntryBase> Entries() {
    foreach (var page in Pages()) {
      foreach (var item in page.Items) yield return item.Entry;
      foreach (var level in page.Levels) yield return level.Entry;
    }
  }
}
