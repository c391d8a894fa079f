// The game's three scenes, built in code: what Unity's scene and prefab files would hold.
// Prefabs are active templates under an inactive "Prefabs" root; the game Instantiates them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Each scene builder runs through Build, which resets the shared roots list, prefab root and
/// loading cache, so only one scene can be built at a time.
/// </summary>
public static class Scenes
{
    /// <summary>Registers SceneLogo, SceneTitle and SceneGame with the engine stand-in.</summary>
    public static void Register()
    {
        // Only the builder lambdas are handed over here; nothing is built yet.
        Engine.RegisterScene("SceneLogo", () => Build(Logo));
        Engine.RegisterScene("SceneTitle", () => Build(Title));
        Engine.RegisterScene("SceneGame", () => Build(Game));
    }

    /// <summary>Registers the scenes, loads the first one and runs its first frame.</summary>
    public static void Start()
    {
        Register();
        // SceneLogo is loaded and one frame runs before Program starts reading commands.
        UnityEngine.SceneManagement.SceneManager.LoadScene("SceneLogo");
        Engine.Frame();
    }

    // ---- helpers ----------------------------------------------------------------------------

    static List<GameObject> roots;
    /// <summary>
    /// Parent of every template made by Prefab. A new one is created on each Build.
    /// </summary>
    static GameObject prefabs;

    // Roots stay inactive while the scene is filled in, then wake together (Awake, OnEnable) like a
    // loaded scene; the prefab root stays inactive so templates never run.
    static void Build(Action build)
    {
        roots = new List<GameObject>();
        // Clearing the cache makes each scene build its own loading template under its new prefab
        // root, instead of reusing one from an earlier scene.
        loading = null;
        prefabs = new GameObject("Prefabs");
        // The prefab root is switched off before anything is added, so templates placed under it
        // never wake.
        prefabs.SetActive(false);
        build();
        // Roots are activated only after every reference is wired, so Awake and OnEnable see
        // filled fields.
        foreach (var r in roots) r.SetActive(true);
    }

    static GameObject Root(string name)
    {
        // Each root starts inactive, so components added while the scene is built do not wake
        // early.
        var go = New(name, null);
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    /// <summary>A UI object (with a RectTransform) under parent.</summary>
    public static GameObject New(string name, GameObject parent, bool active = true)
    {
        var go = new GameObject(name);
        // Skips adding a RectTransform when the new object already has one, so there is never a
        // second.
        if (go.GetComponent<RectTransform>() == null) go.AddComponent<RectTransform>();
        // Passing false keeps the child's local values, placing it relative to its parent.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        if (!active) go.SetActive(false);
        return go;
    }

    static T Add<T>(GameObject go) where T : Component
    {
        // Returns the existing component when there is one, so adding the same type twice, for
        // example an Image on a button, never creates a duplicate.
        var c = go.GetComponent<T>();
        return c != null ? c : go.AddComponent<T>();
    }

    static T New<T>(string name, GameObject parent, bool active = true) where T : Component
        => Add<T>(New(name, parent, active));

    static T Prefab<T>(string name) where T : Component => New<T>(name, prefabs);

    static Text Label(string name, GameObject parent, string text = "", string key = null)
    {
        var t = New<Text>(name, parent);
        t.text = text;
        // Passing a key also attaches a TextLocalization that holds that key.
        if (key != null) Add<TextLocalization>(t.gameObject).strKey = key;
        return t;
    }

    static Button Btn(string name, GameObject parent, bool active = true)
    {
        // Every button gets an Image, a Button and a sound event, including buttons created
        // inactive.
        var go = New(name, parent, active);
        Add<Image>(go);
        var b = Add<Button>(go);
        Add<UIButtonSoundEvent>(go);
        return b;
    }

    static GameObject At(GameObject go, float x, float y)
    {
        // Sets the world position and returns the object so calls can be chained.
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    /// <summary>
    /// Fills the component's null public object fields with fresh children named after the field:
    /// GameObject, any Component type (Text, Image, Button, Transform, game scripts), Material;
    /// arrays get the lengths in spec ("name:length"), others are left empty. [HideInInspector] fields
    /// (set at run time) are left alone.
    /// </summary>
    public static T Fill<T>(T c, params string[] spec) where T : Component
    {
        foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            // Readonly fields and [HideInInspector] fields are skipped.
            if (f.IsInitOnly || f.IsDefined(typeof(HideInInspector), false)) continue;
            // A spec entry "name:length" gives the length, so "blocks:3" gives 3; a field with no
            // entry gets -1. A non-numeric length throws FormatException.
            var len = spec.Where(s => s.StartsWith(f.Name + ":")).Select(s => int.Parse(s.Substring(f.Name.Length + 1))).DefaultIfEmpty(-1).First();
            var t = f.FieldType;
            var value = f.GetValue(c);
            if (t.IsArray)
            {
                // An array that is already set is kept unless spec gives a length. A null array
                // with no spec entry becomes an empty array.
                if (value != null && len < 0) continue;
                var et = t.GetElementType();
                var arr = Array.CreateInstance(et, Math.Max(len, 0));
                for (int i = 0; i < arr.Length; i++)
                {
                    // Elements are named after the field plus their index, for example blocks0,
                    // blocks1, blocks2.
                    var e = Make(et, c.gameObject, f.Name + i);
                    // Elements that Make cannot build keep their default value.
                    if (e != null) arr.SetValue(e, i);
                }
                f.SetValue(c, arr);
            }
            else if (value == null || (value is Object o && o == null))
            {
                // Fields already set, and not destroyed, are kept. Value-type fields such as Color
                // are never null, so Color values are only given to array elements.
                var v = Make(t, c.gameObject, f.Name);
                if (v != null) f.SetValue(c, v);
            }
        }
        return c;
    }

    static object Make(Type t, GameObject parent, string name)
    {
        // GameObject fields whose names start with btn or button become full buttons; all others
        // become plain UI objects.
        if (t == typeof(GameObject)) return name.StartsWith("btn") || name.StartsWith("button") ? Btn(name, parent).gameObject : New(name, parent);
        if (t == typeof(Transform) || t == typeof(RectTransform)) return New(name, parent).transform;
        if (t == typeof(Button)) return Btn(name, parent);
        // Any other Component type gets its own child object that carries it.
        if (typeof(Component).IsAssignableFrom(t)) return New(name, parent).AddComponent(t);
        // Materials use the Standard shader and colors default to white. Sprites are loaded by the
        // field's name and come back null when there is no such resource.
        if (t == typeof(Material)) return new Material(Shader.Find("Standard"));
        if (t == typeof(Color)) return Color.white;
        if (t == typeof(Sprite)) return Resources.Load<Sprite>(name);
        // Other types return null, which leaves the field unchanged.
        return null;
    }

    // ---- SceneLogo --------------------------------------------------------------------------

    static void Logo()
    {
        Camera();
        // Each creator sits on its own root.
        Add<TotalManagerCreator>(Root("TotalManager"));
        Add<AdsManagerCreator>(Root("AdsManager"));
        Add<DontDestroy>(Root("EventSystem"));
        var canvas = Root("Canvas");
        // Fill creates the logo manager's referenced objects as children of the canvas.
        var logo = Fill(Add<LogoSceneManager>(canvas));
        Add<Image>(logo.panelLogo).color = Color.white;
        // The image is moved under the panel so hiding the panel also hides the image. The panel
        // starts hidden.
        logo.imgLogo.transform.SetParent(logo.panelLogo.transform, false);
        logo.panelLogo.SetActive(false);
    }

    static void Camera()
    {
        var cam = Root("Main Camera");
        // Look reports this orthographic size as "camera".
        Add<Camera>(cam).orthographicSize = 7;
        Add<CameraResolution>(cam);
    }

    // ---- SceneTitle -------------------------------------------------------------------------

    static void Title()
    {
        Camera();
        var canvas = Root("TitleCanvas");
        for (int i = 0; i < 3; i++)
        {
            // Three title clouds, each set to travel from x -600 to 600, at heights 300, 400 and
            // 500.
            var cloud = Fill(New<Cloud>("Cloud" + i, canvas));
            cloud.isTitle = true;
            At(cloud.startPos.gameObject, -600, 300 + 100 * i);
            At(cloud.endPos.gameObject, 600, 300 + 100 * i);
            Add<Image>(cloud.cloud);
        }
        var title = Add<TitleSceneManager>(canvas);
        title.canvas = canvas;
        // Fields set before Fill are kept by it, so these hand-built objects are not replaced.
        title.btnFacebook = Btn("btnFacebook", canvas).gameObject;
        Btn("btnStart", canvas);
        title.prefPopupSmall = Popup("PopupSmall");
        title.prefLoading = Loading();
        var policy = Fill(New<Policy>("PanelPolicy", canvas));
        title.panelPolicy = policy.gameObject;
        Label("textPolicy", policy.gameObject, "Privacy policy");
        // Fill runs after the hand-set fields, so it only fills what is still null.
        Fill(title);
        // startTitlePos exists only after Fill, so it is placed here.
        At(title.startTitlePos.gameObject, 0, 800);
    }

    // ---- prefabs shared by scenes -----------------------------------------------------------

    static GameObject Popup(string name)
    {
        // Each call makes its own template under the prefab root, with fields set by hand and no
        // Fill. The cancel button starts inactive.
        var p = Prefab<CommonPopup>(name);
        p.popupBox = New("popupBox", p.gameObject);
        p.content = Label("content", p.popupBox);
        p.buttonOK = Btn("buttonOK", p.popupBox).gameObject;
        p.buttonOKText = Label("buttonOKText", p.buttonOK, "OK");
        p.buttonCancel = Btn("buttonCancel", p.popupBox, false).gameObject;
        return p.gameObject;
    }

    /// <summary>
    /// Caches one loading template per scene build; Build resets it to null.
    /// </summary>
    static GameObject loading;
    /// <summary>
    /// The shop, setting and cloud-save panels share this template, and its blocks array gets three
    /// entries.
    /// </summary>
    static GameObject Loading()
        => loading ??= Fill(Prefab<PanelLoading>("PanelLoading"), "blocks:3").gameObject;

    // ---- SceneGame --------------------------------------------------------------------------

    static void Game()
    {
        Camera();
        // DataManager and GameSceneManager share one root object.
        Add<GameSceneManager>(Add<DataManager>(Root("GameScene")).gameObject);
        var ui = Root("UICanvas");
        var over = Root("UICanvasOver");
        var popups = Root("PopupCanvas");

        // The age pages first: their Start must run before PlayManager's.
        var ages = AgeManager(ui);
        var pm = Root("PlayManager").AddComponent<PlayManager>();
        pm.ageManager = ages;
        pm.UICanvas = ui; pm.UICanvasOver = over; pm.popupCanvas = popups;
        // The background is created, stored and given a GradientUtil in one line, then moved to
        // first sibling so it draws behind the rest of the UI.
        Add<GradientUtil>((pm.gameBG = New<Image>("gameBG", ui)).gameObject);
        pm.gameBG.transform.SetAsFirstSibling();

        // Top bar, menu and in-game panels.
        var top = pm.PanelTopMenu = New("PanelTopMenu", ui);
        pm.lbScore = Label("lbScore", top, "0");
        pm.topArea = New("topArea", top);
        pm.pointMark = New("pointMark", top);

        var menu = pm.PanelMenuUI = New("PanelMenuUI", ui);
        pm.btnTimeBonusMode = Btn("btnTimeBonusMode", menu);
        pm.lb2XMode = Label("lb2XMode", menu, "2X").gameObject;
        pm.btnNoAds = Btn("btnNoAds", menu);
        pm.lbMissionBtn = Label("lbMissionBtn", menu, "MISSION");
        // These menu buttons are created but not assigned to any field here.
        foreach (var b in new[] { "btnStart", "btnShop", "btnSetting", "btnMission", "btnInfo", "btnAchievement", "btnLeaderBoard" })
            Btn(b, menu);
        Fill(New<StreakBanner>("StreakBanner", menu));
        var free = Fill(Add<FreePointButton>(Btn("FreePointButton", menu).gameObject));
        Label("textFreePoint", free.gameObject, "FREE POINT");
        var mui = Add<IPhoneXMenuUI>(menu);
        mui.bottonGrid = New("bottonGrid", menu);
        // Four bottom buttons. The cast is valid because New gives every object a RectTransform.
        mui.bottonButtons = Enumerable.Range(0, 4).Select(i => (RectTransform)Btn("bottomButton" + i, mui.bottonGrid).transform).ToArray();

        // The in-game panel starts hidden.
        var game = pm.PanelInGameUI = New("PanelInGameUI", ui, false);
        pm.remainText = Label("remainText", game);
        pm.remainTimeBar = New<Image>("remainTimeBar", game);
        pm.alarm = New("alarm", game);
        Add<Image>(pm.alarm); Add<Animator>(pm.alarm);
        pm.imgTimeUp = New("imgTimeUp", game);
        pm.cityTopicInGame = Label("cityTopicInGame", game);
        pm.seasonNotice = Label("seasonNotice", game);
        var igui = Add<IPhoneXInGameUI>(game);
        igui.bottonGrid = New("bottonGrid", game);
        // One count label per item button, in the order shuffle, hint, magic. Each label is named
        // textItemNum and sits inside its button.
        pm.textItemNum = new Text[3];
        foreach (var (item, i) in new[] { "btnShuffle", "btnHint", "btnMagic" }.Select((s, i) => (s, i)))
            pm.textItemNum[i] = Label("textItemNum", Btn(item, igui.bottonGrid).gameObject);
        Btn("btnPause", game);
        Fill(New<Combo>("Combo", game), "starColor:2");

        // Panels shown in place.
        var pause = Fill(New<PanelPause>("PanelPause", over, false));
        pause.enableColor = Color.white; pause.disableColor = Color.gray;
        foreach (var b in new[] { "btnContinue", "btnRetry", "btnNewGame", "btnExit" }) Btn(b, pause.gameObject);
        pm.PanelPauseUI = pause.gameObject;
        pm.imgVictory = New("imgVictory", over, false);
        pm.btnVictorySkip = Btn("btnVictorySkip", over, false).gameObject;
        pm.textVictory = Label("textVictory", over, "VICTORY");
        // The victory text is created active and then hidden.
        pm.textVictory.gameObject.SetActive(false);

        // Prefabs the play manager instantiates.
        pm.prefPopupSmall = Popup("PopupSmall");
        pm.prefPopupBig = Popup("PopupBig");
        pm.prefPopupAddTimeMode = Popup("PopupAddTimeMode");
        pm.prefPanelShop = Shop();
        pm.PanelMissionUI = Mission();
        pm.PanelTuto = Prefab<PanelTutorial>("PanelTutorial").gameObject;
        Btn("btnClose", pm.PanelTuto);
        pm.clearUI = Clear();
        pm.gameoverUI = Fill(Prefab<PanelGameover>("PanelGameover")).gameObject;
        pm.dailyRewardUI = DailyReward();
        pm.attendRewardUI = Attendance();
        pm.settingUI = Setting();
        // Two balloon templates that differ only in isGold.
        pm.prefAdBalloon = Balloon("AdBalloon", false);
        pm.prefAdBalloonGold = Balloon("AdBalloonGold", true);
        pm.cheatMenu = Prefab<Cheat>("CheatMenu").gameObject;
        pm.prefPointMark = Prefab<Image>("PointMark").gameObject;
        // Five season effect templates, SeasonFX0 to SeasonFX4.
        pm.ptcSeasonFX = Enumerable.Range(0, 5).Select(i => Prefab<ParticleSystem>("SeasonFX" + i).gameObject).ToArray();
        // Gives the play manager's arrays their lengths, for example six entries each for
        // ageBGColor and sprInGameBG.
        Fill(pm, "AdBalloonSrcPos:1", "AdBalloonDestPos:1", "seasonBGColor:4", "ageBGColor:6", "bottomBGColor:6", "sprInGameBG:6");
        // The balloon markers exist only after Fill: the source at y 900 and the destination at y
        // 300.
        At(pm.AdBalloonSrcPos[0].gameObject, 0, 900);
        At(pm.AdBalloonDestPos[0].gameObject, 0, 300);
        // cityBG comes from Fill and then gets an Image.
        Add<Image>(pm.cityBG);

        Board(pm);
        Fx();
    }

    static AgeManager AgeManager(GameObject ui)
    {
        var go = New("AgeManager", ui);
        // ScrollRect and ScrollSnapRect share one object; the swipe command drives the
        // ScrollSnapRect.
        var scroll = Add<ScrollRect>(go);
        scroll.content = (RectTransform)New("Content", go).transform;
        Add<ScrollSnapRect>(go);
        var am = go.AddComponent<AgeManager>();
        // One page per Age.TYPE value below MAX, each with its type, name tag "AGE_i", locked-name
        // label and city.
        am.ages = new Age[(int)Age.TYPE.MAX];
        for (int i = 0; i < am.ages.Length; i++)
        {
            var age = New<Age>("Age" + i, scroll.content.gameObject);
            age.age = (Age.TYPE)i;
            age.nameTag = "AGE_" + i;
            age.txetNameLocked = Label("txetNameLocked", age.gameObject);
            age.city = New("city", age.gameObject);
            Add<Image>(age.city);
            // Landmarks step 50 to the right from x -200, and their y cycles through 0, 100 and
            // 200 by n % 3, so landmark 4 sits at (0, 100).
            age.landMarks = Enumerable.Range(0, Define.LEN_LANDMARK).Select(n =>
            {
                var node = Fill(New<LandMarkNode>("LandMark" + n, age.city));
                Add<Image>(node.gameObject);
                At(node.gameObject, -200 + 50 * n, 100 * (n % 3));
                return node.gameObject;
            }).ToArray();
            am.ages[i] = age;
        }
        // The balloon template is a button under the prefab root, and its check mark starts
        // hidden.
        var balloon = Fill(Add<ExpBalloon>(Btn("ExpBalloon", prefabs).gameObject));
        balloon.check.gameObject.SetActive(false);
        am.prefExpBalloon = balloon.gameObject;
        am.prefClearRibbon = Fill(Prefab<ClearRibbon>("ClearRibbon")).gameObject;
        // Fill runs last, after the ages and templates above are set.
        return Fill(am);
    }

    static GameObject Shop()
    {
        var shop = Prefab<PanelShop>("PanelShop");
        var box = shop.popupBox = New("popupBox", shop.gameObject);
        // Seven buy buttons plus the no-ads button make eight price labels, with the no-ads price
        // last.
        var buy = Enumerable.Range(0, 7).Select(i => Btn("btnBuy" + i, box).gameObject).ToList();
        shop.productNoAds = New("productNoAds", box);
        shop.btnNoAds = Btn("btnNoAds", shop.productNoAds).gameObject;
        buy.Add(shop.btnNoAds);
        shop.textPrice = buy.Select(b => Label("textPrice", b)).ToArray();
        // The sold-out marker starts hidden.
        shop.btnSoldOut = New("btnSoldOut", shop.productNoAds, false);
        shop.prefLoading = Loading();
        return Fill(shop).gameObject;
    }

    static GameObject Mission()
    {
        var m = Prefab<PanelMission>("PanelMission");
        m.popupBox = New("popupBox", m.gameObject);
        m.colorClear = Color.green;
        m.textMissionClear = Label("textMissionClear", m.popupBox, "MISSION CLEAR").gameObject;
        m.textMissionClear.SetActive(false);
        // The reward panel gets three icons and three number labels.
        m.panelReward = Fill(Prefab<PanelMissionReward>("PanelMissionReward"), "icon:3", "textNum:3").gameObject;
        // The mission panel gets three of each row element: icon, gauge, name and bar text.
        return Fill(m, "icon:3", "guage:3", "textName:3", "textBar:3").gameObject;
    }

    static GameObject Clear()
    {
        var c = Prefab<PanelClear>("PanelClear");
        Add<Image>(c.gameObject);
        // The controller asset's events: the score steps are called only from here.
        var anim = Add<Animator>(c.gameObject);
        anim.AddEntryEvent("OnReadyGameScorePanel", 0.5f);
        anim.AddTriggerEvent("timeBonus", "OnReadyTimeBonusPanel", 0.5f);
        anim.AddTriggerEvent("secBonus", "OnReadySecBonusPanel", 0.5f);
        anim.AddTriggerEvent("streakBonus", "OnReadyStreakBonusPanel", 0.5f);
        c.panelScore = New("panelScore", c.gameObject);
        c.panelGameScore = New("panelGameScore", c.panelScore);
        var names = new[] { "textGameScore", "textTimeBonus", "textSecBonus", "textStreakBonus", "textDoublePoint" };
        // Five score labels in the order of names. The first goes under panelGameScore and the
        // rest under panelScore.
        c.textScore = names.Select((n, i) => Label(n, i == 0 ? c.panelGameScore : c.panelScore, "0")).ToArray();
        c.panelDoublePoint = New("panelDoublePoint", c.panelScore, false);
        c.textDoublePoint = Label("textDoublePointTitle", c.panelDoublePoint);
        c.panelButtons = New("panelButtons", c.gameObject);
        foreach (var b in new[] { "btnUpgrade", "btnScore2X", "btnShare", "btnGoGame", "btnOpenNextAge" })
            typeof(PanelClear).GetField(b).SetValue(c, Btn(b, c.panelButtons).gameObject);
        c.btnSharePoint = New("btnSharePoint", c.btnShare); // the share button's +500 badge
        c.text2XScore = Label("text2XScore", c.btnScore2X);
        c.textContent = Label("textContent", c.gameObject);
        c.textContent.gameObject.SetActive(false);
        // Three point marks.
        return Fill(c, "pointMarks:3").gameObject;
    }

    static GameObject DailyReward()
    {
        // PanelDailyReward closes by destroying its parent: the prefab's root.
        var root = New("DailyRewardUI", prefabs);
        var d = New<PanelDailyReward>("PanelDailyReward", root);
        // Three reward cards. Each is a button holding a front with an icon and a value label.
        d.rewardCards = Enumerable.Range(0, 3).Select(i =>
        {
            var card = Add<RewardCard>(Btn("RewardCard" + i, d.gameObject).gameObject);
            card.cardFront = New("cardFront", card.gameObject);
            card.icon = New<Image>("icon", card.cardFront);
            card.textValue = Label("textValue", card.cardFront);
            return Fill(card).gameObject;
        }).ToArray();
        Fill(d);
        // The root is returned, not the panel, so the template includes the parent that the panel
        // destroys when it closes.
        return root;
    }

    static GameObject Attendance()
    {
        var a = Prefab<PanelAttendance>("PanelAttendance");
        a.box = New("box", a.gameObject);
        // Seven days of reward type and amount; day 4, for example, gives POINT 2000 and is
        // labelled "DAY 4: POINT 2000".
        var rewards = new[] { (RewardCard.Reward.SHUFFLE, 3), (RewardCard.Reward.HINT, 3), (RewardCard.Reward.MAGIC, 2),
            (RewardCard.Reward.POINT, 2000), (RewardCard.Reward.SPECIAL, 2), (RewardCard.Reward.HINT, 5), (RewardCard.Reward.DOUBLE_POINT, 10) };
        a.attendCard = rewards.Select((r, i) =>
        {
            var card = New<AttendanceCard>("AttendanceCard" + (i + 1), a.box);
            Add<Animator>(card.gameObject);
            card.rewatdType = r.Item1; card.value = r.Item2; card.day = i + 1;
            Label("textDay", card.gameObject, "DAY " + (i + 1) + ": " + r.Item1 + " " + r.Item2);
            Fill(card).imgCheck.gameObject.SetActive(false);     // a day not collected yet, until Init(true)
            // The black overlay starts hidden.
            card.imgBlack.SetActive(false);
            return card.gameObject;
        }).ToArray();
        Btn("btnGetReward", a.box);
        return a.gameObject;
    }

    static GameObject Setting()
    {
        var s = Prefab<PanelSetting>("PanelSetting");
        var box = s.popupBox = New("popupBox", s.gameObject);
        s.btnBGFX = Btn("btnBGFX", box);
        s.btnCloud = Btn("btnCloud", box).gameObject;
        // The label already carries a TextLocalization with the key, so Add returns that same
        // component.
        s.tlSetting = Add<TextLocalization>(Label("tlSetting", box, "", "SETTING").gameObject);
        s.tlLanguage = Add<TextLocalization>(Label("tlLanguage", box, "", "LANGUAGE_NAME").gameObject);
        s.tlFx = Add<TextLocalization>(Label("tlFx", s.btnBGFX.gameObject, "", "FX_ON").gameObject);
        s.tlCloudSave = Add<TextLocalization>(Label("tlCloudSave", s.btnCloud, "", "CLOUD_SAVE").gameObject);
        s.enableColor = Color.white; s.disableColor = Color.gray;
        // Shares the scene's one loading template.
        s.prefLoading = Loading();
        var cloud = Prefab<PanelCloudSave>("PanelCloudSave");
        cloud.prefLoading = Loading();
        // The cloud-save and privacy panels are separate templates that the setting panel holds.
        s.prefPanelCloudSave = Fill(cloud).gameObject;
        s.prefPanelPrivacy = Fill(Prefab<PanelDataPrivacy>("PanelDataPrivacy")).gameObject;
        return Fill(s).gameObject;
    }

    static GameObject Balloon(string name, bool gold)
    {
        var b = Add<AdBalloon>(Btn(name, prefabs).gameObject);
        b.isGold = gold;
        // Each balloon has its own reward popup with two icons, two number labels and two cards.
        b.prefRewardPopup = Fill(Prefab<PopupReward>("PopupReward"), "icon:2", "textNum:2", "card:2").gameObject;
        return b.gameObject;
    }

    // ---- board and effects ------------------------------------------------------------------

    static void Board(PlayManager pm)
    {
        var bm = Root("Board").AddComponent<BoardManager>();
        // Tile template: a Block with its images, a collider and an Animator for the flip.
        var tile = New<Block>("Tile", prefabs);
        tile.imgSide = New("imgSide", tile.gameObject);
        tile.imgFront = New("imgFront", tile.gameObject);
        tile.imgSceret = New("imgSceret", tile.gameObject);
        foreach (var img in new[] { tile.imgSide, tile.imgFront, tile.imgSceret }) Add<SpriteRenderer>(img);
        // The collider is larger than the tile's 0.5 scale, covering the area the tile occupies.
        Add<BoxCollider2D>(tile.gameObject).size = new Vector2(1.2f, 1.5f);
        Add<Animator>(tile.gameObject);
        // Look treats an x scale above 0.6 as selected, so this resting scale reads as unselected.
        tile.transform.localScale = new Vector3(0.5f, 0.5f, 1);
        bm.prefBlock = tile;
        bm.cursorF = New("cursorF", bm.gameObject, false);
        bm.cursorS = New("cursorS", bm.gameObject, false);
        var noMoreMoves = Fill(New<NoMoreMoves>("NoMoreMoves", pm.UICanvasOver, false));
        // The shuffle count label is moved inside the shuffle-with-item button.
        noMoreMoves.textNumShuffle.transform.SetParent(noMoreMoves.btnShuffleWithItem.transform, false);
        bm.noMoreMoves = noMoreMoves.gameObject;
        // Twenty-four block sprites.
        Fill(bm, "sprBlocks:24");
    }

    static void Fx()
    {
        var fx = Root("FxManager").AddComponent<FxManager>();
        // Each effect template is a ParticleSystem object with an auto-destruct script and one
        // other script.
        fx.FxTrample = Effect("FxTrample", typeof(CFX_AutoDestructShuriken), typeof(CFX2_AutoRotate));
        fx.FxSunShine = Effect("FxSunShine", typeof(CFX_AutoDestructShuriken), typeof(CFX_AutoRotate));
        fx.FxHit = Effect("FxHit", typeof(CFX_AutoDestructShuriken), typeof(CFX_ShurikenThreadFix));
        fx.FxHitCombo = Effect("FxHitCombo", typeof(CFX_AutoDestructShuriken), typeof(CFX_InspectorHelp));
        fx.FxTime = Effect("FxTime", typeof(CFX_AutoDestructShuriken), typeof(CFX_Demo_Translate));
        fx.FxReverse = Effect("FxReverse", typeof(CFX_AutoDestructShuriken), typeof(CFX_Demo_RandomDirectionTranslate));
        // FxPoint: the parent goes when its particle child has gone.
        fx.FxPoint = New("FxPoint", prefabs);
        fx.FxPoint.AddComponent<CFX_AutodestructWhenNoChildren>();
        var particle = Effect("Particle", typeof(CFX_AutoDestructShuriken), typeof(CFX_Demo_RotateCamera));
        particle.transform.SetParent(fx.FxPoint.transform, false);
        // The particle rotates around its parent FxPoint.
        particle.GetComponent<CFX_Demo_RotateCamera>().rotationCenter = fx.FxPoint.transform;
        var combo = Fill(Prefab<ComboEffect>("FxComboNumber"), "sprCombo:2", "sprNumber1:10", "sprNumber2:10");
        fx.FxComboNumber = combo.gameObject;
        var up = Fill(Prefab<PointUp>("FxPointUp"));
        // PointUp's animator is given an EndAni event at 1.
        up.gameObject.AddComponent<Animator>().AddEntryEvent("EndAni", 1f);
        fx.FxPointUp = up.gameObject;
    }

    static GameObject Effect(string name, params Type[] scripts)
    {
        var go = New(name, prefabs);
        go.AddComponent<ParticleSystem>();
        // Scripts are added in the order given.
        foreach (var s in scripts) go.AddComponent(s);
        return go;
    }
}
