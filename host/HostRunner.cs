// Starts the game as Unity would and carries out the player's typed commands; the command line
// (Program) and the tests go through it alike.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Leaderboard;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class HostRunner
{
    static LeaderboardServer server;

    public static bool Ended { get { return EngineHost.QuitRequested; } }

    // Registers the scenes, starts the ranking and time stand-in server, loads "Loading" and runs
    // frames until GameManager's start-up has put the first stage on the board.
    public static string Start(string playerFolder)
    {
        return Capture(() =>
        {
            Directory.CreateDirectory(playerFolder);
            EngineHost.PlayerFolder = Path.GetFullPath(playerFolder);
            UserDataSaveLoad.Load();  // this player's record, not one left from an earlier run
            EngineHost.QuitRequested = false;
            server = new LeaderboardServer(Path.Combine(playerFolder, "leaderboard.json"));
            DailyPuzzleManager.leaderboardAPIURL = server.Url.TrimEnd('/');
            TimeManager.timeURL = server.Url;
            Scenes.Register();
            EngineHost.LoadScene("Loading");
            for (int i = 0; i < 20 * 30 && !StartedUp(); i++) EngineHost.Frame();
            Frames(1f);
        });
    }

    static bool StartedUp()
    {
        GamePlayer game = Object.FindObjectOfType<GamePlayer>();
        // The stage is on the board and the menus have come in (buttons wait for the title bar).
        return game != null && game.StageInfo != null && !game.IsAnimation && MainUI.Instance != null && MainUI.Instance.IsButtonPossible;
    }

    public static void Stop()
    {
        foreach (GameObject go in EngineHost.AllObjects())
            if (go && go.transform.parent == null) Object.DestroyImmediate(go);
        server?.Dispose();
        server = null;
        GooglePlayGameServiceManager.Logout();  // the next start signs in (and loads its saved game) anew
        MNRateUsPopup.Shown = null;
    }

    // One command line; returns what it printed, the game's log included.
    public static string Run(string line)
    {
        return Capture(() =>
        {
            string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return;
            switch (a[0])
            {
                case "wait": Frames(Num(a[1])); break;
                case "tap": Tap(a[1], a.Length > 2 ? string.Join(" ", a.Skip(2)) : null); Frames(0.2f); break;
                case "drag": Drag(new Vector3(Num(a[1]), Num(a[2]), 0), new Vector3(Num(a[3]), Num(a[4]), 0)); break;
                case "key" when MNRateUsPopup.Shown != null && a[1] == "Escape": MNRateUsPopup.Shown.Dismiss(); Frames(0.2f); break;
                case "key": EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); Frames(0.2f); break;
                case "screen": ShowScreen(); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine("[host] commands: wait S, tap A, drag X1 Y1 X2 Y2, key K, screen, quit"); break;
            }
        });
    }

    static string Capture(Action action)
    {
        TextWriter old = Console.Out;
        var text = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(text));
        try { action(); }
        catch (Exception e) { Console.WriteLine("[host] " + e.GetType().Name + ": " + e.Message); }
        finally { Console.SetOut(old); }
        return text.ToString();
    }

    static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    static void Frames(float seconds)
    {
        for (int i = (int)Math.Round(seconds * 30); i > 0 && !Ended; i--) EngineHost.Frame();
    }

    // "Type.Method [argument]" calls a public handler of the scene's object of that type; otherwise
    // the Button on or under the named object (the rest of the line: a name or the end of its path)
    // is clicked. Both reach only what is drawn: nothing under a disabled Canvas.
    static void Tap(string what, string argument)
    {
        // A native popup on screen takes the taps: a button of it by its label.
        if (MNRateUsPopup.Shown != null)
        {
            string label = argument == null ? what : what + " " + argument;
            if (!MNRateUsPopup.Shown.Answer(label)) Console.WriteLine("[host] the popup on screen has no button " + label);
            return;
        }
        int dot = what.LastIndexOf('.');
        Type type = dot > 0 ? Scenes.Resolve(what.Substring(0, dot)) : null;
        if (type != null && typeof(Component).IsAssignableFrom(type))
        {
            Object target = Object.FindObjectOfType(type);
            MethodInfo m = type.GetMethods().FirstOrDefault(x => x.Name == what.Substring(dot + 1) && x.GetParameters().Length == (argument == null ? 0 : 1));
            if (target == null || m == null) { Console.WriteLine("[host] no active " + what); return; }
            if (!Drawn(((Component)target).transform)) { Console.WriteLine("[host] not drawn: " + what); return; }
            object[] args = null;
            if (argument != null)
            {
                Type p = m.GetParameters()[0].ParameterType;
                args = new[] { p.IsEnum ? Enum.Parse(p, argument, true) : Convert.ChangeType(argument, p, CultureInfo.InvariantCulture) };
            }
            Console.WriteLine("[host] call " + what);
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return;
        }
        if (argument != null) what += " " + argument;  // a name with spaces, "THE EARTH"
        GameObject go = EngineHost.AllObjects().Where(g => g.activeInHierarchy && (PathOf(g) == what || PathOf(g).EndsWith("/" + what)))
            .OrderBy(g => g.GetComponentInChildren<Button>() == null).FirstOrDefault();  // of the same names, one with a button
        Button button = go == null ? null : go.GetComponent<Button>() ?? go.GetComponentInChildren<Button>();
        if (button == null) { Console.WriteLine("[host] no active button at " + what); return; }
        if (!Drawn(button.transform)) { Console.WriteLine("[host] not drawn: " + PathOf(button.gameObject)); return; }
        if (!button.interactable) { Console.WriteLine("[host] not interactable: " + PathOf(button.gameObject)); return; }
        Console.WriteLine("[host] tap " + PathOf(button.gameObject));
        try { button.onClick.Invoke(); }
        catch (Exception e) { Debug.LogException(e); }
    }

    static void Drag(Vector3 from, Vector3 to)
    {
        EngineHost.SetMouse(from, true);
        EngineHost.Frame();
        const int steps = 10;
        for (int i = 1; i <= steps; i++)
        {
            EngineHost.SetMouse(from + (to - from) * (i / (float)steps), true);
            EngineHost.Frame();
        }
        EngineHost.SetMouse(to, false);
        EngineHost.Frame();
        Frames(0.5f);
    }

    static string PathOf(GameObject go)
    {
        string path = go.name;
        for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
        return path;
    }

    // What a player sees: the active texts, and the board's blocks with where to drag them.
    static void ShowScreen()
    {
        foreach (GameObject root in EngineHost.AllObjects().Where(g => g.transform.parent == null && g.activeSelf))
            foreach (Transform t in root.GetComponentsInChildren<Transform>())
            {
                Graphic g = (Graphic)t.GetComponent<Text>() ?? t.GetComponent<TMP_Text>();
                string text = g == null || !g.enabled || !Drawn(t) ? null : g is Text x ? x.text : ((TMP_Text)g).text;
                if (!string.IsNullOrEmpty(text)) Console.WriteLine("text " + PathOf(t.gameObject) + ": " + text.Replace("\n", "\\n"));
                if (t.GetComponent<Image>() is Image i && i.enabled && Drawn(t)) Console.WriteLine("image " + PathOf(t.gameObject));
            }
        GamePlayer game = Object.FindObjectOfType<GamePlayer>();
        var blocks = game == null ? null : (List<Block>)typeof(GamePlayer).GetField("blocks", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
        Camera cam = Camera.main;
        if (blocks == null || cam == null) return;
        Console.WriteLine("board " + Cell(game.Size) + (game.IsPlay ? " play" : game.IsFinish ? " finished" : ""));
        foreach (Block b in blocks.Where(b => b && b.gameObject.activeInHierarchy))
        {
            Vector3 centre = b.transform.position;
            Vector3 s = cam.WorldToScreenPoint(centre);
            Vector3 axis = cam.WorldToScreenPoint(centre + b.transform.TransformDirection(b.Direction.ToVec3()).normalized * 0.1f) - s;
            Vector2 dir = new Vector2(axis.x, axis.y).normalized;
            Vector3? touch = InSight(cam, b, s);
            string at = touch == null ? "none" : string.Format(CultureInfo.InvariantCulture, "{0:0} {1:0}", touch.Value.x, touch.Value.y);
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "block {0}{1} cells {2} centre {3:0} {4:0} axis {5:0.00} {6:0.00} touch {7}",
                b.Index, b.IsTarget ? " target" : "", string.Join(" ", b.GetPositions().Select(Cell)), s.x, s.y, dir.x, dir.y, at));
        }
        // A hint's ghost block slides the next move: which block, how many cells along its axis.
        object hint = typeof(GamePlayer).GetField("hintState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
        var next = hint == null ? null : ((SolveResult)hint.GetType().GetField("result").GetValue(hint)).solution;
        if (next != null && next.Count > 0)
            Console.WriteLine("hint block " + next[0].index + " moves " + next[0].delta + ", " + hint.GetType().GetField("remainCount").GetValue(hint) + " hinted moves left");
    }

    // A point near the block's centre where a touch reaches that block, not one in front of it; none
    // when other blocks hide it from this view.
    static Vector3? InSight(Camera cam, Block b, Vector3 centre)
    {
        for (int r = 0; r <= 150; r += 10)
            for (int a = 0; a < 360; a += 30)
            {
                Vector3 p = centre + new Vector3(Mathf.Cos(a * Mathf.Deg2Rad), Mathf.Sin(a * Mathf.Deg2Rad), 0) * r;
                if (Physics.Raycast(cam.ScreenPointToRay(p), out RaycastHit hit, float.MaxValue, 1 << LayerMask.NameToLayer("Block"))
                    && hit.collider.gameObject == b.gameObject)
                    return p;
            }
        return null;
    }

    // Under a disabled Canvas nothing is drawn.
    static bool Drawn(Transform t)
    {
        for (; t != null; t = t.parent)
            if (t.GetComponent<Canvas>() is Canvas c && !c.enabled) return false;
        return true;
    }

    static string Cell(Int3 c) { return "(" + c.x + "," + c.y + "," + c.z + ")"; }
}
