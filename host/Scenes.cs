// The game's two scenes as the host builds them: each a short list of objects and the components
// they hold. Their serialized fields are then filled the way Unity's scene loading would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Scenes
{
    // "path: Type Type ...": a path with '/' puts the object under one listed before it.
    static readonly string[] Loading =
    {
        "AnalyticsManager: AnalyticsManager GoogleAnalyticsV4",
        "LoadingScene: LoadingScene",
    };

    static readonly string[] Game =
    {
        "GameManager: GameManager",
        "StageManager: StageManager",
        "GamePlayer: GamePlayer",
        "Main Camera: Camera CameraController ToneMapping UnityStandardAssets.CinematicEffects.AmbientOcclusion GoogleARCore.ARCoreBackgroundRenderer",
        "Background: Background",
        "Canvas: RectTransform Canvas MainUI",
        "Canvas/SafeArea: ScreenSizeByBanner",
        "Canvas/BackgroundUI: BackgroundUI",
        "RushHourController: RushHourController_Mouse RushHourController_Mobile",
        "LanguageManager: LanguageManager",
        "AudioManager: AudioManager",
        "GifManager: GifManager AppAdvisory.VSGIF.GIFElement",
        "GameAdManager: GameAdManager",
        "ARManager: ARManager",
        "ARCore Device: GoogleARCore.ARCoreSession",
        "SurfaceDetection: SurfaceDetection",
        "SetGamePosition: SetGamePosition",
        "EventSystem: UnityEngine.EventSystems.EventSystem",
    };

    const int MaxDepth = 8;
    static List<Component> top;
    static Transform prefabs;

    public static void Register()
    {
        EngineHost.RegisterScene("Loading", () => Build("Loading", Loading));
        EngineHost.RegisterScene("Game", () => { Build("Game", Game); GameValues(); });
    }

    // A type of the game, of an SDK stand-in or of the engine, by its name.
    public static Type Resolve(string name)
    {
        Assembly engine = typeof(GameObject).Assembly;
        return Type.GetType(name + ", Game") ?? engine.GetType(name) ?? engine.GetType("UnityEngine." + name);
    }

    static void Build(string scene, string[] list)
    {
        Console.WriteLine("[host] scene " + scene);
        top = new List<Component>();
        // Prefabs are templates under an inactive holder: they run nothing, and their copies are active.
        prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        var made = new Dictionary<string, GameObject>();
        foreach (string entry in list)
        {
            string[] parts = entry.Split(':');
            string path = parts[0];
            int slash = path.LastIndexOf('/');
            var go = new GameObject(path.Substring(slash + 1));
            if (slash >= 0) go.transform.SetParent(made[path.Substring(0, slash)].transform, false);
            if (go.transform.parent is RectTransform) go.AddComponent<RectTransform>();
            if (go.name == "Main Camera") go.tag = "MainCamera";
            made[path] = go;
            foreach (string name in parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                Type t = Resolve(name);
                if (t == null) Console.WriteLine("[host] not in the build: " + name);
                else top.Add(go.GetComponent(t) ?? go.AddComponent(t));
            }
        }
        foreach (Component c in top.ToArray()) Fill(c, c.transform, 0, new List<Component> { c });
        // Each ButtonUI's Button calls OnButtonClicked, as wired in the editor, and its clips
        // Button_Show and Button_Hide leave that Button's object active and inactive.
        foreach (GameObject go in EngineHost.AllObjects())
            foreach (ButtonUI b in go.GetComponents<ButtonUI>())
                if (b.button != null)
                {
                    b.button.onClick.AddListener(b.OnButtonClicked);
                    ShowHideClips(b.buttonAnim, "Button_Show", "Button_Hide", b.button.gameObject);
                }
    }

    // The few values of the Game scene that the code needs beyond the generic fill.
    static void GameValues()
    {
        var game = (GamePlayer)top.FirstOrDefault(c => c is GamePlayer);
        if (game != null)
        {
            foreach (GameObject p in new[] { game.BlockPrefab_2_1, game.BlockPrefab_3_1, game.BlockPrefab_T })
            {
                p.AddComponent<Block>();
                p.AddComponent<BoxCollider>();
                p.AddComponent<MeshRenderer>();
                p.layer = LayerMask.NameToLayer("Block");
            }
            Hold(game.WallPrefab.goalEffectPrefab, typeof(GoalEffect), 1, new List<Component>());
        }
        // The GIF's own texts sit on its canvases, which draw into the GIF only and start hidden.
        foreach (GifManager g in top.OfType<GifManager>())
        {
            g.DailyTimeText.transform.SetParent(g.DailyGIFUI.transform, false);
            g.BasicStagenameText.transform.SetParent(g.BasicARGIFUI.transform, false);
            foreach (Component c in new Component[] { g.DailyGIFUI.transform, g.BasicARGIFUI.transform, g.percentText, g.rankText })
                c.transform.SetParent(c is TMPro.TMP_Text ? g.CanvasForWatermark.transform : g.CanvasForGIF.transform, false);
            foreach (Component c in new Component[] { g.CanvasForGIF, g.CameraForGIF, g.CanvasForWatermark, g.CameraForWatermark })
                c.gameObject.SetActive(false);
        }
        // The gift's counts and icons sit on the reward objects that it shows and hides.
        foreach (GiftUI g in top.OfType<MainUI>().Select(ui => ui.GiftUI))
            foreach (var (item, holder) in new (Component, GameObject)[] { (g.HintCountText, g.HintObj), (g.UndoCountText, g.UndoObj),
                (g.CenterCountText, g.CenterObj), (g.CenterHintIcon.transform, g.CenterObj), (g.CenterUndoIcon.transform, g.CenterObj),
                (g.AdHintCountText, g.AdHintObj), (g.AdUndoCountText, g.AdUndoObj), (g.AdCenterCountText, g.AdCenterObj),
                (g.AdCenterHintIcon.transform, g.AdCenterObj), (g.AdCenterUndoIcon.transform, g.AdCenterObj) })
                item.transform.SetParent(holder.transform, false);
        // The buy buttons are buttons calling MainUI, and the store holds the ad-free and restore
        // buttons, as wired in the editor.
        foreach (MainUI ui in top.OfType<MainUI>())
        {
            ui.BuyThemeButton.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(ui.OnClickedBuyThemeButton);
            ui.BuyAllThemeButtonStageList.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(ui.OnClickedBuyAllThemeStageListButton);
            ui.BuyAllThemeButtonGame.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(ui.OnClickedBuyAllThemeGameButton);
            var adFree = new GameObject("BuyAdFreeButton", typeof(RectTransform));
            adFree.transform.SetParent(ui.StoreUI.transform, false);
            Hold(adFree, typeof(BuyAdFreeButtonUI), 1, new List<Component>());
            adFree.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(ui.OnClickedBuyAdFreeButton);
            var restore = new GameObject("RestoreButton", typeof(RectTransform));
            restore.transform.SetParent(ui.StoreUI.transform, false);
            restore.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(ui.StoreUI.OnClickedRestoreButton);
        }
        // The language list: a button a language, each calling its LanguageButtonUI as wired in the editor.
        foreach (MainUI ui in top.OfType<MainUI>())
            foreach (Language lan in Enum.GetValues(typeof(Language)))
            {
                var go = new GameObject(lan.ToString(), typeof(RectTransform));
                go.transform.SetParent(ui.LanguageUI.transform, false);
                var item = go.AddComponent<LanguageButtonUI>();
                item.lan = lan;
                go.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(item.OnClickedButton);
                ui.LanguageUI.LanguageItems.Add(go.AddComponent<Animation>());
            }
        // The lock panel numbers the stages of its row, one text each, in its layout group.
        foreach (MainUI ui in top.OfType<MainUI>())
            ui.LockedStageUI.stageIdxTexts = Enumerable.Range(1, StageManager.StageInRow).Select(i =>
            {
                var go = new GameObject("Stage" + i, typeof(RectTransform));
                go.transform.SetParent(ui.LockedStageUI.hlg.transform, false);
                return go.AddComponent<TMPro.TextMeshProUGUI>();
            }).ToArray();
        // The title bar is hidden through the tutorial; ShowUIs shows it with the first theme stage.
        foreach (MainUI ui in top.OfType<MainUI>()) ui.TitleUI.HideAwake = true;
        // The preview's arrows: each a button calling LeftRightUI, as wired in the editor.
        foreach (MainUI ui in top.OfType<MainUI>())
        {
            ui.LeftRightUI.LeftObj.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(ui.LeftRightUI.OnClickedLeftButton);
            ui.LeftRightUI.RightObj.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(ui.LeftRightUI.OnClickedRightButton);
            // They sit in what the clips LeftRight_Show and LeftRight_Hide show and hide.
            Animation arrows = ui.LeftRightUI.anim;
            foreach (GameObject arrow in new[] { ui.LeftRightUI.LeftObj, ui.LeftRightUI.RightObj }) arrow.transform.SetParent(arrows.transform, false);
            ShowHideClips(arrows, "LeftRight_Show", "LeftRight_Hide", arrows.gameObject);
        }
        // Three stars in the challenge preview and in the result; the result's texts and stars sit in
        // its clear panel and hide with it. Stars and ticks are images.
        Func<Transform, string, GameObject> star = (parent, name) =>
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(UnityEngine.UI.Image));
            go.transform.SetParent(parent, false);
            go.SetActive(false);
            return go;
        };
        foreach (MainUI ui in top.OfType<MainUI>())
        {
            ResultUI r = ui.resultUI;
            ui.ChallengeUI.Stars = Enumerable.Range(1, 3).Select(i => star(ui.ChallengeUI.transform, "Star" + i)).ToArray();
            r.StarAnims = Enumerable.Range(1, 3).Select(i => star(r.ClearUI.transform, "Star" + i).AddComponent<Animation>()).ToArray();
            foreach (Component c in new Component[] { r.ClearText, r.MoveText, r.PerfectMoveText, r.AllStarAnim })
                c.transform.SetParent(r.ClearUI.transform, false);
            r.TextNext.transform.SetParent(r.NextButton.button.transform, false);  // the next button's label
            // The daily button's first appearance, after its unlock popup, leaves its button shown.
            ButtonUI daily = ui.CenterButtons.DailyPuzzleButton;
            GameObject dailyShown = daily.button.gameObject, reset = ui.CenterButtons.DailyResetButton.button.gameObject;
            daily.GetComponent<Animation>().AddClip(new AnimationClip { atEnd = { (dailyShown, true) } }, "Daily_FirstAppear");
            // Once today's daily is played, the daily screen shows the reset button (with its ad mark) in the
            // daily button's place: Move_Daily2 goes there from Basic, Move_DailyToChallenge2 from there to Challenge.
            Animation center = ui.CenterButtons.GetComponent<Animation>();
            center.AddClip(new AnimationClip { length = 0.3f, atStart = { (dailyShown, true), (reset, false) }, atEnd = { (dailyShown, false), (reset, true) } }, "Move_Daily2");
            center.AddClip(new AnimationClip { length = 0.3f, atStart = { (dailyShown, false), (reset, true) }, atEnd = { (dailyShown, true), (reset, false) } }, "Move_DailyToChallenge2");
            ui.CenterButtons.DailyResetButtonAdObj.transform.SetParent(reset.transform, false);
            ui.CenterButtons.DailyResetButtonAdObj.AddComponent<UnityEngine.UI.Image>();
            ui.BasicUI.ClearIcon.AddComponent<UnityEngine.UI.Image>();  // the basic-clear tick
            ui.BasicUI.ClearIcon.SetActive(false);
            // The list's row of stages: each with its number, clear tick, lock and stars.
            StageItemRowUI row = ui.SelectPuzzleUI.stageRowSample;
            row.stageItems = Enumerable.Range(1, StageManager.StageInRow).Select(i =>
            {
                var go = new GameObject("Stage" + i, typeof(RectTransform));
                go.transform.SetParent(row.transform, false);
                StageItem item = go.AddComponent<StageItem>();
                item.button = go.AddComponent<UnityEngine.UI.Button>();
                item.numberText = go.AddComponent<TMPro.TextMeshProUGUI>();
                item.ClearObj = star(go.transform, "Clear");
                item.LockObj = star(go.transform, "Lock");
                item.Stars = Enumerable.Range(1, 3).Select(k => star(go.transform, "Star" + k)).ToArray();
                return item;
            }).ToArray();
        }
        // The hint panel's glows, one a hinted move; they are images.
        foreach (MainUI ui in top.OfType<MainUI>())
            ui.GameUI.HintGlows = Enumerable.Range(1, RushHourHelper.HintMoveCount(0)).Select(i =>
            {
                GameObject glow = star(ui.GameUI.HintUI.transform, "HintGlow" + i);
                glow.SetActive(true);
                return glow.AddComponent<Animation>();
            }).ToArray();
        // AR: surface detection hides the UI canvas and placement shows it again; the AR text is
        // shown and hidden by the object that holds it.
        Canvas canvas = top.OfType<MainUI>().Select(ui => ui.GetComponent<Canvas>()).FirstOrDefault();
        foreach (SurfaceDetection s in top.OfType<SurfaceDetection>()) { UnityEngine.Object.DestroyImmediate(s.canvas.gameObject); s.canvas = canvas; }
        foreach (SetGamePosition s in top.OfType<SetGamePosition>()) { UnityEngine.Object.DestroyImmediate(s.canvas.gameObject); s.canvas = canvas; }
        foreach (ARManager ar in top.OfType<ARManager>()) ar.descText.transform.SetParent(ar.descTextObj.transform, false);
        // Texts sit in what the game shows and hides for them: the challenge's move counts, the undo
        // count, the daily's lock numbers and the daily screen's rank and percent (its record).
        foreach (MainUI ui in top.OfType<MainUI>())
            foreach (var (text, holder) in new (Component, GameObject)[] { (ui.GameUI.MoveCountText, ui.GameUI.MoveObj), (ui.GameUI.BestMoveText, ui.GameUI.MoveObj),
                (ui.GameUI.UndoCountText, ui.GameUI.UndoAttach), (ui.CenterButtons.DailyPuzzleOpenConditionText, ui.CenterButtons.DailyPuzzleLockButton.button.gameObject),
                (ui.SelectPuzzleUI.DailyOpenConditinoText, ui.SelectPuzzleUI.DailyLockButton.button.gameObject),
                (ui.DailyPuzzleUI.WorldRankText, ui.DailyPuzzleUI.RecordObj), (ui.DailyPuzzleUI.PercentageText, ui.DailyPuzzleUI.RecordObj) })
                text.transform.SetParent(holder.transform, false);
        // What the game shows starts hidden, as its own HideImmediatly leaves it, so that only what it has
        // shown is on screen: the menus' buttons, the panels and screens, the popups, the buy buttons
        // (the list and a stage of a theme not owned show them), the stores and the hint panel. The in-game
        // buttons' clips are the buttons' own; the gift box's button shows and hides by its clips too.
        // The title bar's list button stays shown: the game shows it only on coming back to the menus.
        foreach (MainUI ui in top.OfType<MainUI>())
        {
            GameUI g = ui.GameUI;
            (g.HintButtonAnim, g.UndoButtonAnim, g.DailyBackButtonAnim) = (g.HintButton.buttonAnim, g.UndoButton.buttonAnim, g.DailyPuzzleBackButton.buttonAnim);
            PresentButtonUI present = ui.CommonButtons.PresentButton;
            ShowHideClips(present.buttonAnim, "Button_Show", "Button_Hide", present.gameObject);
            ui.CommonButtons.HideImmediatly();
            ui.CenterButtons.HideImmediatly();
            ui.DailyPuzzleUI.HideImmediatly();
            ui.dailyResultUI.HideImmediatly();
            foreach (ButtonUI b in new[] { ui.RestartButton, ui.TitleUI.backButton, ui.CenterButtons.DailyResetButton, g.HintButton, g.UndoButton, g.DailyPuzzleBackButton,
                ui.SelectPuzzleUI.DailyPuzzleButton, ui.SelectPuzzleUI.DailyLockButton, ui.SelectPuzzleUI.ModeToggleButton,
                ui.resultUI.TutoNextButton, ui.resultUI.RestartButton, ui.resultUI.NextButton, ui.resultUI.ShareButton })
                b.HideImmediatly();
            foreach (Component c in new Component[] { ui.SelectPuzzleUI, ui.OptionUI, ui.LanguageUI, ui.LockedStageUI, ui.DailyUnlockPopupUI, ui.AROnOffUI,
                ui.BasicUI, ui.ChallengeUI, ui.Separator, ui.LeftRightUI.anim, ui.resultUI.ClearUI, ui.resultUI.ShareGIFObj,
                ui.CommonPopupUI, ui.GiftUI, ui.BuyAllThemeButtonGame, ui.BuyAllThemeButtonStageList, ui.BuyThemeButton, ui.HintStore, ui.UndoStore, ui.StoreUI,
                ui.GameUI.HintUI.transform })
                c.gameObject.SetActive(false);
        }
        DataLoader.Fill(top.OfType<StageManager>().FirstOrDefault(), top.OfType<LanguageManager>().FirstOrDefault());
    }

    // An animation's show and hide clips leave the given object active and inactive.
    static void ShowHideClips(Animation anim, string show, string hide, GameObject shown)
    {
        foreach (var (clip, active) in new[] { (show, true), (hide, false) })
            anim.AddClip(new AnimationClip { length = 0.3f, atEnd = { (shown, active) } }, clip);
    }

    // Game and SDK scripts get their fields filled; the engine's own components keep their defaults.
    static bool Scripted(Type t)
    {
        string ns = t.Namespace ?? "";
        return !(ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro") || ns.StartsWith("System"));
    }

    // Public and [SerializeField] fields still null, as Unity's serializer sees them.
    static void Fill(object target, Transform owner, int depth, List<Component> path)
    {
        for (Type t = target.GetType(); t != null && Scripted(t); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                if (f.GetValue(target) != null) continue;
                object v = Value(f.FieldType, f.Name, owner, depth, path);
                if (v != null) f.SetValue(target, v);
            }
    }

    static object Value(Type ft, string name, Transform owner, int depth, List<Component> path)
    {
        if (ft == typeof(string)) return "";
        if (ft == typeof(AnimationCurve)) return new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
        if (ft == typeof(AudioClip)) return AudioClip.Create(name, 1f);
        if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
        if (ft.IsGenericType) return ft.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(ft) : null;
        if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) return Child(ft, name, owner, depth, path);
        if (typeof(UnityEngine.Object).IsAssignableFrom(ft) || !ft.IsClass || ft.IsAbstract || !ft.IsDefined(typeof(SerializableAttribute), false)
            || ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
        object o = Activator.CreateInstance(ft, true);
        if (depth < MaxDepth) Fill(o, owner, depth + 1, path);
        return o;
    }

    // A scene object of a top-level script type, or an enclosing one, is used; otherwise a new child
    // named after the field holds the type.
    static object Child(Type ft, string name, Transform owner, int depth, List<Component> path)
    {
        if (ft != typeof(GameObject))
        {
            Component found = (Scripted(ft) ? top.FirstOrDefault(ft.IsInstanceOfType) : null) ?? path.LastOrDefault(ft.IsInstanceOfType);
            if (found != null || ft.IsAbstract) return found;
        }
        if (depth >= MaxDepth) return null;
        bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
        var go = new GameObject(name);
        go.transform.SetParent(prefab ? prefabs : owner, false);
        if (owner is RectTransform) go.AddComponent<RectTransform>();
        if (ft == typeof(GameObject)) return go;
        return Hold(go, ft, depth + 1, path);
    }

    // The UI panels animate themselves: a BaseUI's object holds its Animation.
    static Component Hold(GameObject go, Type t, int depth, List<Component> path)
    {
        Component c = go.GetComponent(t) ?? go.AddComponent(t);
        if (c is BaseUI && go.GetComponent<Animation>() == null) go.AddComponent<Animation>();
        if (Scripted(t))
        {
            path.Add(c);
            Fill(c, go.transform, depth, path);
            path.RemoveAt(path.Count - 1);
        }
        return c;
    }
}
