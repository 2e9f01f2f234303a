// The scenes and prefabs the game loads by name, built as the engine's scene files would set them.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    public static void Register()
    {
        EngineHost.RegisterScene("SplashScene", BuildSplash);
        EngineHost.RegisterScene("LevelScene", BuildLevel);
        EngineHost.RegisterScene("Wheel", BuildWheel);
        foreach (string line in Resources.Load<TextAsset>("Data/Levels").text.Split('\n'))
        {
            string[] values = line.Trim().Split(';');
            if (values.Length >= 8 && values[0] != "id")
            {
                EngineHost.RegisterPrefab("Levels/" + values[1], BuildPlatform);
            }
        }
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
        EngineHost.RegisterPrefab("Prefabs/StartCollider", () => Make("StartCollider", null, typeof(MeshCollider)));
        foreach (string effect in new[] { "FinalResurection", "Firework", "WaterSplash" })
        {
            EngineHost.RegisterPrefab("Effects/" + effect, () => Make(effect, null, typeof(ParticleSystem)));
        }
    }

    static void BuildSplash()
    {
        Transform canvas = Make("Canvas", null, typeof(Canvas)).transform;
        Image bg = Make("Bg", canvas, typeof(Image)).GetComponent<Image>();
        SplashSceneController splash = canvas.gameObject.AddComponent<SplashSceneController>();
        splash.bg = bg;
        splash.ourLogo = Make("Logo", canvas, typeof(Image)).GetComponent<Image>();
    }

    static void BuildLevel()
    {
        GameObject app = Make("AppController", null, typeof(AppController), typeof(IAPManager), typeof(Profile));
        AppController appController = app.GetComponent<AppController>();
        appController.AppMetrica = Make("AppMetrica", null, typeof(AppMetrica)).GetComponent<AppMetrica>();
        appController.GameAnalytics = Make("GameAnalytics", null, typeof(GameAnalyticsSDK.GameAnalytics));

        GameObject ball = Make("Ball", null, typeof(Rigidbody), typeof(SphereCollider), typeof(TrailRenderer));
        BallController ballController = ball.AddComponent<BallController>();
        ballController.BallModel = Model("BallModel", ball.transform);
        ballController.SpikesModel = Model("SpikesModel", ball.transform);
        ballController.SplashPartickles = Make("SplashParticles", ball.transform, typeof(ParticleSystem));

        GameObject mainCamera = Make("Main Camera", null, typeof(Camera), typeof(CALRIRO.GradientBackground));
        mainCamera.transform.position = new Vector3(0f, 5f, -8f);
        GameObject raycastCamera = Make("RaycastCamera", null, typeof(Camera));
        GameObject mainLight = Make("MainLight", null, typeof(Light));
        mainLight.transform.eulerAngles = new Vector3(50f, -30f, 0f);
        GameObject ballLight = Make("BallLight", null, typeof(Light));
        GameObject bottomPlane = Make("BottomPlane", null, typeof(MeshCollider));
        bottomPlane.GetComponent<MeshCollider>().isTrigger = true;
        GameObject fireflies = Make("FireflyParticles", null, typeof(ParticleSystem));
        GameObject finalHole = Make("FinalHoleParticles", null, typeof(ParticleSystem));
        GameObject snail = Particles("SnailParticles", null);
        AudioSource menuMusic = Make("MusicMenuBg", null, typeof(AudioSource)).GetComponent<AudioSource>();
        menuMusic.clip = Clip("MenuBg");
        menuMusic.loop = true;
        AudioSource levelMusic = Make("MusicLevelBg", null, typeof(AudioSource)).GetComponent<AudioSource>();

        LevelUIController ui = BuildUI(ball);

        GameObject levelObject = new GameObject("LevelController");
        LevelController lc = levelObject.AddComponent<LevelController>();
        levelObject.AddComponent<AdvManager>();
        lc.ball = ball;
        lc.levelUiController = ui;
        lc.fireflyParticles = fireflies;
        lc.BottomPlane = bottomPlane;
        lc.BallLight = ballLight;
        lc.MainLight = mainLight;
        lc.FinalHoleParticles = finalHole;
        lc.SnailParticles = snail;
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
        lc.RaycastCamera = raycastCamera.GetComponent<Camera>();
        ui.levelController = lc;
    }

    static LevelUIController BuildUI(GameObject ball)
    {
        Transform canvas = Make("Canvas", null, typeof(Canvas)).transform;
        canvas.position = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
        LevelUIController ui = canvas.gameObject.AddComponent<LevelUIController>();

        ui.TopPanel = Img("TopPanel", canvas);
        Transform top = ui.TopPanel.transform;
        ui.labelGlobalLevel = Txt("LabelGlobalLevel", top);
        ui.labelLevel = Txt("LabelLevel", top);
        ui.labelGems = Txt("LabelGems", top);
        ui.labelGems.transform.localScale = new Vector3(2f, 2f, 2f);
        ui.levelSlider = Sld("LevelSlider", top, 0f, 1f);
        ui.SliderBg = Img("SliderBg", ui.levelSlider.transform);
        ui.labelSliderCur = Txt("LabelSliderCur", top);
        ui.labelSliderMax = Txt("LabelSliderMax", top);
        ui.SnailPanel = Img("SnailPanel", top);
        Transform snailPanel = ui.SnailPanel.transform;
        ui.SnailSlider = Sld("SnailSlider", snailPanel, 0f, Profile.SnailMax);
        ui.SnailSlider.transform.localScale = new Vector3(0.65f, 0.65f, 0.65f);
        ui.SnailSliderBg = Img("SnailSliderBg", ui.SnailSlider.transform);
        ui.SnailIcon = Img("SnailIcon", snailPanel);
        ui.SnailCurrent = Txt("SnailCurrent", snailPanel);
        ui.SnailMax = Txt("SnailMax", snailPanel, Profile.SnailMax.ToString());
        ui.SnailParticles = Particles("SnailUIParticles", canvas);
        ui.SnailParticles2 = Particles("SnailParticles2", snailPanel);

        ui.BottomPanel = Img("BottomPanel", canvas);
        Transform bottom = ui.BottomPanel.transform;
        ui.PauseButton = Btn("PauseButton", bottom);
        ui.BallSkinsButton = Btn("BallSkinsButton", bottom);
        ui.NewSkinImage = Img("NewSkinImage", ui.BallSkinsButton.transform);
        ui.RewardIcon = Btn("RewardIcon", bottom);
        ui.RewardTimerLabel = Txt("RewardTimerLabel", ui.RewardIcon.transform);
        ui.RewardBall = Img("RewardBall", bottom);
        ui.RewardBall.gameObject.SetActive(false);
        ui.RewardParticles = Particles("RewardParticles", bottom);
        ui.TutorialString = Txt("TutorialString", canvas, "Tilt the platform to roll the ball into the hole");
        ui.TutorialString.gameObject.SetActive(false);

        ui.StageCompleteScreen = StageComplete(canvas, ui.BallSkinsButton);
        ui.StageFailedScreen = StageFailed(canvas);
        ui.SplashDialog = Dialog<SplashDialog>("SplashDialog", canvas);
        ui.SplashDialog.SplashTitle = Txt("SplashTitle", ui.SplashDialog.transform);
        ui.SplashDialog.SplashTitle2 = Txt("SplashTitle2", ui.SplashDialog.transform);
        ui.MainMenu = Menu(canvas, out ui.IAPPrice);
        ui.PrivacyDialog = Dialog<PrivacyDialog>("PrivacyDialog", canvas);
        PrivacyDialog privacy = ui.PrivacyDialog;
        privacy.AcceptButton = Btn("AcceptButton", privacy.transform);
        privacy.TermsButton = Btn("TermsButton", privacy.transform);
        privacy.CloseButton = Btn("CloseButton", privacy.transform);
        privacy.CloseButton.onClick.AddListener(() =>
        {
            privacy.CloseButtonClicked();
            privacy.gameObject.SetActive(false);
        });
        ui.BallSkinDialog = Skins(canvas);
        ui.PurchaseDialog = Dialog<PurchaseDialog>("PurchaseDialog", canvas);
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
        MenuDialog menu = Dialog<MenuDialog>("MenuDialog", canvas);
        Transform t = menu.transform;
        menu.LevelText = Txt("LevelText", t);
        menu.StartButton = Btn("StartButton", t);
        menu.RemoveAdButton = Btn("RemoveAdButton", t);
        price = Txt("IAPPrice", menu.RemoveAdButton.transform);
        menu.BallSkinButton = Btn("BallSkinButton", t);
        menu.NewSkinsImage = Img("NewSkinsImage", menu.BallSkinButton.transform);
        menu.SettingsButton = Btn("SettingsButton", t);
        menu.SettingsPanel = Make("SettingsPanel", t, typeof(RectTransform));
        Transform panel = menu.SettingsPanel.transform;
        menu.SoundButton = Btn("SoundButton", panel);
        menu.MusicButton = Btn("MusicButton", panel);
        menu.RestoreButton = Btn("RestoreButton", panel);
        menu.PrivacyButton = Btn("PrivacyButton", panel);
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
        d.Bg = d.GetComponent<Image>();
        d.Title = Txt("Title", t);
        d.NextButton = Btn("NextButton", t);
        d.CrystalsLabel = Txt("CrystalsLabel", t);
        d.LevelCrystals = Txt("LevelCrystals", t);
        d.CrystalRef = Img("CrystalRef", t).gameObject;
        d.ProgressGroup = Make("ProgressGroup", t, typeof(RectTransform));
        Transform group = d.ProgressGroup.transform;
        d.ProgressSlider = Sld("ProgressSlider", group, 0f, 1f);
        d.Knob = Img("Knob", d.ProgressSlider.transform);
        d.Ball1 = Img("Ball1", group);
        d.Ball2 = Img("Ball2", group);
        d.Ball3 = Img("Ball3", group);
        d.Price1 = Txt("Price1", group);
        d.Price2 = Txt("Price2", group);
        d.Price3 = Txt("Price3", group);
        d.Point1 = Img("Point1", group);
        d.Point2 = Img("Point2", group);
        d.Point3 = Img("Point3", group);
        d.NewBallParticles = Particles("NewBallParticles", t);
        d.NewBallParticles2 = Particles("NewBallParticles2", t);
        d.TargetButton = skinsButton;
        return d;
    }

    static StageFailedDialog StageFailed(Transform canvas)
    {
        StageFailedDialog d = Dialog<StageFailedDialog>("StageFailedDialog", canvas);
        Transform t = d.transform;
        d.Bg = d.GetComponent<Image>();
        d.ContinueTextTitle = Txt("ContinueTextTitle", t, "Continue?");
        d.ContinueTimerText = Txt("ContinueTimerText", t);
        d.ContinueButton = Btn("ContinueButton", t);
        d.restartButton = Btn("RestartButton", t);
        d.SnailIcon = Img("SnailIcon", t);
        d.SnailGlow = Img("SnailGlow", t);
        d.SnailTilte = Txt("SnailTitle", t, "Snail bonus");
        d.SnailCounter = Txt("SnailCounter", t);
        return d;
    }

    static BallSkinDialog Skins(Transform canvas)
    {
        BallSkinDialog d = Dialog<BallSkinDialog>("BallSkinDialog", canvas);
        d.CloseButton = Btn("CloseButton", d.transform);
        d.ScrollRect = Make("ScrollRect", d.transform, typeof(ScrollRect)).GetComponent<ScrollRect>();
        d.ContentPanel = (RectTransform)Make("ContentPanel", d.ScrollRect.transform, typeof(RectTransform)).transform;
        d.ItemsContainer = d.ContentPanel.gameObject;
        Button item = Btn("SkinItem", d.ContentPanel);
        BallSkinScrollItem template = item.gameObject.AddComponent<BallSkinScrollItem>();
        template.FrameSprite = Img("FrameSprite", item.transform);
        template.Crystal = Img("Crystal", item.transform);
        template.PriceLabel = Txt("PriceLabel", item.transform);
        template.BallSkinDialog = d;
        d.ItemTemplate = template;
        return d;
    }

    static void BuildWheel()
    {
        Make("Main Camera", null, typeof(Camera)).transform.position = new Vector3(0f, 0f, -5f);
        GameObject wheel = Make("Wheel", null, typeof(Rigidbody), typeof(MeshRenderer));
        wheel.GetComponent<Rigidbody>().useGravity = false;
        MeshRenderer renderer = wheel.GetComponent<MeshRenderer>();
        renderer.material = new Material(Shader.Find("Standard")) { name = "WheelMaterial" };
        ExampleWheelController controller = wheel.AddComponent<ExampleWheelController>();
        controller.acceleration = 10f;
        controller.motionVectorRenderer = renderer;
    }

    // A blank platform: the parts PlatformController looks up by name, one of each marker.
    static GameObject BuildPlatform()
    {
        GameObject root = new GameObject("Platform");
        Part("Platform", root, Vector3.zero, typeof(MeshRenderer), typeof(MeshCollider));
        Part("StartTrigger", root, new Vector3(0f, 0.5f, 0f), typeof(MeshRenderer), typeof(MeshCollider));
        Part("FinishTrigger", root, new Vector3(2.5f, -0.5f, 2.5f), typeof(MeshCollider));
        Part("ShadowPlane", root, new Vector3(0f, -0.05f, 0f), typeof(MeshRenderer));
        Part("ShadowTrigger", root, new Vector3(2.5f, -3f, 2.5f), typeof(MeshCollider));
        Part("FinalParticles", root, new Vector3(2.5f, -0.5f, 2.5f));
        Part("BonusPoint", root, new Vector3(-1.5f, 0.5f, 1f), typeof(MeshRenderer));
        Part("BoxPoint", root, new Vector3(1.5f, 0.5f, -1.5f), typeof(MeshRenderer));
        Part("Dynamic_1", root, new Vector3(0f, 0.3f, -2.5f), typeof(MeshRenderer), typeof(MeshCollider));
        root.AddComponent<PlatformController>();
        return root;
    }

    static void Part(string name, GameObject root, Vector3 position, params Type[] components)
    {
        GameObject go = Make(name, root.transform, components);
        go.transform.localPosition = position;
        MeshCollider collider = go.GetComponent<MeshCollider>();
        if (collider != null && name.EndsWith("Trigger"))
        {
            collider.convex = true;
            collider.isTrigger = true;
        }
    }

    static GameObject Particles(string name, Transform parent)
    {
        GameObject go = Make(name, parent, typeof(ParticleSystem));
        go.SetActive(false);
        return go;
    }

    static GameObject Model(string name, Transform parent)
    {
        GameObject go = Make(name, parent, typeof(MeshRenderer));
        go.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard")) { name = name };
        return go;
    }

    // Scene sounds from Resources/Sfx when present, else a silent stand-in clip of that name.
    static AudioClip Clip(string name)
    {
        AudioClip clip = Resources.Load<AudioClip>("Sfx/" + name);
        if (clip == null)
        {
            clip = UnityEngine.Object.Instantiate(Resources.Load<AudioClip>("Sfx/LevelBg_1"));
            clip.name = name;
        }
        return clip;
    }

    static T Dialog<T>(string name, Transform canvas) where T : MonoBehaviour
    {
        GameObject go = Make(name, canvas, typeof(Image), typeof(T));
        go.SetActive(false);
        return go.GetComponent<T>();
    }

    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    static Image Img(string name, Transform parent)
    {
        return Make(name, parent, typeof(Image)).GetComponent<Image>();
    }

    static Text Txt(string name, Transform parent, string text = "")
    {
        Text t = Make(name, parent, typeof(Text)).GetComponent<Text>();
        t.text = text;
        return t;
    }

    static Button Btn(string name, Transform parent)
    {
        return Make(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
    }

    static Slider Sld(string name, Transform parent, float min, float max)
    {
        Slider s = Make(name, parent, typeof(Slider)).GetComponent<Slider>();
        s.minValue = min;
        s.maxValue = max;
        return s;
    }
}
