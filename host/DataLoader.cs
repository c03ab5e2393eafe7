using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;

// Puts the assets a Unity scene would hold into the Game scene's objects: the stage sets, the tutorial
// and daily stages and the language table, read with JsonUtility from the Data folder beside the program
// (src/Data, copied there by Game.csproj).
public static class DataLoader
{
    public static void Fill(StageManager stageManager, LanguageManager languageManager)
    {
        string dir = Path.Combine(AppContext.BaseDirectory, "Data");

        if (stageManager != null)
        {
            // Sets/<order>_<name>.json: the themes in the order of their file names.
            stageManager.stageSets = Directory.GetFiles(Path.Combine(dir, "Sets"), "*.json")
                .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal)
                .Select(ReadSet).ToList();
            stageManager.tutorialSet = ReadSet(Path.Combine(dir, "Tutorial.json"));
            stageManager.dailyPuzzleSet = ReadSet(Path.Combine(dir, "Daily.json"));
        }

        if (languageManager != null)
        {
            LanguageData data = ScriptableObject.CreateInstance<LanguageData>();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(dir, "Language.json")), data);
            languageManager.data = data;
        }
    }

    // A set file is a StageSet with its StageAssets inline under "stages". JsonUtility leaves asset
    // references alone, so each stage is read into its own StageAsset.
    static StageSet ReadSet(string file)
    {
        string json = File.ReadAllText(file);
        StageSet set = ScriptableObject.CreateInstance<StageSet>();
        JsonUtility.FromJsonOverwrite(json, set);
        set.skins = new List<StageSkin>();
        set.stages = new List<StageAsset>();
        foreach (JsonNode node in JsonNode.Parse(json)["stages"].AsArray())
        {
            StageAsset stage = ScriptableObject.CreateInstance<StageAsset>();
            JsonUtility.FromJsonOverwrite(node.ToJsonString(), stage);
            set.stages.Add(stage);
        }
        return set;
    }
}
