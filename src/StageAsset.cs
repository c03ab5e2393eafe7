/*
 * ScriptableObject holding a saved stage string, its move count, solution and hint states.
 */
using System.Collections.Generic;
using UnityEngine;

public class StageAsset : ScriptableObject
{
    public string name;
    public string stage;    // StageData.Save 결과물

    public int move;
    public List<Move> solution;

    public List<StateForHint> otherStates;
}
