// The scenes and prefabs the game loads by name, built as the engine's scene files would set them.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scenes are registered as builder methods keyed by name, so their objects are created only when
/// EngineHost loads that name. Register has to run before the first LoadScene, as Program.Main
/// does. Each builder creates GameObjects with new and assigns the controllers' public fields
/// directly.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        EngineHost.RegisterScene("SplashScene", BuildSplash);
        EngineHost.RegisterScene("LevelScene", BuildLevel);
        EngineHost.RegisterScene("Wheel", BuildWheel);
        // A platform prefab for each level of the game's catalogue.
        LevelsManager.GetInstance().InitializeManager();
        // GetAllLevels is read only after InitializeManager above has filled the catalogue. Every
        // level's file path maps to the same BuildPlatform, so each level gets an identical blank
        // platform.
        foreach (LevelDefinition level in LevelsManager.GetInstance().GetAllLevels().Values)
        {
            EngineHost.RegisterPrefab(level.GetFilePath(), BuildPlatform);
        }
        // Gem and box are each a model with its controller and a GemParticles child, which
        // Particles leaves inactive.
        EngineHost.RegisterPrefab("Prefabs/Gem", () =>
        {
            GameObject gem = Model("Gem", null);
            gem.AddComponent<GemController>().GemParticles = Particles("GemParticles", gem.transform);
            return gem;
        });
        EngineHost.RegisterPrefab("Prefabs/Box", () =>
        {
            GameObject box = Model("Box", null);
            box.AddComponent<RewardBoxController>().GemParticles = Particles("GemParticles", box.transform);
            return box;
        });
        // StartCollider is a bare MeshCollider with isTrigger left unset.
        EngineHost.RegisterPrefab("Prefabs/StartCollider", () => Add<MeshCollider>("StartCollider", null).gameObject);
        foreach (string effect in new[] { "FinalResurection", "Firework", "WaterSplash" })
        {
            // The lambda captures the foreach variable, which C# gives a fresh copy on each
            // iteration, so each prefab builds an object named after its own effect.
            EngineHost.RegisterPrefab("Effects/" + effect, () => Add<ParticleSystem>(effect, null).gameObject);
        }
    }

    static void BuildSplash()
    {
        // The splash controller sits on the canvas object, and its two images are the canvas's
        // children.
        Transform canvas = Add<Canvas>("Canvas", null).transform;
        SplashSceneController splash = canvas.gameObject.AddComponent<SplashSceneController>();
        splash.bg = Add<Image>("Bg", canvas);
        splash.ourLogo = Add<Image>("Logo", canvas);
    }

    static void BuildLevel()
    {
        // The AppController object also carries IAPManager and Profile; AppMetrica and
        // GameAnalytics get objects of their own.
        AppController appController = Add<AppController>("AppController", null);
        appController.gameObject.AddComponent<IAPManager>();
        appController.gameObject.AddComponent<Profile>();
        appController.AppMetrica = Add<AppMetrica>("AppMetrica", null);
        appController.GameAnalytics = Add<GameAnalyticsSDK.GameAnalytics>("GameAnalytics", null).gameObject;

        // The ball is a Rigidbody with a SphereCollider, a trail and a BallController, whose model
        // and spikes are child objects.
        GameObject ball = Add<Rigidbody>("Ball", null).gameObject;
        ball.AddComponent<SphereCollider>();
        ball.AddComponent<TrailRenderer>();
        BallController ballController = ball.AddComponent<BallController>();
        ballController.BallModel = Model("BallModel", ball.transform);
        ballController.SpikesModel = Model("SpikesModel", ball.transform);
        // SplashParticles is made with Add rather than Particles, so unlike the objects Particles
        // makes it starts active.
        ballController.SplashPartickles = Add<ParticleSystem>("SplashParticles", ball.transform).gameObject;

        Camera mainCamera = Add<Camera>("Main Camera", null);
        mainCamera.gameObject.AddComponent<CALRIRO.GradientBackground>();
        mainCamera.transform.position = new Vector3(0f, 5f, -8f);
        Camera raycastCamera = Add<Camera>("RaycastCamera", null);
        Light mainLight = Add<Light>("MainLight", null);
        mainLight.transform.eulerAngles = new Vector3(50f, -30f, 0f);
        Light ballLight = Add<Light>("BallLight", null);
        MeshCollider bottomPlane = Add<MeshCollider>("BottomPlane", null);
        // BottomPlane is a trigger collider.
        bottomPlane.isTrigger = true;
        // The fireflies and the final-hole particles also start active; the snail particles, made
        // by Particles, start inactive.
        ParticleSystem fireflies = Add<ParticleSystem>("FireflyParticles", null);
        ParticleSystem finalHole = Add<ParticleSystem>("FinalHoleParticles", null);
        GameObject snail = Particles("SnailParticles", null);
        AudioSource menuMusic = Add<AudioSource>("MusicMenuBg", null);
        // The menu music plays the Sfx/MenuBg clip and loops.
        menuMusic.clip = Clip("MenuBg");
        menuMusic.loop = true;
        AudioSource levelMusic = Add<AudioSource>("MusicLevelBg", null);

        LevelUIController ui = BuildUI();

        // The object must be named exactly LevelController, because Commands.Touch and
        // Commands.Show find it by that name with GameObject.Find.
        GameObject levelObject = new GameObject("LevelController");
        LevelController lc = levelObject.AddComponent<LevelController>();
        // AdvManager is added beside LevelController on the same object.
        levelObject.AddComponent<AdvManager>();
        lc.ball = ball;
        lc.levelUiController = ui;
        lc.fireflyParticles = fireflies.gameObject;
        lc.BottomPlane = bottomPlane.gameObject;
        lc.BallLight = ballLight.gameObject;
        lc.MainLight = mainLight.gameObject;
        lc.FinalHoleParticles = finalHole.gameObject;
        lc.SnailParticles = snail;
        // Each sound is loaded from Resources as Sfx/ followed by its name, as Clip does.
        lc.SoundBallFalling = Clip("BallFalling");
        lc.SoundBallOnPlatform = Clip("BallOnPlatform");
        lc.SoundHoleCompleted = Clip("HoleCompleted");
        lc.SoundCrystal = Clip("Crystal");
        lc.SoundStageCompleted = Clip("StageCompleted");
        lc.SoundButtonClick = Clip("ButtonClick");
        lc.SoundContinue = Clip("Continue");
        lc.SoundNewBall2 = Clip("NewBall2");
        lc.MusicMenuBg = menuMusic;
        lc.MusicLevelBg = levelMusic;
        lc.RaycastCamera = raycastCamera;
        // The UI and the level controller point at each other, and this back-reference is set once
        // both exist.
        ui.levelController = lc;
    }

    static LevelUIController BuildUI()
    {
        // Screen.width and Screen.height are ints, so / 2 drops any half: an 801 by 600 screen
        // puts the canvas at (400, 300, 0).
        Transform canvas = Add<Canvas>("Canvas", null).transform;
        canvas.position = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
        LevelUIController ui = canvas.gameObject.AddComponent<LevelUIController>();

        ui.TopPanel = Add<Image>("TopPanel", canvas);
        Transform top = ui.TopPanel.transform;
        ui.labelGlobalLevel = Txt("LabelGlobalLevel", top);
        ui.labelLevel = Txt("LabelLevel", top);
        ui.labelGems = Txt("LabelGems", top);
        // The gems label is drawn at twice its size.
        ui.labelGems.transform.localScale = new Vector3(2f, 2f, 2f);
        ui.levelSlider = Sld("LevelSlider", top, 0f, 1f);
        // Each slider's background image is a child of the slider, not of the panel.
        ui.SliderBg = Add<Image>("SliderBg", ui.levelSlider.transform);
        ui.labelSliderCur = Txt("LabelSliderCur", top);
        ui.labelSliderMax = Txt("LabelSliderMax", top);
        ui.SnailPanel = Add<Image>("SnailPanel", top);
        Transform snailPanel = ui.SnailPanel.transform;
        // The snail slider runs from 0 to Profile.SnailMax, and the SnailMax label shows that same
        // number, so label and range agree.
        ui.SnailSlider = Sld("SnailSlider", snailPanel, 0f, Profile.SnailMax);
        ui.SnailSlider.transform.localScale = new Vector3(0.65f, 0.65f, 0.65f);
        ui.SnailSliderBg = Add<Image>("SnailSliderBg", ui.SnailSlider.transform);
        ui.SnailIcon = Add<Image>("SnailIcon", snailPanel);
        ui.SnailCurrent = Txt("SnailCurrent", snailPanel);
        ui.SnailMax = Txt("SnailMax", snailPanel, Profile.SnailMax.ToString());
        // SnailUIParticles hangs on the canvas itself while SnailParticles2 sits in the snail
        // panel; both start inactive.
        ui.SnailParticles = Particles("SnailUIParticles", canvas);
        ui.SnailParticles2 = Particles("SnailParticles2", snailPanel);

        ui.BottomPanel = Add<Image>("BottomPanel", canvas);
        Transform bottom = ui.BottomPanel.transform;
        ui.PauseButton = Btn("PauseButton", bottom);
        ui.BallSkinsButton = Btn("BallSkinsButton", bottom);
        ui.NewSkinImage = Add<Image>("NewSkinImage", ui.BallSkinsButton.transform);
        ui.RewardIcon = Btn("RewardIcon", bottom);
        ui.RewardTimerLabel = Txt("RewardTimerLabel", ui.RewardIcon.transform);
        ui.RewardBall = Add<Image>("RewardBall", bottom);
        // RewardBall and the tutorial line start hidden, and the tutorial text is fixed here.
        ui.RewardBall.gameObject.SetActive(false);
        ui.RewardParticles = Particles("RewardParticles", bottom);
        ui.TutorialString = Txt("TutorialString", canvas, "Tilt the platform to roll the ball into the hole");
        ui.TutorialString.gameObject.SetActive(false);

        // StageComplete receives BallSkinsButton as its TargetButton, so that button has to be
        // built before this line.
        ui.StageCompleteScreen = StageComplete(canvas, ui.BallSkinsButton);
        ui.StageFailedScreen = StageFailed(canvas);
        // Every dialog comes from Dialog, so it starts inactive. Its buttons are invisible to
        // Commands.Click until the dialog is shown.
        ui.SplashDialog = Dialog<SplashDialog>("SplashDialog", canvas);
        ui.SplashDialog.SplashTitle = Txt("SplashTitle", ui.SplashDialog.transform);
        ui.SplashDialog.SplashTitle2 = Txt("SplashTitle2", ui.SplashDialog.transform);
        // Menu returns the MenuDialog and writes the IAPPrice text, a child of the remove-ads
        // button, straight into ui.IAPPrice through out.
        ui.MainMenu = Menu(canvas, out ui.IAPPrice);
        ui.PrivacyDialog = Dialog<PrivacyDialog>("PrivacyDialog", canvas);
        PrivacyDialog privacy = ui.PrivacyDialog;
        privacy.AcceptButton = Btn("AcceptButton", privacy.transform);
        privacy.TermsButton = Btn("TermsButton", privacy.transform);
        privacy.CloseButton = Btn("CloseButton", privacy.transform);
        // The privacy close button gets a listener here that calls CloseButtonClicked and then
        // hides the dialog. Several dialogs have a button named CloseButton, which Commands.Click
        // tells apart only by activity and scene order.
        privacy.CloseButton.onClick.AddListener(() =>
        {
            privacy.CloseButtonClicked();
            privacy.gameObject.SetActive(false);
        });
        ui.BallSkinDialog = Skins(canvas);
        ui.PurchaseDialog = Dialog<PurchaseDialog>("PurchaseDialog", canvas);
        // The buttons and labels of the purchase and reward dialogs are children of the dialog
        // objects.
        ui.PurchaseDialog.AcceptButton = Btn("AcceptButton", ui.PurchaseDialog.transform);
        ui.PurchaseDialog.CloseButton = Btn("CloseButton", ui.PurchaseDialog.transform);
        ui.PurchaseDialog.PriceLabel = Txt("PriceLabel", ui.PurchaseDialog.transform);
        ui.RewardDialog = Dialog<RewardDialog>("RewardDialog", canvas);
        ui.RewardDialog.RemindButton = Btn("RemindButton", ui.RewardDialog.transform);
        ui.RewardDialog.CloseButton = Btn("CloseButton", ui.RewardDialog.transform);
        ui.RewardDialog.TimerLabel = Txt("TimerLabel", ui.RewardDialog.transform);
        return ui;
    }

    static MenuDialog Menu(Transform canvas, out Text price)
    {
        // The settings buttons are children of SettingsPanel, a plain RectTransform object inside
        // the menu.
        MenuDialog menu = Dialog<MenuDialog>("MenuDialog", canvas);
        Transform t = menu.transform;
        menu.LevelText = Txt("LevelText", t);
        menu.StartButton = Btn("StartButton", t);
        menu.RemoveAdButton = Btn("RemoveAdButton", t);
        price = Txt("IAPPrice", menu.RemoveAdButton.transform);
        menu.BallSkinButton = Btn("BallSkinButton", t);
        menu.NewSkinsImage = Add<Image>("NewSkinsImage", menu.BallSkinButton.transform);
        menu.SettingsButton = Btn("SettingsButton", t);
        menu.SettingsPanel = Add<RectTransform>("SettingsPanel", t).gameObject;
        Transform panel = menu.SettingsPanel.transform;
        menu.SoundButton = Btn("SoundButton", panel);
        menu.MusicButton = Btn("MusicButton", panel);
        menu.RestoreButton = Btn("RestoreButton", panel);
        menu.PrivacyButton = Btn("PrivacyButton", panel);
        // The sound and music sprites are loaded from Resources under UI/, with an on and an off
        // sprite for each.
        menu.SoundEnabled = Resources.Load<Sprite>("UI/SoundOn");
        menu.SoundDisabled = Resources.Load<Sprite>("UI/SoundOff");
        menu.MusicEnabled = Resources.Load<Sprite>("UI/MusicOn");
        menu.MusicDisabled = Resources.Load<Sprite>("UI/MusicOff");
        return menu;
    }

    static StageCompleteDialog StageComplete(Transform canvas, Button skinsButton)
    {
        StageCompleteDialog d = Dialog<StageCompleteDialog>("StageCompleteDialog", canvas);
        Transform t = d.transform;
        // Bg is the Image that Dialog put on the dialog's own object.
        d.Bg = d.GetComponent<Image>();
        d.Title = Txt("Title", t);
        d.NextButton = Btn("NextButton", t);
        d.CrystalsLabel = Txt("CrystalsLabel", t);
        d.LevelCrystals = Txt("LevelCrystals", t);
        d.CrystalRef = Add<Image>("CrystalRef", t).gameObject;
        // ProgressGroup holds the progress slider, three balls, their prices and three points; the
        // knob is a child of the slider.
        d.ProgressGroup = Add<RectTransform>("ProgressGroup", t).gameObject;
        Transform group = d.ProgressGroup.transform;
        d.ProgressSlider = Sld("ProgressSlider", group, 0f, 1f);
        d.Knob = Add<Image>("Knob", d.ProgressSlider.transform);
        d.Ball1 = Add<Image>("Ball1", group);
        d.Ball2 = Add<Image>("Ball2", group);
        d.Ball3 = Add<Image>("Ball3", group);
        d.Price1 = Txt("Price1", group);
        d.Price2 = Txt("Price2", group);
        d.Price3 = Txt("Price3", group);
        d.Point1 = Add<Image>("Point1", group);
        d.Point2 = Add<Image>("Point2", group);
        d.Point3 = Add<Image>("Point3", group);
        d.NewBallParticles = Particles("NewBallParticles", t);
        d.NewBallParticles2 = Particles("NewBallParticles2", t);
        d.TargetButton = skinsButton;
        return d;
    }

    static StageFailedDialog StageFailed(Transform canvas)
    {
        StageFailedDialog d = Dialog<StageFailedDialog>("StageFailedDialog", canvas);
        Transform t = d.transform;
        // As in StageComplete, Bg is the dialog's own Image.
        d.Bg = d.GetComponent<Image>();
        // The title and the snail caption get fixed texts here.
        d.ContinueTextTitle = Txt("ContinueTextTitle", t, "Continue?");
        d.ContinueTimerText = Txt("ContinueTimerText", t);
        d.ContinueButton = Btn("ContinueButton", t);
        // The object is named RestartButton, and that name, not the field's, is what
        // Commands.Click matches.
        d.restartButton = Btn("RestartButton", t);
        d.SnailIcon = Add<Image>("SnailIcon", t);
        d.SnailGlow = Add<Image>("SnailGlow", t);
        d.SnailTilte = Txt("SnailTitle", t, "Snail bonus");
        d.SnailCounter = Txt("SnailCounter", t);
        return d;
    }

    static BallSkinDialog Skins(Transform canvas)
    {
        BallSkinDialog d = Dialog<BallSkinDialog>("BallSkinDialog", canvas);
        d.CloseButton = Btn("CloseButton", d.transform);
        // ContentPanel sits inside the ScrollRect object, and ContentPanel's object serves as
        // ItemsContainer.
        d.ScrollRect = Add<ScrollRect>("ScrollRect", d.transform);
        d.ContentPanel = Add<RectTransform>("ContentPanel", d.ScrollRect.transform);
        d.ItemsContainer = d.ContentPanel.gameObject;
        // One SkinItem button inside the content panel, with frame, crystal and price children, is
        // the item template and points back to its dialog. Commands.Click also accepts names with
        // a (Clone) suffix, the name Unity's Instantiate gives copies.
        Button item = Btn("SkinItem", d.ContentPanel);
        BallSkinScrollItem template = item.gameObject.AddComponent<BallSkinScrollItem>();
        template.FrameSprite = Add<Image>("FrameSprite", item.transform);
        template.Crystal = Add<Image>("Crystal", item.transform);
        template.PriceLabel = Txt("PriceLabel", item.transform);
        template.BallSkinDialog = d;
        d.ItemTemplate = template;
        return d;
    }

    static void BuildWheel()
    {
        // The wheel scene holds just a camera and the wheel.
        Add<Camera>("Main Camera", null).transform.position = new Vector3(0f, 0f, -5f);
        GameObject wheel = Model("Wheel", null);
        // The wheel's Rigidbody ignores gravity.
        wheel.AddComponent<Rigidbody>().useGravity = false;
        MeshRenderer renderer = wheel.GetComponent<MeshRenderer>();
        // The controller's motionVectorRenderer is the wheel's own MeshRenderer from Model.
        // Commands.Show prints the _MotionAmount of that renderer's material.
        ExampleWheelController controller = wheel.AddComponent<ExampleWheelController>();
        controller.acceleration = 10f;
        controller.motionVectorRenderer = renderer;
    }

    // A blank platform: the parts PlatformController looks up by name, one of each marker.
    static GameObject BuildPlatform()
    {
        // The root and its first child are both named Platform. The parts are children of the root
        // at fixed local positions.
        GameObject root = new GameObject("Platform");
        Part("Platform", root, Vector3.zero, true, true);
        Part("StartTrigger", root, new Vector3(0f, 0.5f, 0f), true, true);
        Part("FinishTrigger", root, new Vector3(2.5f, -0.5f, 2.5f), false, true);
        Part("ShadowPlane", root, new Vector3(0f, -0.05f, 0f), true, false);
        Part("ShadowTrigger", root, new Vector3(2.5f, -3f, 2.5f), false, true);
        Part("FinalParticles", root, new Vector3(2.5f, -0.5f, 2.5f), false, false);
        Part("BonusPoint", root, new Vector3(-1.5f, 0.5f, 1f), true, false);
        Part("BoxPoint", root, new Vector3(1.5f, 0.5f, -1.5f), true, false);
        Part("Dynamic_1", root, new Vector3(0f, 0.3f, -2.5f), true, true);
        // PlatformController is added last, so every part is already a child of root when it is
        // attached.
        root.AddComponent<PlatformController>();
        return root;
    }

    /// <summary>
    /// The renderer flag picks a Model with a MeshRenderer or a bare object. The collider flag adds
    /// a MeshCollider that is a trigger only when the name ends in Trigger. So StartTrigger,
    /// FinishTrigger and ShadowTrigger are triggers, and Platform and Dynamic_1 are solid.
    /// BonusPoint, BoxPoint, ShadowPlane and FinalParticles have no collider, which also puts them
    /// out of reach of the touch command.
    /// </summary>
    static void Part(string name, GameObject root, Vector3 position, bool renderer, bool collider)
    {
        GameObject go = renderer ? Model(name, root.transform) : Make(name, root.transform);
        go.transform.localPosition = position;
        if (collider)
        {
            go.AddComponent<MeshCollider>().isTrigger = name.EndsWith("Trigger");
        }
    }

    static GameObject Particles(string name, Transform parent)
    {
        // Particle objects start inactive.
        GameObject go = Add<ParticleSystem>(name, parent).gameObject;
        go.SetActive(false);
        return go;
    }

    static GameObject Model(string name, Transform parent)
    {
        GameObject go = Make(name, parent);
        // Each model gets its own Standard material, named after the object.
        go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard")) { name = name };
        return go;
    }

    static AudioClip Clip(string name)
    {
        return Resources.Load<AudioClip>("Sfx/" + name);
    }

    static T Dialog<T>(string name, Transform canvas) where T : MonoBehaviour
    {
        // A dialog is an Image object under the canvas, deactivated before its dialog component is
        // added.
        GameObject go = Add<Image>(name, canvas).gameObject;
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    static T Add<T>(string name, Transform parent) where T : Component
    {
        return Make(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// With no parent, the object stays at the scene root.
    /// </summary>
    static GameObject Make(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            // worldPositionStays is false, so the child keeps its default local position, rotation
            // and scale under the parent.
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    static Text Txt(string name, Transform parent, string text = "")
    {
        Text t = Add<Text>(name, parent);
        // The text defaults to empty.
        t.text = text;
        return t;
    }

    static Button Btn(string name, Transform parent)
    {
        // A button is an Image with a Button on the same object.
        return Add<Image>(name, parent).gameObject.AddComponent<Button>();
    }

    static Slider Sld(string name, Transform parent, float min, float max)
    {
        Slider s = Add<Slider>(name, parent);
        s.minValue = min;
        s.maxValue = max;
        return s;
    }
}
