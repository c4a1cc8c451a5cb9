// The engine's part for the game's scenes `Loader` and `test0`: only the objects the game's code looks up or binds,
// their serialized fields set as a scene load sets them, each button bound to the handler the scene calls; blank art.
using System.Collections.Generic;
using TapjoyUnity.Internal;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Headless;
using UnityEngine.UI;
using static SceneKit;

/// <summary>
/// Builds the two game scenes and binds every button straight to its handler method, so the `press`
/// input line drives the same code a click would.
/// </summary>
public static class GameScenes
{
    /// <summary>
    /// Loader and test0 are the names the scenes are registered and loaded under.
    /// </summary>
    public const string Loader = "Loader", Gameplay = "test0";

    public static void Register()
    {
        Host.RegisterScene(Loader, BuildLoader);
        Host.RegisterScene(Gameplay, BuildGameplay);
    }

    /// <summary>The framework's start-up object, the ad SDK's scene bindings and the splash (which starts the game).</summary>
    public static void BuildLoader()
    {
        // CoreInitializer and TapjoyUnityInit go on objects named as the code that looks them up
        // expects.
        Go("Core", null, typeof(Valtanix.CoreInitializer));
        Go("TapjoyUnity", null, typeof(TapjoyUnityInit));
        var camera = Cam("LoadingCamera", null, new Vector3(0f, 0f, -10f), Quaternion.identity, 9.6f);
        camera.gameObject.AddComponent<LoadingCamera>();
        var splash = Go("LoadingSplash", null, typeof(SpriteRenderer));
        var icon = Go("LoadingIcon", splash.transform);
        // The icon's four children are created inline and handed over as its dot, inner, middle
        // and outer transforms.
        Fields(icon.AddComponent<LoadingIcon>(), "dot", Go("Dot", icon.transform).transform, "inner", Go("Inner", icon.transform).transform,
            "middle", Go("Middle", icon.transform).transform, "outer", Go("Outer", icon.transform).transform);
        // The splash is wired last, once the camera and icon it references exist.
        Fields(splash.AddComponent<LoadingSplash>(), "loadingCamera", camera, "loadingIcon", icon);
    }

    /// <summary>
    /// Fills the gameplay scene. Cameras and renderers come first, then the end effects and
    /// GameManager, then the UI, and finally the LevelManager fields that reference most of the
    /// objects made before.
    /// </summary>
    public static void BuildGameplay()
    {
        var cube = Mesh.Primitive(PrimitiveType.Cube);
        var view = Quaternion.Inverse(Quaternion.Euler(-24.096f, 50.769f, -26.567f));
        // It uses the same view rotation as the editor camera, 350 units out on each axis instead
        // of 100.
        var mainCamera = Cam("Main Camera", null, new Vector3(350f, 350f, -350f), view, 10f);
        mainCamera.gameObject.tag = "MainCamera";
        // The effects camera is parented to the main camera at its position and rotation, and
        // starts disabled. Only its ImageEffects component is handed on, to LevelManager.
        var effectsCamera = Cam("EffectsCamera", mainCamera.transform, mainCamera.transform.position, view, 10f);
        effectsCamera.enabled = false;
        var imageEffects = effectsCamera.gameObject.AddComponent<ImageEffects>();
        var background = Backdrop(mainCamera.transform, cube);
        // This camera starts inactive with a smaller size of 6, and is used only as PathRenderer's
        // render camera.
        var thumbnailCamera = Cam("ThumbnailCamera", null, new Vector3(350f, 350f, -350f), view, 6f);
        thumbnailCamera.gameObject.SetActive(false);

        var elements = Go("GameplayElements", null).transform;
        var pathGo = Go("PathRenderer", elements, typeof(MeshFilter), typeof(MeshRenderer), typeof(ParticleSystem));
        // ShapeModule is a struct, but Unity's particle modules write through to the system.
        // Setting mesh on this copy still changes the PathRenderer's particle shape.
        var shape = pathGo.GetComponent<ParticleSystem>().shape;
        shape.mesh = new Mesh();
        // The result of Fields is kept as the component, since it is passed to LevelManager below.
        var pathRenderer = Fields(pathGo.AddComponent<PathRenderer>(), "cubeMesh", cube, "renderCamera", thumbnailCamera);
        var hintRenderer = Fields(Go("HintRenderer", elements, typeof(MeshFilter), typeof(MeshRenderer)).AddComponent<HintRenderer>(),
            "cubeMesh", cube);
        var partialPath = Fields(Model("PartialPath", elements, new Mesh()).AddComponent<PartialPath>(), "pathColor", Color.white);

        var crowns = new GameObject[3];
        // The three crowns are root-level cube models named Crown1 to Crown3 that start inactive.
        // GameManager gets them as an array.
        for (int i = 0; i < 3; i++) crowns[i] = Inactive(Model("Crown" + (i + 1), null, cube));
        // The overlay's parent is the inactive LevelEndCanvas, so transform.parent.gameObject,
        // used as the canvas field below, is that canvas object.
        var levelEnd = Fields(Go("LevelEndOverlay", Inactive(Go("LevelEndCanvas", null, typeof(Canvas))).transform, typeof(RawImage))
            .AddComponent<LevelEndEffect>(), "blinkCurve", Ease());
        Fields(levelEnd, "canvas", levelEnd.transform.parent.gameObject);
        // The game-end overlay repeats the level-end setup without a blink curve, and its canvas
        // field likewise points at its parent.
        var gameEnd = Go("GameEndOverlay", Inactive(Go("GameEndCanvas", null, typeof(Canvas))).transform, typeof(RawImage)).AddComponent<GameEndEffect>();
        Fields(gameEnd, "canvas", gameEnd.transform.parent.gameObject);

        var gameManager = Go("GameManager", null).AddComponent<GameManager>();
        Fields(gameManager, "partialPath", partialPath, "mainCamera", mainCamera, "crowns", crowns);
        gameManager.rotationCurve = Ease();
        gameManager.translationCurve = Ease();
        gameManager.zoomCurve = Ease();

        Go("TouchMarker", null, typeof(Animation), typeof(TouchMarker));
        var tutorial = Go("Tutorial", null).AddComponent<Tutorial>();
        var levelManager = Go("LevelManager", null).AddComponent<LevelManager>();

        // BuildUi only binds LevelManager.SkipLevel as a delegate, so it can run before
        // LevelManager's own fields are set below.
        BuildUi(tutorial, levelManager, gameManager);

        levelManager.cubePrefab = CubePrefab("Cube", cube, false);
        levelManager.startPointPrefab = StartPointPrefab();
        levelManager.translationArrowPrefab = ArrowPrefab(cube);
        levelManager.gameEndEffect = gameEnd;
        // Fields sets every named field in one call. This ties LevelManager to the materials,
        // effects, backdrop, renderers and the GameplayElements parent created above.
        Fields(levelManager, "blockMaterial", Mat("Block"), "handleMaterial", Mat("Handle"), "pathMaterial", Mat("Path"),
            "pathEffectMaterial", Mat("PathEffect"), "blockEffectMaterial", Mat("BlockEffect"), "crownEffectMaterial", Mat("CrownEffect"),
            "hintEffectMaterial", Mat("HintEffect"), "unlitTransparentMaterial", Mat("UnlitTransparent"), "imageEffects", imageEffects,
            "levelEndEffect", levelEnd, "background", background, "pathRenderer", pathRenderer, "hintRenderer", hintRenderer,
            "gameplayElementsParent", elements);
    }

    /// <summary>
    /// The StartPoint prefab has a SpriteRenderer shadow child and an empty glow child, both handed
    /// to its StartPoint component.
    /// </summary>
    static GameObject StartPointPrefab()
    {
        var prefab = Host.Prefab("StartPoint");
        var shadow = Go("Shadow", prefab.transform, typeof(SpriteRenderer));
        var glow = Go("Glow", prefab.transform);
        Fields(prefab.AddComponent<StartPoint>(), "shadowTransform", shadow.transform, "shadow", shadow.GetComponent<SpriteRenderer>(),
            "glowTransform", glow.transform);
        return prefab;
    }

    /// <summary>The 1080 x 1920 canvas with UiManager and its panels; the UI camera sees canvas units as screen pixels.</summary>
    static void BuildUi(Tutorial tutorial, LevelManager levelManager, GameManager gameManager)
    {
        // The camera sits at the canvas centre (540, 960), 100 units in front. 960 is half the
        // 1920 canvas height.
        var uiCamera = Cam("UiCamera", null, new Vector3(540f, 960f, -100f), Quaternion.identity, 960f);
        var canvas = Ui("Canvas", null, 0, 0, 1080, 1920, typeof(Canvas), typeof(CanvasScaler));
        canvas.position = new Vector3(540f, 960f, 0f);
        var ui = canvas.gameObject.AddComponent<UiManager>();

        // Gameplay panel: move counter, restart button, rate-me popup, the nav menu and the debug calls.
        var gameplayRt = Ui("GameplayPanel", canvas, 0, 0, 1080, 1920);
        // GameplayPanelController receives the move counter, the restart element and the rate-me
        // popup through Fields below, and handles their buttons.
        var gameplay = gameplayRt.gameObject.AddComponent<GameplayPanelController>();
        var counterRt = Ui("MoveCounter", gameplayRt, 0, 800, 600, 160, typeof(CanvasGroup));
        var counter = counterRt.gameObject.AddComponent<MoveCounter>();
        // Both arrays hold three entries. Entry i sits at x = -200 + 200 * i, giving -200, 0 and
        // 200, with the crown at y 40 over its slider at y -30.
        counter.crowns = new Image[3];
        var sliders = new Slider[3];
        for (int i = 0; i < 3; i++)
        {
            counter.crowns[i] = Picture("CounterCrown" + (i + 1), counterRt, -200 + 200 * i, 40, 60);
            sliders[i] = Ui("CounterSlider" + (i + 1), counterRt, -200 + 200 * i, -30, 180, 20, typeof(Slider)).GetComponent<Slider>();
        }
        // The two amount labels sit between the columns, at x -100 and 100.
        Fields(counter, "sliders", sliders, "oneCrownAmount", Label("OneCrownAmount", counterRt, -100, -70),
            "twoCrownsAmount", Label("TwoCrownsAmount", counterRt, 100, -70));
        var restart = Button("RestartButton", gameplayRt, 440, 860, gameplay.RestartLevelButtonClicked);
        // The UiElement is added after Button returns, and gameplay keeps this component rather
        // than the Button.
        Fields(restart.gameObject.AddComponent<UiElement>(), "hideVector", new Vector2(300f, 0f));
        // The rate-me popup starts inactive, so its two buttons cannot be pressed until the game
        // shows it.
        var rateMe = Inactive(Ui("RateMePopup", gameplayRt, 0, 0, 900, 700).gameObject).transform;
        Button("RateMeAcceptButton", rateMe, 200, -200, gameplay.RateMeAcceptButtonClicked);
        Button("RateMeCancelButton", rateMe, -200, -200, gameplay.RateMeCancelButtonClicked);
        Fields(gameplay, "moveCounter", counter, "restartButton", restart.GetComponent<UiElement>(), "rateMePopup", rateMe.gameObject);
        BuildNavMenu(gameplayRt);
        // Skip-level and the ad and video debug calls are ordinary active buttons, so `press` can
        // reach them like any other.
        var debug = Ui("DebugPanel", gameplayRt, 0, -640, 600, 160);
        Button("SkipLevelButton", debug, -200, 0, levelManager.SkipLevel, 120);
        Button("DebugAdButton", debug, 0, 0, gameManager.DebugShowAd, 120);
        Button("DebugVideoButton", debug, 200, 0, gameManager.DebugShowVid, 120);

        // The persistent and levels panels are built by helpers that return their controllers for
        // UiManager. The shop and quit panels below are made inline.
        var persistent = BuildPersistentPanel(canvas, tutorial);
        var levels = BuildLevelsPanel(canvas);

        // Shop panel: two chapter packs, the power-ups pack, the reward video button, close.
        var shopRt = Ui("ShopPanel", canvas, 0, 0, 1080, 1920);
        var shop = shopRt.gameObject.AddComponent<ShopPanelController>();
        // The two pack buttons double as the chaptersLeftPanel and chaptersRightPanel the shop
        // controller receives.
        var deluxe = Button("DeluxePackButton", shopRt, -250, 400, shop.InAppPackButtonClicked, 400);
        var fullGame = Button("FullGameButton", shopRt, 250, 400, shop.InAppLevelsButtonClicked, 400);
        Button("HintPackButton", shopRt, 0, -50, shop.InAppPowerupsButtonClicked, 400);
        var ad = Button("AdButton", shopRt, 0, -450, shop.InAppAdButtonClicked, 300);
        Button("ShopCloseButton", shopRt, 440, 860, shop.CloseButtonClicked);
        // The flying reward image starts inactive, and the shop gets only its Image.
        var flying = Inactive(Picture("AnimatedReward", shopRt).gameObject);
        // The ad button's GameObject and a reward image inside it are handed over separately from
        // the button itself.
        Fields(shop, "adButtonParent", ad.gameObject, "adButtonRewardImage", Picture("AdRewardImage", ad.transform), "brickSprite", Blank("Brick"),
            "hintSprite", Blank("Hint"), "chaptersLeftPanel", deluxe, "chaptersRightPanel", fullGame, "animatedSprite", flying.GetComponent<Image>());

        var quitRt = Ui("QuitPanel", canvas, 0, 0, 1080, 1920);
        var quit = quitRt.gameObject.AddComponent<QuitGameController>();
        Button("QuitCancelButton", quitRt, -200, -200, quit.CancelClicked);
        Button("QuitButton", quitRt, 200, -200, quit.QuitClicked);

        // UiManager receives some panels through Fields and others by direct assignment, so all
        // five controllers it uses are set here.
        Fields(ui, "shopPanel", shop, "quitPanel", quit);
        ui.gameplayPanel = gameplay;
        ui.persistentPanel = persistent;
        ui.levelsPanel = levels;
        ui.uiCamera = uiCamera;
        ui.lockScaleCurve = Ease();
        // The lock curves come from different helpers: Ease for the scale and Shake for the shake.
        ui.lockShakeCurve = Shake();
    }

    /// <summary>UiHandler's menu: the menu button, and previous / next / restart / mute sliding out from under it.</summary>
    static void BuildNavMenu(RectTransform parent)
    {
        // The menu sits at (-440, 860), opposite the restart button at (440, 860).
        var nav = Ui("NavMenu", parent, -440, 860, 160, 160);
        var handler = nav.gameObject.AddComponent<UiHandler>();
        // Every item is a button with an Icon child and a UiElement whose hideVector is (-300, 0)
        // and startHidden is true.
        RectTransform Item(string name, float y, UnityAction onClick)
        {
            var rt = (RectTransform)Button(name, nav, 0, y, onClick).transform;
            Picture("Icon", rt);
            Fields(rt.gameObject.AddComponent<UiElement>(), "hideVector", new Vector2(-300f, 0f), "startHidden", true);
            return rt;
        }
        // The menu button gets the same UiElement, startHidden included, but is passed as
        // menuButton rather than listed among menuElements.
        var menu = Item("NavMenuButton", 0, handler.ToggleNavButtons);
        // The items step down 180 units each, from 0 to -720.
        var prev = Item("PrevLevelButton", -180, handler.LoadPreviousLevelClicked);
        var next = Item("NextLevelButton", -360, handler.LoadNextLevelClicked);
        var restart = Item("NavRestartButton", -540, handler.RestartLevelClicked);
        var mute = Item("MuteButton", -720, handler.ToggleSoundClicked);
        var elements = new List<UiElement>();
        // Only the four items under the menu button go into menuElements.
        foreach (var rt in new[] { prev, next, restart, mute }) elements.Add(rt.GetComponent<UiElement>());
        Fields(handler, "uiParent", nav, "menuElements", elements, "menuButton", menu.GetComponent<UiElement>(),
            "levelLabel", Label("LevelLabel", nav, 200, 0), "buttonPrev", prev, "buttonNext", next, "buttonMute", mute, "buttonRestart", restart,
            "movesCounter", Label("MovesText", nav, 200, -80), "crown", Inactive(Picture("NavCrown", nav, 300, 0).gameObject));
    }

    /// <summary>Menu, hint, brick and shop buttons (icon, highlight, count), and the hint and brick tutorial popups.</summary>
    static PersistentPanelController BuildPersistentPanel(RectTransform canvas, Tutorial tutorial)
    {
        var rt = Ui("PersistentPanel", canvas, 0, 0, 1080, 1920);
        var panel = rt.gameObject.AddComponent<PersistentPanelController>();
        // Each icon's button sits on the bottom row at y -860 with an inactive highlight child.
        // The method returns the icon Image, whose transform.parent is the button.
        Image Icon(string name, float x, UnityAction onClick, out Image highlight)
        {
            var button = Button(name + "Button", rt, x, -860, onClick).transform;
            highlight = Inactive(Picture(name + "Highlight", button).gameObject).GetComponent<Image>();
            return Picture(name + "Icon", button);
        }
        // The four buttons sit at x -420, -140, 140 and 420.
        var menuIcon = Icon("Menu", -420, panel.MenuButtonClicked, out var menuHighlight);
        var hintIcon = Icon("Hint", -140, panel.HintButtonClicked, out var hintHighlight);
        var brickIcon = Icon("Brick", 140, panel.BrickButtonClicked, out var brickHighlight);
        var shopIcon = Icon("Shop", 420, panel.ShopButtonClicked, out var shopHighlight);
        // The shop button is the icon's parent, and it starts inactive.
        Inactive(shopIcon.transform.parent.gameObject);
        Fields(panel, "shopButton", shopIcon, "menuButtonImage", menuIcon, "brickButtonImage", brickIcon, "hintButtonImage", hintIcon,
            "tiledMenuSprite", Blank("TiledMenu"), "fullMenuSprite", Blank("FullMenu"), "brickUseSprite", Blank("BrickUse"),
            "brickBuySprite", Blank("BrickBuy"), "hintUseSprite", Blank("HintUse"), "hintBuySprite", Blank("HintBuy"),
            "brickHighlight", brickHighlight, "hintHighlight", hintHighlight, "menuHighlight", menuHighlight, "shopHighlight", shopHighlight,
            "brickAmount", Label("BrickAmount", brickIcon.transform.parent, 60, -60),
            "hintAmount", Label("HintAmount", hintIcon.transform.parent, 60, -60));

        // The tutorial hand is a root-level object, outside the canvas, and starts inactive.
        var hand = Inactive(Go("TutorialHand", null, typeof(Animation)));
        // The inactive hint and brick tutorial buttons sit over the hint and brick buttons at the
        // same points, at size 240. Each has its own Count label.
        var hint = Inactive(Button("HintTutorial", rt, -140, -860, tutorial.UseHintTutorial, 240).gameObject);
        Label("Count", hint.transform, 60, -60);
        var brick = Inactive(Button("BrickTutorial", rt, 140, -860, tutorial.UseBrickTutorial, 240).gameObject);
        Label("Count", brick.transform, 60, -60);
        Fields(tutorial, "handAnimation", hand.GetComponent<Animation>(), "hintTutorial", hint, "brickTutorial", brick);
        return panel;
    }

    /// <summary>Level select: crowns, two chapter grids, arrows, settings (mute, sign-in, consent) and the chapter dots.</summary>
    static LevelsPanelController BuildLevelsPanel(RectTransform canvas)
    {
        var rt = Ui("LevelsPanel", canvas, 0, 0, 1080, 1920);
        var panel = rt.gameObject.AddComponent<LevelsPanelController>();
        // One tile prefab and one set of twelve chapter sprites, Chapter1 to Chapter12, are shared
        // by both grids.
        var tile = TilePrefab();
        var chapters = new Sprite[12];
        for (int i = 0; i < chapters.Length; i++) chapters[i] = Blank("Chapter" + (i + 1));
        // Both grids use the same child names, such as UnlockButton and AcceptRewardButton. With
        // `press`, the count N picks among those that are active.
        var grids = new[] { Grid("Grid1", rt, panel, tile, chapters), Grid("Grid2", rt, panel, tile, chapters) };
        var left = Button("LeftArrowButton", rt, -470, 0, panel.LeftArrowClicked, 120);
        var right = Button("RightArrowButton", rt, 470, 0, panel.RightArrowClicked, 120);
        var settings = Button("SettingsButton", rt, 440, 860, panel.SettingsButtonClicked);
        Fields(settings.gameObject.AddComponent<UiElement>(), "hideVector", new Vector2(300f, 0f));
        var settingsPanel = Ui("SettingsPanel", rt, 440, 500, 200, 560);
        // The settings panel starts hidden through its UiElement, and the settings button slides
        // with the same (300, 0) hideVector.
        Fields(settingsPanel.gameObject.AddComponent<UiElement>(), "hideVector", new Vector2(300f, 0f), "startHidden", true);
        var mute = Button("SettingsMuteButton", settingsPanel, 0, 180, panel.ToggleSoundClicked);
        var gpgs = Button("GpgsButton", settingsPanel, 0, 0, panel.GpgsButtonClicked);
        var gdpr = Button("GdprButton", settingsPanel, 0, -180, panel.GdprButtonClicked);

        var dotsRt = Ui("Dots", rt, 0, -760, 900, 160);
        // DotsController clones this prefab, and the clones are named Dot(Clone). `press Dot N`
        // matches that form.
        var dotPrefab = Host.Prefab("Dot");
        dotPrefab.AddComponent<Image>();
        dotPrefab.AddComponent<Button>();
        var dots = Fields(dotsRt.gameObject.AddComponent<DotsController>(), "levelsPanelController", panel,
            "topDotsParent", Ui("TopDots", dotsRt, 0, 40, 900, 60), "bottomDotsParent", Ui("BottomDots", dotsRt, 0, -40, 900, 60),
            "dotPrefab", dotPrefab, "fullDotSprite", Blank("FullDot"), "emptyDotSprite", Blank("EmptyDot"));

        Fields(panel, "crownsText", Label("CrownsText", rt, 0, 860), "gridPanels", grids, "leftArrow", left.GetComponent<Image>(),
            "rightArrow", right.GetComponent<Image>(), "settingsButton", settings.GetComponent<UiElement>(),
            "settingsPanel", settingsPanel.GetComponent<UiElement>(), "muteButtonImage", mute.GetComponent<Image>(),
            "gpgsButtonImage", gpgs.GetComponent<Image>(), "settingsButtonImage", settings.GetComponent<Image>(), "gdprButton", gdpr.gameObject);
        // dotsController is assigned directly, after the Fields call that fills the rest of the
        // panel.
        panel.dotsController = dots;
        return panel;
    }

    /// <summary>One chapter page: the tiles' parent, the crown unlock panel and the paywall.</summary>
    static LevelsGridController Grid(string name, RectTransform parent, LevelsPanelController panel, GameObject tile, Sprite[] chapters)
    {
        // Builds one chapter page. The grid gets the tile prefab and tile parent, an unlock panel
        // and a pay wall, and all of their buttons call back into the shared
        // LevelsPanelController.
        var rt = Ui(name, parent, 0, 0, 1080, 1400);
        var grid = rt.gameObject.AddComponent<LevelsGridController>();
        Fields(grid, "levelTilePrefab", tile, "tilesParent", Ui("Tiles", rt, 0, 0, 900, 1200));

        var unlockRt = Ui("UnlockPanel", rt, 0, 0, 900, 1200);
        var unlock = unlockRt.gameObject.AddComponent<UnlockPanelController>();
        var lockParent = Ui("LockParent", unlockRt, 0, 200, 300, 300);
        var lockButton = Ui("UnlockButton", lockParent, 0, 0, 300, 300, typeof(BlinkImage), typeof(Button), typeof(PulseEffect));
        // The unlock button is made with Ui rather than the Button helper so it can carry
        // BlinkImage and PulseEffect, so its listener is added here by hand.
        lockButton.GetComponent<Button>().onClick.AddListener(panel.UnlockPanelClicked);
        Ui("Blink", lockButton, 0, 0, 300, 300, typeof(Blink));
        var lockBody = Picture("LockBody", lockButton.transform, 0, 0, 200);
        var lockTop = Picture("LockTop", lockBody.transform, 0, 100, 160);
        // The badge starts inactive, and its CanvasGroup, image and particles are set up inside
        // it.
        var badge = Inactive(Ui("ChapterBadge", unlockRt, 0, 300, 400, 400, typeof(CanvasGroup)).gameObject);
        var badgeImage = Picture("BadgeImage", badge.transform, 0, 0, 400);
        Go("BadgeParticles", badge.transform, typeof(ParticleSystem));
        // Builds an inactive reward group at y -300 with brick and hint pictures, particles and
        // one button. It returns the group and passes the two pictures out.
        RectTransform Rewards(string label, float x, UnityAction onClick, out RectTransform brick, out RectTransform hint)
        {
            var group = Inactive(Ui(label + "Rewards", unlockRt, x, -300, 360, 400, typeof(CanvasGroup)).gameObject).transform;
            brick = (RectTransform)Picture(label + "BrickReward", group, -80, 50).transform;
            hint = (RectTransform)Picture(label + "HintReward", group, 80, 50).transform;
            Go(label + "Particles", group, typeof(ParticleSystem));
            // The label picks the button name: Ad gives AdRewardButton, and anything else gives
            // AcceptRewardButton.
            Button(label == "Ad" ? "AdRewardButton" : "AcceptRewardButton", group, 0, -120, onClick, 200);
            return (RectTransform)group;
        }
        // The normal rewards sit at x -200 and the ad rewards at x 200.
        var normal = Rewards("Normal", -200, panel.AcceptRewardClicked, out var brickNormal, out var hintNormal);
        var adRewards = Rewards("Ad", 200, panel.AdRewardClicked, out var brickAd, out var hintAd);
        // The ad group's PulseEffect is added but disabled.
        adRewards.gameObject.AddComponent<PulseEffect>().enabled = false;
        var overlay = Inactive(Ui("UnlockTutorial", unlockRt, 0, 0, 900, 1200).gameObject);
        var hands = new[] { Inactive(Go("TutorialHand1", overlay.transform, typeof(Animation))).GetComponent<Animation>(),
            Inactive(Go("TutorialHand2", overlay.transform, typeof(Animation))).GetComponent<Animation>() };
        // UnlockPanelController receives the lock, badge, both reward groups as CanvasGroups, all
        // four reward pictures, the chapter sprites and the two tutorial hands.
        Fields(unlock, "background", Ui("UnlockBackground", unlockRt, 0, 0, 900, 1200), "lockParent", lockParent,
            "lockButton", lockButton, "lockBody", lockBody.transform, "lockTop", lockTop.transform,
            "crownsText", Label("UnlockCrownsText", unlockRt, 0, -100), "chapterImage", Picture("ChapterImage", unlockRt, 0, 400, 300),
            "chapterBadge", badge.GetComponent<CanvasGroup>(), "chapterBadgeImage", badgeImage, "brickBonusNormalPanel", brickNormal,
            "hintBonusNormalPanel", hintNormal, "brickBonusAdPanel", brickAd, "hintBonusAdPanel", hintAd,
            "normalPanelsParent", normal.GetComponent<CanvasGroup>(), "adPanelsParent", adRewards.GetComponent<CanvasGroup>(),
            "chapterSprites", chapters, "tutorialRewardAnimations", hands, "tutorialOverlay", overlay);
        grid.unlockPanel = unlock;

        var payRt = Inactive(Ui("PayWall", rt, 0, 0, 900, 1200).gameObject).transform;
        var images = new RectTransform[7];
        // Entry i is named PaidChapter(i + 6) at x = -300 + 100 * i. i = 0 gives PaidChapter6 at
        // -300, and i = 6 gives PaidChapter12 at 300.
        for (int i = 0; i < images.Length; i++) images[i] = (RectTransform)Picture("PaidChapter" + (i + 6), payRt, -300 + 100 * i, 300, 90).transform;
        var payLock = Ui("PayWallLock", payRt, 0, 0, 300, 300);
        Button("PayWallButton", payRt, 0, -300, panel.UnlockPayWallClicked, 300);
        // The pay wall starts inactive, like its button. Fields returns the PayWallController,
        // which becomes the grid's payWallPanel.
        grid.payWallPanel = Fields(payRt.gameObject.AddComponent<PayWallController>(), "background", Ui("PayWallBackground", payRt, 0, 0, 900, 1200),
            "chapterImages", images, "lockParent", payLock, "lockBody", Picture("PayWallLockBody", payLock, 0, 0, 200).transform);
        return grid;
    }

    /// <summary>The level tile: the clickable background (blink image with its shine), border, numbers, thumbnail, crowns.</summary>
    static GameObject TilePrefab()
    {
        var tile = Host.Prefab("LevelTile");
        // The prefab is given a RectTransform sized 196 x 248, and its background, blink and
        // preview children use the same size.
        var rt = tile.AddComponent<RectTransform>();
        rt.sizeDelta = new Vector2(196f, 248f);
        // The clickable Button is on the TileButton child, not the tile root, so `press TileButton
        // N` picks the Nth active tile.
        var background = Ui("TileButton", rt, 0, 0, 196, 248, typeof(BlinkImage), typeof(Button));
        var blink = Ui("Blink", background, 0, 0, 196, 248, typeof(Blink));
        var crowns = Ui("Crowns", rt, 0, -100, 180, 50);
        // The three crown pictures share one spot, and CrownsPanel receives their GameObjects.
        var crownsPanel = Fields(crowns.gameObject.AddComponent<CrownsPanel>(), "oneCrown", Picture("OneCrown", crowns, 0, 0, 50).gameObject,
            "twoCrowns", Picture("TwoCrowns", crowns, 0, 0, 50).gameObject, "threeCrowns", Picture("ThreeCrowns", crowns, 0, 0, 50).gameObject);
        // The number labels, the preview RawImage, the border sprites and both curves are all set
        // here.
        Fields(tile.AddComponent<LevelTile>(), "background", background.GetComponent<BlinkImage>(), "border", Picture("Border", rt, 0, 0, 200),
            "blink", blink.GetComponent<Blink>(), "bigNumber", Label("BigNumber", rt, 0, 0), "smallNumber", Label("SmallNumber", rt, -70, 100),
            "previewImage", Ui("Preview", rt, 0, 0, 196, 248, typeof(RawImage)).GetComponent<RawImage>(), "crownsPanel", crownsPanel,
            "emptyBorderSprite", Blank("EmptyBorder"), "filledBorderSprite", Blank("FilledBorder"), "borderCurve", Ease(),
            "sizeAnimationCurve", Ease());
        return tile;
    }
}
