// The typed commands: the player's input (buttons, taps, swipes, keys) and the app's surroundings
// (focus, network, ads), each run on the frame loop, and `look` to read the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Run splits a line on whitespace and hands the words to Execute. Commands that change the game
/// then run FramesAfter frames, so the next look shows their effects.
/// </summary>
public static class Commands
{
    /// <summary>Frames run after each command so that its effects show.</summary>
    public static int FramesAfter = 5;

    // press reaches the game's own classes only, not the stand-ins' test switches.
    static readonly Assembly[] assemblies = { typeof(PlayManager).Assembly, typeof(ApiProtocol.Client.ApiMessageHandler).Assembly };

    /// <summary>Runs one command line and returns what it prints.</summary>
    public static string Run(string line)
    {
        // A null separator splits on any whitespace and drops empty pieces, so extra spaces
        // between words are ignored.
        try { return Execute(line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries)); }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
        {
            // Failures caused by a malformed line are turned into a one-line message instead of
            // ending the input loop. Other exception types still propagate.
            return "bad command: " + line.Trim() + " (" + e.Message + ")\n";
        }
    }

    static string Execute(string[] words)
    {
        if (words.Length == 0) return "";
        // arg is null when only the command word is given.
        string arg = words.Length > 1 ? words[1] : null, output = "";
        var choices = new Dictionary<string, string[]> { ["swipe"] = new[] { "left", "right" }, ["focus"] = new[] { "on", "off" },
            ["net"] = new[] { "on", "off" }, ["ads"] = new[] { "on", "off" } };
        // Commands with fixed choices are checked first. "swipe up", or a bare "net" whose arg is
        // null, returns the usage line (for example "net on|off") and runs no frames.
        if (choices.TryGetValue(words[0], out var allowed) && !allowed.Contains(arg)) return words[0] + " " + string.Join("|", allowed) + "\n";
        switch (words[0])
        {
            // wait returns early, skipping the trailing frames, because Wait has already run its
            // own frames.
            case "wait": Wait(Num(arg)); return "";
            case "press": output = Press(arg, words.Skip(2).ToArray()); break;
            // tap needs two integers. A missing word throws IndexOutOfRangeException, and a
            // non-number throws FormatException, and Run reports both as a bad command.
            case "tap": output = Tap(int.Parse(words[1]), int.Parse(words[2])); break;
            case "swipe": output = OnLoop(() => Swipe(arg == "left")); break;
            // Key names parse case-insensitively against KeyCode, so "space" and "Space" both
            // work. One frame runs at once, and the usual frames follow.
            case "key": Engine.PressKey(arg == "escape" ? KeyCode.Escape : (KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); Engine.Frame(); break;
            case "focus": output = OnLoop(() => Focus(arg == "on")); break;
            // net and ads only flip a switch that the game reads, so nothing is posted to the
            // loop; the trailing frames let the game notice.
            case "net": Application.internetReachability = arg == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; break;
            case "ads": IronSource.AdsAvailable = arg != "off"; break;
            // look runs no frames, so two looks in a row describe the same moment.
            case "look": return Look();
            default: return "unknown command: " + words[0] + "\n";
        }
        for (int i = 0; i < FramesAfter; i++) Engine.Frame();
        return output;
    }

    // Runs the frames of that much game time; each frame also lets a millisecond of real time pass,
    // so answers from the network (the payment server) arrive within a wait as they would on a device.
    static void Wait(float seconds)
    {
        // Uses unscaled time, so a paused game (timeScale 0) still lets a wait end. The 1e-6 slack
        // stops rounding in the summed deltas from adding an extra frame when the total lands just
        // below seconds.
        for (double passed = 0; passed + 1e-6 < seconds; passed += Time.unscaledDeltaTime)
        {
            Engine.Frame();
            System.Threading.Thread.Sleep(1);
        }
    }

    /// <summary>
    /// Invariant culture makes "0.5" parse the same way whatever the machine's locale.
    /// </summary>
    static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // Runs the action at the start of the next frame, as input is handled inside the frame loop
    // (so tasks the game continues from come back to the loop).
    static string OnLoop(Func<string> action)
    {
        // result stays null if the posted action did not run within that one frame, and the caller
        // then gets an empty string.
        string result = null;
        Engine.Post(() =>
        {
            // Methods invoked through reflection throw TargetInvocationException, so the inner
            // exception is printed to show the game's own error.
            try { result = action(); }
            catch (Exception e) { result = "error: " + (e is TargetInvocationException t ? t.InnerException : e) + "\n"; }
        });
        Engine.Frame();
        return result ?? "";
    }

    // ---- press Type.Method [args] -----------------------------------------------------------

    static string Press(string target, string[] args)
    {
        // Either no dot or a dot in first position gives the usage text. The last dot does the
        // split, so "A.B.M" gives type "A.B" and method "M".
        if (target == null || target.LastIndexOf('.') < 1) return "press Type.Method [arg]\n";
        int dot = target.LastIndexOf('.');
        string typeName = target.Substring(0, dot), name = target.Substring(dot + 1);
        // A type matches on its full name or its short name. When two types share a short name,
        // the first one in assembly order wins.
        var type = assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.FullName == typeName || t.Name == typeName);
        if (type == null) return "no type " + typeName + "\n";
        object self = null;
        // Component types need a live instance. The newest active one is used, so a press reaches
        // the copy on the top-most panel. Other types get no instance and can only use static
        // methods.
        if (typeof(Component).IsAssignableFrom(type))
        {
            self = Newest(type);
            if (self == null) return "no active " + typeName + "\n";
        }
        // Chooses the first overload with at least as many parameters as words, where every
        // leftover parameter is either optional or not plain. For example, with one word M(int,
        // Action) matches but M(int, int) does not.
        var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .Where(m => m.Name == name && (self != null || m.IsStatic))
            .FirstOrDefault(m => m.GetParameters().Length >= args.Length && m.GetParameters().Skip(args.Length).All(p => p.IsOptional || !IsPlain(p.ParameterType)));
        if (method == null) return "no method " + target + " taking " + args.Length + " argument(s)\n";
        // Open generic methods are closed with TextAsset for type parameters constrained to
        // UnityEngine.Object, and with string for all others.
        if (method.IsGenericMethodDefinition)
            method = method.MakeGenericMethod(method.GetGenericArguments().Select(g =>
                g.GetGenericParameterConstraints().Any(c => typeof(Object).IsAssignableFrom(c)) ? typeof(TextAsset) : typeof(string)).ToArray());
        var ps = method.GetParameters();
        // Each parameter gets, in order of preference, the converted word, its default value, or a
        // new object from the type's first constructor with null for every argument.
        var values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType)
            : p.IsOptional ? p.DefaultValue : Activator.CreateInstance(p.ParameterType, p.ParameterType.GetConstructors().First().GetParameters().Select(_ => (object)null).ToArray())).ToArray();
        return OnLoop(() =>
        {
            var result = method.Invoke(self, values);
            // Void methods print nothing. Any other method prints "= " followed by its shortened
            // result.
            return method.ReturnType == typeof(void) ? "" : "= " + Show(result) + "\n";
        });
    }

    /// <summary>
    /// Plain types are the ones a typed word can be converted to, so a leftover required parameter
    /// of such a type rules an overload out.
    /// </summary>
    static bool IsPlain(Type t) => t.IsPrimitive || t == typeof(string) || t.IsEnum;

    static object Convert(string s, Type t)
    {
        // Enum names parse case-insensitively. Other types use invariant culture, so "1.5" always
        // reads as one and a half.
        if (t.IsEnum) return Enum.Parse(t, s, true);
        if (t == typeof(string)) return s;
        return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
    }

    static string Show(object o)
    {
        var text = ShowFull(o);
        // Text is cut to 300 characters plus "..." so a big list or JSON value stays readable.
        return text.Length > 300 ? text.Substring(0, 300) + "..." : text;
    }

    static string ShowFull(object o)
    {
        if (o == null) return "null";
        if (o is LitJson.JsonData json) return json.ToJson();
        // A destroyed Unity object compares equal to null, so it prints "null" instead of failing
        // when its name is read.
        if (o is Object u) return u == null ? "null" : u.GetType().Name + " " + u.name + (u is TextAsset ta ? " (" + ta.text.Length + " chars)" : "");
        if (o is string s) return s;
        // Strings are tested before IEnumerable so they print whole and not as a list of
        // characters. Nested collections recurse through ShowFull.
        if (o is System.Collections.IEnumerable e) return "[" + string.Join(", ", e.Cast<object>().Select(ShowFull)) + "]";
        return o.ToString();
    }

    // ---- the world --------------------------------------------------------------------------

    /// <summary>Active components of the type, oldest first.</summary>
    public static List<Component> All(Type type)
        => Engine.Roots.SelectMany(r => r.GetComponentsInChildren<Component>()).Where(type.IsInstanceOfType)
            .OrderBy(c => c.GetInstanceID()).ToList();

    /// <summary>The newest active component of the type, as a button on the top-most panel.</summary>
    public static Component Newest(Type type) => All(type).LastOrDefault();

    /// <summary>
    /// Returns null when no active instance exists, and callers check for that before use.
    /// </summary>
    static T Find<T>() where T : Component => (T)Newest(typeof(T));

    // ---- tap, swipe, focus ------------------------------------------------------------------

    static string Tap(int row, int col)
    {
        var board = Find<BoardManager>();
        if (board == null) return "no board\n";
        // row indexes the first dimension and col the second, matching the rows and columns of the
        // board that Look prints.
        if (row < 0 || col < 0 || row >= board.blocks.GetLength(0) || col >= board.blocks.GetLength(1)) return "no such cell\n";
        var block = board.blocks[row, col];
        if (block == null) return "empty cell\n";
        // The tap arrives as an OnMouseDown message on the block's object, sent during the frame
        // loop.
        return OnLoop(() => { block.gameObject.SendMessage("OnMouseDown"); return ""; });
    }

    static string Swipe(bool left)
    {
        var snap = Find<ScrollSnapRect>();
        if (snap == null) return "no age pages\n";
        // The event system sends no drag to a swiper that is switched off (during a game).
        if (!snap.enabled) return "";
        // A finger moving left shows the next page.
        var data = new PointerEventData(null) { position = new Vector2(500, 800) };
        // The drag starts at x 500 and ends at x 200 for left or x 800 for right, all at one
        // height. Only the begin and end events are sent.
        snap.OnBeginDrag(data);
        data.position = new Vector2(left ? 200 : 800, 800);
        snap.OnEndDrag(data);
        return "";
    }

    // The app leaves (focus lost, then paused) or comes back (resumed, then focused).
    static string Focus(bool on)
    {
        if (on) { Engine.Pause(false); Engine.Focus(true); }
        else { Engine.Focus(false); Engine.Pause(true); }
        return "";
    }

    // ---- look -------------------------------------------------------------------------------

    static readonly Type[] popupTypes = { typeof(CommonPopup), typeof(PopupReward), typeof(Policy), typeof(NoMoreMoves), typeof(PanelPause),
        typeof(PanelClear), typeof(PanelGameover), typeof(PanelShop), typeof(PanelMission), typeof(PanelMissionReward), typeof(PanelTutorial),
        typeof(PanelDailyReward), typeof(PanelAttendance), typeof(PanelSetting), typeof(PanelCloudSave), typeof(PanelDataPrivacy),
        typeof(PanelLoading), typeof(Cheat), typeof(AdBalloon) };

    /// <summary>The scene, the play state, the open popups, every active non-empty Text and the board.</summary>
    public static string Look()
    {
        var sb = new StringBuilder();
        // The header line always holds the scene, the game time to one decimal and the time scale.
        // Errors, the camera size and the play state are added only when present.
        sb.Append("scene " + SceneManager.GetActiveScene().name + "  time " + Time.time.ToString("0.0", CultureInfo.InvariantCulture) + "s  timeScale " + Time.timeScale);
        if (Engine.ErrorCount > 0) sb.Append("  errors " + Engine.ErrorCount);
        // The game camera is the one carrying CameraResolution.
        var cam = All(typeof(Camera)).FirstOrDefault(c => c.GetComponent<CameraResolution>() != null) as Camera;
        if (cam != null) sb.Append("  camera " + cam.orthographicSize.ToString("0.00", CultureInfo.InvariantCulture));
        var pm = Find<PlayManager>();
        if (pm != null) sb.Append("  state " + pm.state + (pm.isPopup ? " (popup)" : "") + (pm.is2XMode ? " 2X" : ""));
        sb.AppendLine();
        var tm = Find<TotalManager>();
        // The player line is left out while userData is null.
        if (tm != null && tm.userData != null)
        {
            var u = tm.userData;
            sb.AppendLine("player: age " + u.curAge + " landmark " + u.curLandmark + " (" + u.curLandmarkPoint + " pts)  selected " + u.selectedAge
                + "  streak " + u.curStreak + "  items " + string.Join("/", u.items) + "  total " + u.totalScore
                + (u.noAds ? "  no-ads" : "") + (u.cntDoublePoint > 0 ? "  double " + u.cntDoublePoint : ""));
        }
        var am = Find<AudioManager>();
        if (am != null && am.GetAudioSourceBG() != null)
        {
            var bg = am.GetAudioSourceBG();
            sb.AppendLine("sound: music " + (bg.clip != null ? bg.clip.name : "-") + (bg.isPlaying ? " playing" : " stopped") + (am.enableBG ? "" : " (music off)") + (am.enableFX ? "" : " (sound off)"));
        }
        var services = new List<string>();
        if (IronSource.BannerVisible) services.Add("banner shown");
        if (IronSource.InterstitialsShown > 0) services.Add("interstitials " + IronSource.InterstitialsShown);
        if (IronSource.RewardedVideosShown > 0) services.Add("rewarded videos " + IronSource.RewardedVideosShown);
        // Distinct lists each achievement once, however many times it was unlocked.
        if (GooglePlayGames.PlayGamesPlatform.UnlockedAchievements.Count > 0) services.Add("achievements " + string.Join(" ", GooglePlayGames.PlayGamesPlatform.UnlockedAchievements.Distinct()));
        if (GooglePlayGames.PlayGamesPlatform.ReportedScores.Count > 0) services.Add("best reported score " + GooglePlayGames.PlayGamesPlatform.ReportedScores.Max(p => p.Value));
        if (GooglePlayGames.PlayGamesPlatform.ScreensShown.Count > 0) services.Add("screens " + string.Join(" ", GooglePlayGames.PlayGamesPlatform.ScreensShown));
        if (UM_ShareUtility.Shared.Count > 0) services.Add("shared " + UM_ShareUtility.Shared.Count);
        if (Application.OpenedUrls.Count > 0) services.Add("opened " + string.Join(" ", Application.OpenedUrls));
        if (Application.QuitCalled) services.Add("quit");
        if (services.Count > 0) sb.AppendLine("services: " + string.Join(", ", services));
        // Open popups of every listed type are merged and ordered by instance ID. A CommonPopup
        // also shows its message, flattened to one line.
        var open = popupTypes.SelectMany(All).OrderBy(c => c.GetInstanceID()).Select(c => c.GetType().Name + (c is CommonPopup p && p.content != null ? " \"" + Flat(p.content.text) + "\"" : ""));
        sb.AppendLine("popups: " + (open.Any() ? string.Join(", ", open) : "-"));
        var buttons = All(typeof(Button)).Select(b => b.name + (((Button)b).interactable ? "" : "(off)"));
        sb.AppendLine("buttons: " + string.Join(" ", buttons));
        // Empty texts are skipped. Each listed text is prefixed with its object's name.
        foreach (Text t in All(typeof(Text)))
            if (!string.IsNullOrEmpty(t.text)) sb.AppendLine("  " + t.gameObject.name + ": " + Flat(t.text));
        var board = Find<BoardManager>();
        // The board is printed only when at least one cell holds a block.
        if (board != null && board.blocks != null && board.blocks.Cast<Block>().Any(b => b != null))
        {
            // The hint pair is read from private fields. A field that is missing gives null, and
            // no printed block equals null.
            var hint = new[] { "hintF", "hintS" }.Select(n => typeof(BoardManager).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(board) as Block).ToList();
            sb.AppendLine("board (pairKey; [k] selected, <k> hinted, T/P time and point pairs):");
            for (int y = 0; y < board.blocks.GetLength(0); y++)
            {
                sb.Append("  ");
                for (int x = 0; x < board.blocks.GetLength(1); x++)
                {
                    var b = board.blocks[y, x];
                    // T and P mark the two special block types. Every other block shows its
                    // pairKey, so two blocks that match show the same number.
                    string k = b == null ? "" : b.type == Block.TYPE.TIME_UP ? "T" : b.type == Block.TYPE.POINT_UP ? "P" : b.pairKey.ToString();
                    // A block whose x scale is above 0.6 counts as selected (the tile template is
                    // 0.5). Cells are padded to five characters, so a selected key 12 prints "
                    // [12]" and an empty cell prints "   . ".
                    sb.Append((b == null ? " . " : b.transform.localScale.x > 0.6f ? "[" + k + "]" : hint.Contains(b) ? "<" + k + ">" : " " + k + " ").PadLeft(5));
                }
                sb.AppendLine();
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Newlines become " | " so each text stays on one output line.
    /// </summary>
    static string Flat(string s) => s.Replace("\n", " | ");
}
