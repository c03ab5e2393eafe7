using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in is one static world, so tests that run it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What the tests of the hosted game share: a fresh player folder a test, a saved player state
// written before the start, the player's commands, the blocks as `screen` lists them, and moves
// played by drags.
public abstract class HostFixture : IDisposable
{
    protected readonly string folder;

    protected HostFixture()
    {
        folder = Path.Combine(Path.GetTempPath(), GetType().Name + "-" + Guid.NewGuid().ToString("N"));
    }

    public void Dispose()
    {
        HostRunner.Stop();
        Directory.Delete(folder, true);
        // The record is static: leave a fresh player's record to the tests that follow.
        EngineHost.PlayerFolder = folder;
        UserDataSaveLoad.Load();
    }

    static JsonArray Stages(string file)
    {
        return JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file)))["stages"].AsArray();
    }

    // The tutorial step of a player who has cleared every tutorial stage.
    protected static readonly int AfterTutorial = Stages("Tutorial.json").Count;

    // A saved player state written before the start: PlayerPrefs, the tutorial step, the given
    // number of Basic clears (the first theme's first stage, where the board starts, cleared last)
    // and changes to the saved record. Returns what the start printed.
    protected string StartWith(int tutorialStep = 0, int clears = 0, Dictionary<string, string> prefs = null, Action<SerializableUserData> record = null)
    {
        Directory.CreateDirectory(folder);
        EngineHost.PlayerFolder = folder;
        foreach (var p in prefs ?? new Dictionary<string, string>()) PlayerPrefs.SetString(p.Key, p.Value);
        UserDataSaveLoad.Load();
        if (tutorialStep > 0) UserData.Instance.SetTutorialStep(tutorialStep);
        string[] names = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data", "Sets"), "*.json").OrderBy(f => f, StringComparer.Ordinal)
            .SelectMany(f => Stages(f).Select(s => (string)s["name"])).ToArray();
        foreach (string name in names.Skip(1).Take(clears))
            UserData.Instance.ClearBasic(name);
        if (record != null)
        {
            var data = JsonUtility.FromJson<SerializableUserData>(PlayerPrefs.GetString(UserDataSaveLoad.UserDataKey));
            record(data);
            PlayerPrefs.SetString(UserDataSaveLoad.UserDataKey, JsonUtility.ToJson(data));
        }
        PlayerPrefs.Save();
        return HostRunner.Start(folder);
    }

    // A player past the tutorial, on the first stage of the first theme.
    protected string StartAfterTutorial() { return StartWith(AfterTutorial); }

    protected static GamePlayer Game { get { return Object.FindObjectOfType<GamePlayer>(); } }

    protected static string Run(string command) { return HostRunner.Run(command); }

    protected static string Screen() { return Run("screen"); }

    // A tap and the frames after it; returns what both printed.
    protected static string Tap(string what, float seconds = 2)
    {
        return Run("tap " + what) + Run("wait " + seconds.ToString(CultureInfo.InvariantCulture));
    }

    protected static string Text(string key) { return LanguageManager.Instance.GetText(key); }

    // Steps taken on a device set to another culture (its own date separators and calendar).
    protected static void InCulture(string name, Action steps)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(name);
        try { steps(); }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    // A text as the screen lists it, on one line.
    protected static string Shown(string key) { return Text(key).Replace("\n", "\\n"); }

    protected static string Popup(string key) { return "CommonPopupUI/DescText: " + Shown(key); }

    // "block 3 target cells (0,1,2) (1,1,2) centre 512 800 axis 0.71 -0.70 touch 530 790" (or "touch none")
    protected struct BlockLine
    {
        public int index;
        public bool target;
        public string cells;
        public Vector3 centre, axis;
        public Vector3? touch;
    }

    protected static BlockLine[] Blocks(string screen)
    {
        return screen.Split('\n').Where(l => l.StartsWith("block ")).Select(l =>
        {
            string[] w = l.Trim().Split(' ');
            int cells = Array.IndexOf(w, "cells"), c = Array.IndexOf(w, "centre"), t = Array.IndexOf(w, "touch");
            Func<int, float> num = i => float.Parse(w[i], CultureInfo.InvariantCulture);
            return new BlockLine
            {
                index = int.Parse(w[1]),
                target = w[2] == "target",
                cells = string.Join(" ", w.Skip(cells + 1).Take(c - cells - 1)),
                centre = new Vector3(num(c + 1), num(c + 2), 0),
                axis = new Vector3(num(c + 4), num(c + 5), 0),
                touch = w[t + 1] == "none" ? null : new Vector3(num(t + 1), num(t + 2), 0),
            };
        }).ToArray();
    }

    protected static BlockLine? Block(int index)
    {
        foreach (BlockLine b in Blocks(Screen()))
            if (b.index == index) return b;
        return null;
    }

    // The blocks by their cells, in no order of index ("target (0,1,2) (1,1,2)").
    protected static string[] Board()
    {
        return Blocks(Screen()).Select(b => (b.target ? "target " : "") + b.cells).OrderBy(x => x).ToArray();
    }

    protected static string Drag(Vector3 from, Vector3 to)
    {
        return Run(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", from.x, from.y, to.x, to.y));
    }

    // A drag from a block's centre along its axis on the screen.
    protected static string Drag(BlockLine b, float length) { return Drag(b.centre, b.centre + b.axis * length); }

    // The daily's button twice: its screen, then its stage on the board, played.
    protected static void OpenAndPlayDaily()
    {
        Tap("CenterButtons/DailyPuzzleButton");
        Tap("CenterButtons/DailyPuzzleButton", 1);
    }

    // A click on the board starts the stage on it: a touch on its first block in sight as the screen lists it.
    protected static string ClickBoard()
    {
        Vector3 at = Blocks(Screen()).First(b => b.touch != null).touch.Value;
        return Drag(at, at);
    }

    // Plays moves as a player does: each block is taken where it shows (not behind another) and
    // dragged as far as the move needs. The controller moves a block by the drag on the plane that
    // faces the camera through the grabbed point, along the block's axis as seen on that plane.
    // Returns what the drags printed.
    protected static string Drag(IEnumerable<Move> moves)
    {
        string output = "";
        Camera cam = Camera.main;
        foreach (Move m in moves)
        {
            Block b = Object.FindObjectsOfType<Block>().First(x => x.Index == m.index);
            RaycastHit hit = default;
            Func<Vector3, bool> shows = p => Physics.Raycast(cam.ScreenPointToRay(p), out hit, float.MaxValue, 1 << LayerMask.NameToLayer("Block")) && hit.collider.gameObject == b.gameObject;
            Vector3 grab = Vector3.zero;
            for (int turn = 0; !shows(grab); turn++)
            {
                // Hidden behind other blocks: a drag beside the board turns it.
                if (turn > 0) Run("drag 100 300 300 300");
                Vector3 c = cam.WorldToScreenPoint(b.transform.position), centre = new Vector3((float)Math.Round(c.x), (float)Math.Round(c.y), 0);
                grab = Enumerable.Range(0, 25 * 25).Select(i => centre + new Vector3(i % 25 - 12, i / 25 - 12, 0) * 8)
                    .OrderBy(p => (p - centre).sqrMagnitude).FirstOrDefault(p => new[] { p, p + Vector3.right * 6, p + Vector3.left * 6, p + Vector3.up * 6, p + Vector3.down * 6 }.All(shows));
                Assert.True(turn < 8);
            }
            Vector3 axis = Vector3.ProjectOnPlane(b.transform.TransformDirection(b.Direction.ToVec3()).normalized, cam.transform.forward);
            float length = m.delta * GamePlayer.BlockScale * b.transform.parent.lossyScale.x / Mathf.Clamp(1 / axis.magnitude, 1, 2.5f);
            Vector3 drop = cam.WorldToScreenPoint(hit.point + axis.normalized * length);
            output += Drag(grab, new Vector3((float)Math.Round(drop.x), (float)Math.Round(drop.y), 0));
        }
        return output;
    }
}
