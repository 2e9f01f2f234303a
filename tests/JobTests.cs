// One short test a job of ../shared/jobs.md, each driving the game as the start joins it (Boot and
// the typed commands), or the src/ class itself where the start can't reach it (jobs 20 and 21).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

public class JobTests
{
    /// <summary>
    /// Each read looks the objects up again, so after a relaunch or a scene load these give the
    /// current level's objects rather than earlier ones.
    /// </summary>
    static LevelUIController Ui
    {
        get { return Boot.Level.levelUiController; }
    }

    static GameObject Ball
    {
        get { return Boot.Level.ball; }
    }

    // Boots on a new data folder that holds the given main.dat, if any.
    static string Launch(string saved)
    {
        // Each launch gets its own temporary folder, so no save written by an earlier test can be
        // read by this one.
        string dir = Boot.NewDataPath();
        if (saved != null)
        {
            // The save is written before the boot, so the game finds it as an earlier launch's
            // save; passing null boots as a first-time player.
            File.WriteAllText(Path.Combine(dir, "main.dat"), saved);
        }
        return Boot.Start(dir);
    }

    // A player who accepts the policy (if asked), presses Play and lands on the first platform.
    static string Play(string saved = null)
    {
        string output = Launch(saved);
        // The commands run in this order: accept the privacy dialog, press Play, then enter the
        // first platform's start trigger. The boot's output and the commands' output are joined,
        // so a test can search both.
        return output + Boot.Run("click AcceptButton", "click StartButton", "touch StartTrigger");
    }

    // The stage's platforms, in the order they were built.
    static List<PlatformController> Platforms()
    {
        // The result keeps scene-object order, so index 0 is the stage's first platform; objects
        // without a PlatformController are dropped.
        return EngineHost.SceneObjects.Select(go => go.GetComponent<PlatformController>()).Where(p => p != null).ToList();
    }

    static bool Near(Vector3 a, Vector3 b)
    {
        // Positions within 0.01 world units count as equal, which absorbs float error from
        // rotating and moving transforms.
        return Vector3.Distance(a, b) < 0.01f;
    }

    [Fact]
    public void Boot_ReadsTheCataloguesTweensTheLogoAndSwitchesToTheLevelAfterTheFade()
    {
        // The test boots by hand rather than through Boot.Start, so no focus event is sent and
        // time can be advanced in steps to see the splash part-way through.
        EngineHost.Reset();
        Scenes.Register();
        EngineHost.DataPath = Boot.NewDataPath();
        EngineHost.LoadScene("SplashScene");
        string output = Boot.Capture(() => EngineHost.RunSeconds(1f));
        Transform logo = GameObject.Find("Logo").transform;
        // After one second the catalogues are read (81 levels, 11 skins, scheme 3 with an inverse
        // background) and the logo is partway through its tween. At two seconds the tween has
        // ended at 0.9 and the background is mid-fade, and only after a further half second has
        // the level scene replaced the splash.
        Assert.Contains("Levels loaded: 81", output);
        Assert.Contains("Skins loaded: 11", output);
        Assert.True(ColorSchemesManager.GetInstance().GetColorSceheme(3).InverseBg);
        Assert.InRange(logo.localScale.x, 0.81f, 0.89f);
        Boot.Capture(() => EngineHost.RunSeconds(1f));
        Assert.Equal(0.9f, logo.localScale.x, 3);
        Assert.InRange(GameObject.Find("Bg").GetComponent<UnityEngine.UI.Image>().color.a, 0.01f, 0.99f);
        Assert.Null(GameObject.Find("LevelController"));
        Boot.Capture(() => EngineHost.RunSeconds(0.5f));
        Assert.NotNull(GameObject.Find("LevelController"));
        Assert.Null(GameObject.Find("Logo"));
    }

    [Fact]
    public void AppServices_StartOnceReadTheSaveAndReachStoreAdsAnalyticsAndRemoteConfig()
    {
        // For a new player FirstLaunch must be stamped within the last minute, and the price label
        // must show the price that the store reports.
        string output = Boot.Start();
        Assert.InRange(Boot.Data.FirstLaunch, Profile.GetTimestamp() - 60, Profile.GetTimestamp());
        Assert.Equal("$2.99", Ui.IAPPrice.text);
        foreach (string call in new[] { "[Store] Initialize ", "[Facebook] Init", "[AppsFlyer] init", "[Appodeal] initialize", "[GameAnalytics] Initialize" })
        {
            Assert.Contains(call, output);
        }
        Assert.True(Boot.Data.TestEnableApplyNewBall && Boot.Data.TestEnableRestartButtonPause);
        Profile profile = Profile.GetInstance();
        // Loading LevelScene again must not start the services a second time: there is no store
        // call, there is still one AppController, and the Profile is the same instance.
        output = Boot.Capture(() =>
        {
            EngineHost.LoadScene("LevelScene");
            EngineHost.RunFrames(2);
        });
        Assert.DoesNotContain("[Store] Initialize", output);
        Assert.Single(EngineHost.SceneObjects, go => go.GetComponent<AppController>() != null);
        Assert.Same(profile, Profile.GetInstance());

        // A relaunch over a save keeps its FirstLaunch of 1000 rather than stamping a new one, and
        // the UI shows the save's 77 crystals.
        Launch("{\"Crystals\":77,\"FirstLaunch\":1000}");
        Assert.Equal(1000, Boot.Data.FirstLaunch);
        Assert.Equal("77", Ui.labelGems.text);
    }

    [Fact]
    public void LevelStart_BuildsTheStageFromTheProfileColouredAndMovingWithItsDialogsAndEvent()
    {
        // A first boot builds the platforms 1 4 51 45 for level 1 and writes them to main.dat
        // under StageDef; the menu and the privacy dialog open, and the splash dialog is hidden
        // and fully transparent.
        string output = Boot.Start();
        Assert.Contains("ReportEvent Start stage, {level: 1, platforms: 1 4 51 45 }", output);
        Assert.Contains("\"StageDef\"", File.ReadAllText(Path.Combine(Boot.DataPath, "main.dat")));
        Assert.True(Ui.MainMenu.gameObject.activeSelf && Ui.PrivacyDialog.gameObject.activeSelf);
        Assert.False(Ui.SplashDialog.gameObject.activeSelf);
        Assert.Equal(0f, Ui.SplashDialog.GetComponent<UnityEngine.UI.Image>().color.a);

        // A saved StageDef is rebuilt as given and in its own order, with the first platform at
        // its saved angle of 10 degrees and the scheme's platform colour on its mesh.
        output = Launch("{\"StageDef\":{\"LevelNumber\":0,\"platforms\":[{\"PlatformId\":45,\"PlatformAngle\":10},"
            + "{\"PlatformId\":13},{\"PlatformId\":112},{\"PlatformId\":1}]}}");
        Assert.Contains("platforms: 45 13 112 1 ", output);
        List<PlatformController> platforms = Platforms();
        ColorSchemeDefinition scheme = ColorSchemesManager.GetInstance().GetColorSceheme(Boot.Data.CurrentColorScheme);
        Assert.True(scheme.PlatformColor == platforms[0].Platform.GetComponent<MeshRenderer>().material.color);
        Assert.Equal(10f, platforms[0].transform.localEulerAngles.y, 2);
        // The Dynamic_1 part of each of the first three platforms is sampled every 0.25 seconds
        // for 5 seconds. The first must slide on x between about -2 and 0, the second must turn by
        // up to about 90 degrees, and the third by up to about 180.
        Transform[] parts = platforms.Take(3).Select(p => p.transform.Find("Dynamic_1")).ToArray();
        float minX = float.MaxValue, maxX = float.MinValue, turn = 0f, loop = 0f;
        for (int i = 0; i < 20; i++)
        {
            Boot.Run("wait 0.25");
            minX = Math.Min(minX, parts[0].localPosition.x);
            maxX = Math.Max(maxX, parts[0].localPosition.x);
            turn = Math.Max(turn, Quaternion.Angle(Quaternion.identity, parts[1].localRotation));
            loop = Math.Max(loop, Quaternion.Angle(Quaternion.identity, parts[2].localRotation));
        }
        Assert.InRange(minX, -2.05f, -1.9f);
        Assert.InRange(maxX, -0.1f, 0.01f);
        Assert.InRange(turn, 85f, 90.5f);
        Assert.InRange(loop, 170f, 180f);

        // A delay holds back a move on x and a two-way turn on y and z alike.
        GameObject[] delayed = { new GameObject("MoveX"), new GameObject("TurnY"), new GameObject("TurnZ") };
        // At 0.75 seconds none of the three objects has left its rest pose; by 1.5 seconds each of
        // them has.
        platforms[0].InitDynamicMove(delayed[0], "x", 2f, 0.5f, 0f, 1f);
        platforms[0].InitDynamicRotation(delayed[1], "y", 90f, 0.5f, 0f, 1f);
        platforms[0].InitDynamicRotation(delayed[2], "z", 90f, 0.5f, 0f, 1f);
        Boot.Run("wait 0.75");
        Assert.All(delayed, go => Assert.True(go.transform.localPosition == Vector3.zero && go.transform.localRotation == Quaternion.identity));
        Boot.Run("wait 0.75");
        Assert.All(delayed, go => Assert.False(go.transform.localPosition == Vector3.zero && go.transform.localRotation == Quaternion.identity));

        // A platform without a FinalParticles marker goes without the final effects, and no error.
        PlatformController bare = new GameObject("Bare").AddComponent<PlatformController>();
        // No assertion follows: the test fails only if one of these three calls throws.
        bare.PrepareFinalParticles();
        bare.PrepareFinalParticles2();
        bare.PreparePlatformParticles();
    }

    [Fact]
    public void StageRules_BuildALaterStageItsPhysicsAndANewColourScheme()
    {
        // Levels 1 to 30 are marked as last used at level 39, one below the saved CurrentLevel of
        // 40, so the assertions expect four platforms whose Id is above 30 and whose MinLevel is
        // at most 40.
        string recent = string.Join(",", Enumerable.Range(1, 30).Select(id => "{\"Id\":" + id + ",\"LastUseLevel\":39}"));
        Launch("{\"CurrentLevel\":40,\"CurrentColorScheme\":2,\"PreviosColorSchemeStage\":30,\"LevelsStat\":[" + recent + "]}");
        List<LevelDefinition> stage = Boot.Data.StageDef.platforms.Select(p => LevelsManager.GetInstance().GetLevelDefinition(p.PlatformId)).ToList();
        Assert.Equal(4, stage.Count);
        Assert.All(stage, l => Assert.True(l.Id > 30 && l.MinLevel <= 40));
        // The stage must be ordered by difficulty, and no two of its levels may share a non-zero
        // Group. The count of grouped levels must equal the count of distinct groups: groups 3 and
        // 3 would give 2 against 1 and fail.
        Assert.Equal(stage.OrderBy(l => l.Difficulty), stage);
        Assert.Equal(stage.Count(l => l.Group != 0), stage.Where(l => l.Group != 0).Select(l => l.Group).Distinct().Count());
        // At level 40 gravity must be -26 on y and the ball's spin cap 15.6. With the last scheme
        // change saved at stage 30, the game must pick a scheme other than 2 and record 40 as the
        // stage of the change.
        Assert.Equal(-26f, Physics.gravity.y, 3);
        Assert.Equal(15.6f, Ball.GetComponent<Rigidbody>().maxAngularVelocity, 3);
        Assert.NotEqual(2, Boot.Data.CurrentColorScheme);
        Assert.Equal(40, Boot.Data.PreviosColorSchemeStage);
    }

    [Fact]
    public void Privacy_TermsOpensTheAddressAndAcceptIsKept()
    {
        Boot.Start();
        // Opening the terms prints the OpenURL line and reports an event; accepting reports the
        // acceptance, sets PolicyAccepted and hides the dialog.
        string output = Boot.Run("click TermsButton", "click AcceptButton");
        Assert.Contains("OpenURL: https://studio.example/terms-of-service/", output);
        Assert.Contains("ReportEvent Terms clicked", output);
        Assert.Contains("ReportEvent Privacy accepted", output);
        Assert.True(Boot.Data.PolicyAccepted);
        Assert.False(Ui.PrivacyDialog.gameObject.activeSelf);
    }

    [Fact]
    public void Menu_SettingsSoundMusicStoreDialogsAndPlay()
    {
        Boot.Start();
        LevelController level = Boot.Level;
        MenuDialog menu = Ui.MainMenu;
        // The commands open settings, turn sound and music off, and ask the store to restore
        // purchases. After 0.3 seconds the settings panel has slid to y 180, both music sources
        // are stopped, and the top panel is still transparent.
        string output = Boot.Run("click AcceptButton", "click SettingsButton", "click SoundButton", "click MusicButton", "click RestoreButton", "wait 0.3");
        Assert.Equal(180f, ((RectTransform)menu.SettingsPanel.transform).anchoredPosition.y, 3);
        Assert.False(Boot.Data.Sound || Boot.Data.Music);
        Assert.False(level.MusicMenuBg.isPlaying || level.MusicLevelBg.isPlaying);
        Assert.Contains("[Store] InitiatePurchase ", output);
        Assert.Equal(0f, Ui.TopPanel.color.a, 3);
        // Turning music back on while the menu is up resumes the menu track.
        Boot.Run("click MusicButton");
        Assert.True(Boot.Data.Music && level.MusicMenuBg.isPlaying);
        Boot.Run("click RemoveAdButton");
        Assert.True(Ui.PurchaseDialog.gameObject.activeSelf);
        Boot.Run("click CloseButton", "click PrivacyButton");
        Assert.True(Ui.PrivacyDialog.gameObject.activeSelf);
        // Each dialog opened from the menu is closed with CloseButton before the next one is
        // opened; the waits give the skin dialog time to open and to close.
        Boot.Run("click CloseButton", "click BallSkinButton", "wait 0.5");
        Assert.True(Ui.BallSkinDialog.gameObject.activeSelf);
        // 1.1 seconds after Play the menu is gone, and the ball is no longer kinematic, so physics
        // moves it. The top panel is opaque and the tutorial line shows, and the save marks it as
        // shown.
        Boot.Run("click CloseButton", "wait 0.5", "click StartButton", "wait 1.1");
        Assert.False(menu.gameObject.activeSelf);
        Assert.False(Ball.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(1f, Ui.TopPanel.color.a, 3);
        Assert.True(Ui.TutorialString.gameObject.activeSelf && Boot.Data.TutorialShowed);
    }

    [Fact]
    public void Tilting_ADragTiltsThePlatformAroundTheBallWithinLimitsAndTheCameraFollows()
    {
        // The platform's parent is the object that tilts. The ball's position in the parent's
        // frame is noted so the test can check later that the tilt pivots around the ball.
        Play();
        Transform platform = Platforms()[0].transform.parent;
        Vector3 underBall = platform.InverseTransformPoint(Ball.transform.position);
        // A 100 pixel drag on x tilts the platform 5 degrees about z, in the negative direction.
        // At that rate the 2000 pixel drags would reach 100 degrees, so ending at 35 degrees on x
        // and -35 on z shows the limits hold.
        Boot.Run("drag 100 0");
        Assert.True(Quaternion.Angle(Quaternion.AngleAxis(-5f, Vector3.forward), platform.rotation) < 0.05f);
        Boot.Run("drag 2000 0", "drag 0 2000", "wait 1");
        Quaternion limit = Quaternion.AngleAxis(35f, Vector3.right) * Quaternion.AngleAxis(-35f, Vector3.forward);
        Assert.True(Quaternion.Angle(limit, platform.rotation) < 0.05f);
        Assert.True(Near(underBall, platform.InverseTransformPoint(Ball.transform.position)));
        Assert.False(Ui.TutorialString.gameObject.activeSelf);
        // The ball is moved away by hand. After 8.5 seconds the main camera must have followed it
        // to a distance of 7 units, and the tutorial line, which the drags hid, must return only
        // between 8.5 and 9.1 seconds.
        Ball.transform.position = new Vector3(2f, -3f, 1f);
        Boot.Run("wait 8.5");
        Assert.Equal(7f, Vector3.Distance(Camera.main.transform.position, Ball.transform.position), 2);
        Assert.False(Ui.TutorialString.gameObject.activeSelf);
        Boot.Run("wait 0.6");
        Assert.True(Ui.TutorialString.gameObject.activeSelf);
    }

    [Fact]
    public void Platforms_LandingFinishingAndTheShadowPlaceThePlatformsAndFollowTheLabels()
    {
        // Landing on the first platform plays its sound, turns on the ball's trail and starts the
        // splash particles on that platform.
        string output = Play();
        List<PlatformController> platforms = Platforms();
        Assert.Contains("LeanAudio.play: BallOnPlatform", output);
        Assert.True(Ball.GetComponent<TrailRenderer>().enabled);
        Assert.True(platforms[0].transform.Find("WaterSplash(Clone)").GetComponent<ParticleSystem>().isPlaying);
        // Finishing with the ball at (2, -1, 3) activates the next platform and places it 15 units
        // lower under the ball, at (2, -16, 3), at scale 0.01.
        Ball.transform.position = new Vector3(2f, -1f, 3f);
        Boot.Run("touch FinishTrigger");
        Transform next = platforms[1].transform.parent;
        Assert.True(platforms[1].gameObject.activeSelf);
        Assert.True(Near(new Vector3(2f, -16f, 3f), next.position));
        Assert.Equal(0.01f, next.localScale.x, 3);
        Ball.transform.position = new Vector3(-1f, -4f, 1f);
        // The shadow trigger moves the next platform under the ball's new x and z, to (-1, -16,
        // 1), keeping its y. By 1.6 seconds it has grown to full scale, and the label and slider
        // show one of four platforms done: 2/4 and 0.25.
        Boot.Run("touch ShadowTrigger", "wait 1.6");
        Assert.True(Near(new Vector3(-1f, -16f, 1f), next.position));
        Assert.Equal(1f, next.localScale.x, 3);
        Assert.StartsWith("2/4 ", Ui.labelLevel.text);
        Assert.Equal(0.25f, Ui.levelSlider.value, 3);
        // Entering the new platform's start trigger hides the first platform.
        Boot.Run("touch StartTrigger");
        Assert.False(platforms[0].gameObject.activeSelf);
    }

    [Fact]
    public void Crystals_APickupCountsPopsTheLabelBadgesANewSkinAndTheGemGoes()
    {
        // The save starts with 9 crystals and the policy already accepted. The gem must turn by
        // more than 30 degrees in half a second.
        Play("{\"Crystals\":9,\"PolicyAccepted\":true}");
        GameObject gem = GameObject.Find("Bonus");
        Quaternion spin = gem.transform.rotation;
        Boot.Run("wait 0.5");
        Assert.True(Quaternion.Angle(spin, gem.transform.rotation) > 30f);
        // The pickup raises the count to 10, with one crystal in this stage. The label pops above
        // scale 2.2 while the gem shrinks below 0.9.
        string output = Boot.Run("touch Bonus", "wait 0.2");
        Assert.Contains("LeanAudio.play: Crystal", output);
        Assert.Equal(10, Boot.Data.Crystals);
        Assert.Equal(1, Boot.Level.GetCrystalsInStage());
        Assert.Equal("10", Ui.labelGems.text);
        Assert.True(Ui.labelGems.transform.localScale.x > 2.2f);
        Assert.True(gem.transform.localScale.x < 0.9f);
        Boot.Run("wait 1", "click PauseButton");
        // The check uses == rather than Assert.Null, because a destroyed engine object is not a
        // null reference. By this point the label has settled at scale 2, and both the save and
        // the menu show the new-skin badge.
        Assert.True(gem == null);
        Assert.Equal(2f, Ui.labelGems.transform.localScale.x, 3);
        Assert.True(Boot.Data.HasNewBallSkins && Ui.MainMenu.NewSkinsImage.gameObject.activeSelf);
    }

    [Fact]
    public void StageComplete_CountsTheLevelFliesCrystalsRevealsTheSkinAndNextBuildsTheStage()
    {
        // The save holds level 1, 9 crystals and 3 launches. One gem is picked up, then three
        // finish-and-start cycles and a fourth finish complete the four-platform stage.
        Play("{\"CurrentLevel\":1,\"Crystals\":9,\"Launches\":3,\"PolicyAccepted\":true}");
        Boot.Run("touch Bonus");
        for (int i = 0; i < 3; i++)
        {
            Boot.Run("touch FinishTrigger", "touch StartTrigger");
        }
        string output = Boot.Run("touch FinishTrigger");
        StageCompleteDialog dialog = Ui.StageCompleteScreen;
        // Completion reports the stage, raises CurrentLevel to 2 and opens the dialog titled Stage
        // 2. Its crystal label starts at 9 and counts to 10 by 1.5 seconds, and by 3 seconds skin
        // 2 is selected and its preview sprite is shown.
        Assert.Equal(2, Boot.Data.CurrentLevel);
        Assert.Contains("ReportEvent Stage completed, {level: 1}", output);
        Assert.Contains("[Facebook] LogAppEvent fb_mobile_level_achieved", output);
        Assert.True(dialog.gameObject.activeSelf);
        Assert.Equal("Stage 2", dialog.Title.text);
        Assert.Equal("9", dialog.CrystalsLabel.text);
        Boot.Run("wait 1.5");
        Assert.Equal("10", dialog.CrystalsLabel.text);
        Boot.Run("wait 1.5");
        Assert.Equal(2, Boot.Data.CurrentBallSkin);
        Assert.Equal("Ball_Red_prev", dialog.Ball2.sprite.name);
        // Next shows an interstitial and the splash for Stage 3. A second later the new stage
        // starts with the event's level 3 and the platforms 60 10 8 112, while
        // StageDef.LevelNumber is 2.
        output = Boot.Run("click NextButton", "wait 0.2");
        Assert.Contains("[Appodeal] show INTERSTITIAL, showing INTERSTITIAL", output);
        Assert.True(Ui.SplashDialog.gameObject.activeSelf);
        Assert.Equal("Stage 3", Ui.SplashDialog.SplashTitle.text);
        output = Boot.Run("wait 1");
        Assert.Contains("ReportEvent Start stage, {level: 3, platforms: 60 10 8 112 }", output);
        Assert.Equal(2, Boot.Data.StageDef.LevelNumber);
    }

    [Fact]
    public void StageFailed_CountsDownContinuesWithAVideoAndRestarts()
    {
        Play();
        StageFailedDialog dialog = Ui.StageFailedScreen;
        // Falling onto BottomPlane plays the fall sound and reports the failed platform. After
        // 2.05 seconds the fail dialog shows with its continue countdown at 8.
        string output = Boot.Run("touch BottomPlane", "wait 2.05");
        Assert.Contains("LeanAudio.play: BallFalling", output);
        Assert.Contains("ReportEvent Platform failed, {platform: 1, order: 0}", output);
        Assert.True(dialog.gameObject.activeSelf);
        Assert.Equal("8", dialog.ContinueTimerText.text);
        // The ball is moved far off so the test can see that Continue puts it back one unit above
        // the first platform; Continue also hides the dialog and counts one video shown.
        Ball.transform.position = new Vector3(3f, -20f, 0f);
        output = Boot.Run("click ContinueButton", "wait 0.2");
        Assert.Contains("ReportEvent Continue, {", output);
        Assert.False(dialog.gameObject.activeSelf);
        Assert.Equal(1, Boot.Data.VideosShown);
        Assert.True(Near(Platforms()[0].transform.position + Vector3.up, Ball.transform.position));
        // This is a second fall. Restart is clicked 1.1 seconds later, and it puts the ball at (0,
        // 1, 0) and the label back to 1/4.
        output = Boot.Run("touch StartTrigger", "touch BottomPlane", "wait 1.1");
        Ball.transform.position = new Vector3(3f, -20f, 0f);
        output = Boot.Run("click RestartButton");
        Assert.Contains("ReportEvent Restart, {", output);
        Assert.False(dialog.gameObject.activeSelf);
        Assert.True(Near(new Vector3(0f, 1f, 0f), Ball.transform.position));
        Assert.StartsWith("1/4 ", Ui.labelLevel.text);
    }

    [Fact]
    public void SnailBonus_ThreeContinuesFlyTheSnailShowSpikesAndSlowTheBall()
    {
        // The loop runs for i = 1 and 2, so the first two fall-and-continue cycles must show 1/3
        // and then 2/3.
        Play();
        for (int i = 1; i < 3; i++)
        {
            Boot.Run("touch BottomPlane", "click ContinueButton", "wait 0.6");
            Assert.Equal(i + "/3", Ui.SnailCurrent.text);
            Boot.Run("touch StartTrigger");
        }
        // The third continue resets the counter to 0 in both the save and the label. By 1.5
        // seconds it has shown the spikes and the snail particles and raised the ball's angular
        // drag to 15.
        Boot.Run("touch BottomPlane", "click ContinueButton", "wait 1.5");
        Assert.Equal(0, Boot.Data.SnailBonusCounter);
        Assert.Equal("0/3", Ui.SnailCurrent.text);
        Assert.True(Ball.GetComponent<BallController>().SpikesModel.activeSelf && Ui.SnailParticles2.activeSelf);
        Assert.Equal(15f, Ball.GetComponent<Rigidbody>().angularDrag);
    }

    [Fact]
    public void BallSkins_ListedCheapestFirstAvailableByRuleSelectedAndKept()
    {
        // The save holds 60 crystals with the policy accepted. Opening the skins dialog makes the
        // ball kinematic, so it stays frozen while the dialog is up.
        Play("{\"Crystals\":60,\"PolicyAccepted\":true}");
        Boot.Run("click BallSkinsButton", "wait 0.1");
        Assert.True(Ui.BallSkinDialog.gameObject.activeSelf && Ball.GetComponent<Rigidbody>().isKinematic);
        List<BallSkinScrollItem> items = new List<BallSkinScrollItem>();
        // Iterating a Transform walks its direct children, and only the cloned skin items are
        // kept. There must be eleven of them in price order, and the active ones must be the seven
        // uids listed.
        foreach (Transform t in Ui.BallSkinDialog.ContentPanel)
        {
            if (t.name == "SkinItem(Clone)")
            {
                items.Add(t.GetComponent<BallSkinScrollItem>());
            }
        }
        Assert.Equal(11, items.Count);
        Assert.Equal(items.Select(i => i.Price).OrderBy(p => p), items.Select(i => i.Price));
        List<BallSkinScrollItem> shown = items.Where(i => i.gameObject.activeSelf).ToList();
        Assert.Equal(new[] { 1, 2, 3, 4, 8, 9, 48 }, shown.Select(i => i.Uid).OrderBy(u => u));
        // The item number is the position of uid 4 among the shown items, counted from 1.
        // Selecting it saves skin 4, gives the ball model a _Metallic of 0.2 and shows that item's
        // frame.
        Boot.Run("click SkinItem " + (shown.FindIndex(i => i.Uid == 4) + 1));
        Assert.Equal(4, Boot.Data.CurrentBallSkin);
        Assert.Equal(0.2f, Ball.GetComponent<BallController>().BallModel.GetComponent<MeshRenderer>().material.GetFloat("_Metallic"), 3);
        Assert.True(shown.Single(i => i.Uid == 4).FrameSprite.gameObject.activeSelf);
        // Clicking item 1 opens the purchase dialog, reported with the BallSkin source, instead of
        // selecting the item, so the current skin stays 4.
        string output = Boot.Run("click SkinItem 1");
        Assert.True(Ui.PurchaseDialog.gameObject.activeSelf);
        Assert.Contains("ReportEvent ShowPurchase, {source: BallSkin", output);
        Assert.Equal(4, Boot.Data.CurrentBallSkin);
        // Closing hides the skin dialog and unfreezes the ball.
        Boot.Run("click CloseButton", "wait 0.3");
        Assert.False(Ui.BallSkinDialog.gameObject.activeSelf || Ball.GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public void RemoveAds_ShowsTheStorePriceAndAnUnpaidBuyBringsTheButtonBack()
    {
        Boot.Start();
        Boot.Run("click AcceptButton", "click RemoveAdButton");
        PurchaseDialog dialog = Ui.PurchaseDialog;
        Assert.True(dialog.gameObject.activeSelf);
        // The dialog shows the store's price. The unpaid answer disables the accept button at
        // once; within 0.1 seconds the button is enabled again, the dialog is still open and
        // NoAdBought is still false.
        Assert.Equal("$2.99", dialog.PriceLabel.text);
        string output = Boot.Run("click AcceptButton");
        Assert.Contains("answers unpaid", output);
        Assert.False(dialog.AcceptButton.interactable);
        Boot.Run("wait 0.1");
        Assert.True(dialog.AcceptButton.interactable && dialog.gameObject.activeSelf);
        Assert.False(Boot.Data.NoAdBought);
    }

    [Fact]
    public void WelcomeGift_TimerRemindCountdownClaimAndSkin()
    {
        Play();
        // Touching RewardBox starts the timer now and opens the dialog with the ball frozen. The
        // pattern accepts either 24h 0m 0s or any time in the first minute below it, since a
        // second may pass before the check.
        Boot.Run("touch RewardBox", "wait 0.1");
        Assert.InRange(Boot.Data.RewardStartTime, Profile.GetTimestamp() - 5, Profile.GetTimestamp());
        Assert.True(Ui.RewardDialog.gameObject.activeSelf && Ball.GetComponent<Rigidbody>().isKinematic);
        Assert.Matches("^(24h 0m 0s|23h 59m [0-9]+s)$", Ui.RewardDialog.TimerLabel.text);
        // Remind reports the event, grants permission, closes the dialog, unfreezes the ball and
        // shows the icon with a countdown in the 24:00:00 form.
        string output = Boot.Run("click RemindButton", "wait 0.1");
        Assert.Contains("ReportEvent RewardPermission", output);
        Assert.True(Boot.Data.RewardPermissionReceived);
        Assert.False(Ui.RewardDialog.gameObject.activeSelf || Ball.GetComponent<Rigidbody>().isKinematic);
        Assert.True(Ui.RewardIcon.gameObject.activeSelf);
        Assert.Matches("^(24:00:00|23:59:[0-9]{2})$", Ui.RewardTimerLabel.text);
        // Moving the start time back to one second beyond Profile.RewardTime makes the reward due,
        // so the label reads CLAIM and the particles show.
        Boot.Data.RewardStartTime = Profile.GetTimestamp() - Profile.RewardTime - 1;
        Boot.Run("wait 0.1");
        Assert.Equal("CLAIM", Ui.RewardTimerLabel.text);
        Assert.True(Ui.RewardParticles.activeSelf);
        // Claiming reports the event, marks the reward received, selects skin 86 and opens the
        // skin dialog.
        output = Boot.Run("click RewardIcon", "wait 2");
        Assert.Contains("ReportEvent Reward collected", output);
        Assert.True(Boot.Data.RewardReceived);
        Assert.Equal(86, Boot.Data.CurrentBallSkin);
        Assert.True(Ui.BallSkinDialog.gameObject.activeSelf);
    }

    [Fact]
    public void FocusAndPause_SaveReportFlushRescheduleCountTheLaunchAndResumeAds()
    {
        Boot.Start();
        // The values are set on the live save before focus is lost, so both the file written to
        // disk and the profile report must carry 42 crystals. The pending reward, started an hour
        // ago with permission given, leads the game to clear old notifications and send a new one.
        Boot.Data.Crystals = 42;
        Boot.Data.RewardPermissionReceived = true;
        Boot.Data.RewardStartTime = Profile.GetTimestamp() - 3600;
        string output = Boot.Run("focus off");
        Assert.Equal(42, JsonUtility.FromJson<SaveData>(File.ReadAllText(Path.Combine(Boot.DataPath, "main.dat"))).Crystals);
        Assert.Contains("[AppMetrica] ReportUserProfile Videos=0, Interstitial=0, NoAds=False, Crystals=42", output);
        Assert.Contains("[AppMetrica] SendEventsBuffer", output);
        Assert.Contains("[LocalNotification] ClearNotifications", output);
        Assert.Contains("[LocalNotification] SendNotification 2, ", output);
        int launches = Boot.Data.Launches;
        // Regaining focus counts one more launch and resumes ads, and pausing reports zero losses
        // and zero wins for the session.
        output = Boot.Run("focus on");
        Assert.Equal(launches + 1, Boot.Data.Launches);
        Assert.Contains("[Appodeal] onResume", output);
        Assert.Contains("[AppMetrica] ReportEvent OnPause, {losesInSession: 0, winsInSession: 0}", Boot.Run("pause on"));
    }

    [Fact]
    public void Music_CrossfadesMenuAndLevelAndTakesTheNextTrackBeforeTheEnd()
    {
        Boot.Start();
        AudioSource menu = Boot.Level.MusicMenuBg;
        AudioSource music = Boot.Level.MusicLevelBg;
        // At the menu both tracks play, the menu track at full volume and the level track at 0.
        // 1.1 seconds after Play the menu track has stopped and the level track is at full volume.
        Assert.True(menu.isPlaying && music.isPlaying);
        Assert.Equal(1f, menu.volume, 3);
        Assert.Equal(0f, music.volume, 3);
        Boot.Run("click AcceptButton", "click StartButton", "wait 1.1");
        Assert.False(menu.isPlaying);
        Assert.Equal(1f, music.volume, 3);
        Assert.Matches("^LevelBg_[123]$", music.clip.name);
        // left is the time until half a second before the clip ends. For example, with a 60 second
        // clip at time 10, left is 49.5: waiting 49.4 seconds must not switch tracks, and 0.2
        // seconds more must start a random LevelBg track from near its beginning. The wait is
        // formatted with the invariant culture so the command always gets a dot as its decimal
        // point.
        float left = music.clip.length - 0.5f - music.time;
        Assert.DoesNotContain("Play random music", Boot.Run("wait " + (left - 0.1f).ToString(CultureInfo.InvariantCulture)));
        Assert.Contains("Play random music", Boot.Run("wait 0.2"));
        Assert.True(music.isPlaying && music.time < 0.2f);
        Assert.Matches("^LevelBg_[123]$", music.clip.name);
    }

    [Fact]
    public void DebugKeys_SkipSnailScreenshotAndWin()
    {
        Play();
        // F7 moves play to the second platform, and F6 starts the snail, with the spikes shown by
        // 0.6 seconds.
        Boot.Run("key F7");
        Assert.StartsWith("2/4 ", Ui.labelLevel.text);
        Assert.True(Platforms()[1].gameObject.activeSelf);
        Boot.Run("key F6");
        Assert.True(Boot.Level.SnailParticles.activeSelf);
        Boot.Run("wait 0.6");
        Assert.True(Ball.GetComponent<BallController>().SpikesModel.activeSelf);
        Boot.Run("key F9");
        // F9 must write exactly one screen_*.png into the data folder, and its first four bytes
        // must match the first four that EncodeToPNG writes.
        string shot = Assert.Single(Directory.GetFiles(Boot.DataPath, "screen_*.png"));
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(shot).Take(4));
        // F8 opens the stage-complete dialog showing +20 crystals, while CurrentLevel stays 1.
        Boot.Run("key F8");
        Assert.True(Ui.StageCompleteScreen.gameObject.activeSelf);
        Assert.Equal("+20", Ui.StageCompleteScreen.LevelCrystals.text);
        Assert.Equal(1, Boot.Data.CurrentLevel);
    }

    [Fact]
    public void Interstitials_TheThirdRestartShowsALoadedOneAndClosingCountsIt()
    {
        // The save holds 2 launches. Each cycle falls, waits for the fail dialog, restarts and
        // lands again; the first two restarts show no interstitial, and the third shows one, which
        // closes and is counted.
        Play("{\"Launches\":2,\"PolicyAccepted\":true}");
        string[] restart = { "touch BottomPlane", "wait 1.1", "click RestartButton", "wait 0.1", "touch StartTrigger" };
        string output = Boot.Run(restart) + Boot.Run(restart);
        Assert.DoesNotContain("[Appodeal] show", output);
        output = Boot.Run(restart);
        Assert.Contains("[Appodeal] show INTERSTITIAL, showing INTERSTITIAL", output);
        Assert.Contains("Interstitial closed", output);
        Assert.Equal(1, Boot.Data.InterstitialsShown);
    }

    [Fact]
    public void MaterialCache_OneNamedMaterialPerShaderUnknownThrowsAndDisposeDestroys()
    {
        MaterialFactory factory = new MaterialFactory();
        // Materials are cached one per shader name and named after it. The missing name is outside
        // the stub Shader's list, so Find gives null and Get throws. Dispose destroys the cached
        // materials, so the next Get builds a new one.
        Material bloom = factory.Get("Hidden/Post FX/Bloom");
        Assert.Equal("PostFX - Bloom", bloom.name);
        Assert.Same(bloom, factory.Get("Hidden/Post FX/Bloom"));
        Assert.NotSame(bloom, factory.Get("Hidden/Post FX/Uber Shader"));
        Assert.Throws<ArgumentException>(() => factory.Get("Hidden/Post FX/Missing"));
        factory.Dispose();
        Assert.True(bloom == null);
        Assert.NotSame(bloom, factory.Get("Hidden/Post FX/Bloom"));
    }

    [Fact]
    public void AudioFeed_FillsBuffersFromThePositionAndSetPositionMovesIt()
    {
        LeanAudioStream stream = new LeanAudioStream(new[] { 1f, 2f, 3f, 4f, 5f });
        float[] buffer = new float[2];
        // Each read continues from where the last stopped, giving 1,2 and then 3,4. Setting the
        // position to 1 makes the next read start at the second sample and give 2,3.
        stream.OnAudioRead(buffer);
        Assert.Equal(new[] { 1f, 2f }, buffer);
        stream.OnAudioRead(buffer);
        Assert.Equal(new[] { 3f, 4f }, buffer);
        stream.OnAudioSetPosition(1);
        stream.OnAudioRead(buffer);
        Assert.Equal(new[] { 2f, 3f }, buffer);
    }

    [Fact]
    public void Wheel_ArrowKeysSpinTheWheelAndTheMotionAmountFollowsWithinItsLimit()
    {
        // The Wheel scene is loaded on its own, without the splash or a save folder.
        EngineHost.Reset();
        Scenes.Register();
        EngineHost.LoadScene("Wheel");
        GameObject wheel = GameObject.Find("Wheel");
        Material material = wheel.GetComponent<MeshRenderer>().material;
        // Holding Up for 1 second gives an angular velocity of -10 on x and a motion amount of
        // 0.1. A further 3 seconds reach 0.25, and 6 seconds of Down bring it to -0.2.
        Boot.Run("hold UpArrow 1");
        Assert.Equal(-10f, wheel.GetComponent<Rigidbody>().angularVelocity.x, 2);
        Assert.Equal(0.1f, material.GetFloat("_MotionAmount"), 3);
        Boot.Run("hold UpArrow 3");
        Assert.Equal(0.25f, material.GetFloat("_MotionAmount"), 3);
        Boot.Run("hold DownArrow 6");
        Assert.Equal(-0.2f, material.GetFloat("_MotionAmount"), 2);
    }
}
