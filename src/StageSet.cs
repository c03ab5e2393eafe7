/*
 * Asset that bundles a list of stages with their skins, UI theme colors, a free flag, naming keys
 * and a difficulty.
 */
using UnityEngine;
using System.Collections.Generic;

public class StageSet : ScriptableObject
{
    public List<StageAsset> stages;
    public List<StageSkin> skins;
    public int skinRepeatCount = 1;
    
    public Color ThemeUILeftColor = Color.white;
    public Color ThemeUIRightColor = Color.white;
    
    public bool isFree;

    public string key;
    public string shownName;
    public string languageKey;
    public string analyticsKey;
    public StageSetDifficulty difficulty;
}
