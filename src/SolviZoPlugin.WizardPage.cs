/*
 * Plain data holders for a settings wizard. A page has a title, intro text, a list of on/off items
 * and a list of numeric levels. Each item or level bundles delegates that read and write its
 * value, and the config entry it belongs to.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SolviZo;

internal sealed class WizardItem {
  internal string Label;
  internal string Hint;
  internal Func<bool> Get;
  internal Action<bool> Set;
  internal Func<float> RememberedValue;
  internal Func<bool> HasRememberedValue;
  internal ConfigEntryBase Entry;
  internal Func<string> CurrentState;
}

internal sealed class WizardPage {
  internal string Title;
  internal string Intro;
  internal readonly List<WizardItem> Items = new List<WizardItem>();
  internal readonly List<WizardLevel> Levels = new List<WizardLevel>();
}

internal sealed class WizardLevel {
  internal string Title;
  internal string Intro;
  internal float Min;
  internal float Max;
  internal string Unit;
  internal int Digits;
  internal Func<float> Get;
  internal Action<float> Set;
  internal Func<bool> When;
  internal ConfigEntryBase Entry;
}
