using System;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;

/// <summary>
/// Owns the level and theme packs, the selected ones, and the current colour set.
/// </summary>
public class PackManager : Singleton<PackManager>
{
    [SerializeField] private float m_unlockTransitionTime = 0.5f;
    [SerializeField] private EaseType m_unlockEasing = EaseType.QuadOut;

    public ColourSet CurrentColourSet { get { return null; } }
    public static ColourSet GetCurrentColourSet() { return Instance.CurrentColourSet; }
    public LevelPack SelectedLevelPack { get; private set; }
    public bool IsOverrideWithDefaultTheme { get; private set; }
    public float UnlockTransitionTime { get { return m_unlockTransitionTime; } }
    public EaseType UnlockEasing { get { return m_unlockEasing; } }
    public bool AreTutorialsComplete { get { return false; } }

    public void SelectPack(Pack pack, bool bPlayAudio = true, LevelSelectController.LoadLevelSource source = LevelSelectController.LoadLevelSource.None) { }
    public void SelectPack(string packName, bool bPlayAudio, LevelSelectController.LoadLevelSource source) { }
    public void SetOverrideWithDefaultTheme(bool useDefault, float duration) { }
    public LevelPack GetNextLevelPack(LevelPack current, bool forward) { return null; }
    public bool HasPrevLevelPack() { return false; }
    public bool HasNextLevelPack() { return false; }
    public bool CanPlayerBuyLevelPack() { return false; }
    public bool CanPlayerBuyThemePack() { return false; }
    public void OnPackPurchased() { }
    public void OnPackDenied() { }
    public void UnlockAll() { }
    public void ResetPacksToDefault() { }
}
