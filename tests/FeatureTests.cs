using System;
using System.Linq;
using FairyGUI;
using UnityEngine;
using Xunit;

/// <summary>What the game does, each through scene "GameStart" as the start builds it.</summary>
public class FeatureTests : GameTest
{
    [Fact]
    public void StartFadesTheLogoBuildsTheMainWindowAndOpensTheHelpOnTheFirstStart()
    {
        // Records are stored as a name, a colon and a score. The Simple score 1234 is in
        // hundredths of a second, so the button shows 00:00:12.34, while the Rage score 57 shows
        // as it is.
        PlayerPrefs.SetString("saolei1_Simple", ":1234");
        PlayerPrefs.SetString("saolei1_Rage", "me:57");
        Program.Boot();
        // Half a second into the logo's fade its alpha is mid-way; two seconds later the logo
        // object is gone and the main window is the root's first child.
        Program.Wait(0.5f);
        Assert.InRange(Find("n1").alpha, 0.3f, 0.7f);
        Program.Wait(2);

        Assert.Null(Program.FindOrNull("logo"));
        Assert.Equal("主界面", GRoot.inst.GetChildAt(0).name);
        Assert.Equal("00:00:12.34", Find("btnSimple/txtTime").text);
        // A record on Simple unlocks Middle; Hard stays locked because Middle has no record.
        Assert.False(Find("btnMiddle/imageLock").visible);
        Assert.True(Find("btnHard/imageLock").visible);
        Assert.Equal("57", Find("btnRage/txtScore").text);
        Assert.True(Shown("帮助窗口"));
        Assert.Contains("ad: banner Banner shown", Printed);
        // The channel is the bundle identifier's last segment, which is official by default.
        Assert.Contains("analytics: session started YOUR_TALKINGDATA_APP_ID official", Printed);
        Assert.Contains("analytics: account name " + PlayerPrefs.GetString("accountkey"), Printed);
    }

    [Fact]
    public void HelpFollowsItsListsPageAndCloses()
    {
        Start(firstStart: true);
        // Dragging the help list 600 to the left turns it to page 1, and dragging back to the
        // right returns it to page 0; the help window's page follows.
        Do("drag list -600 0");
        Assert.Equal(1, Page("帮助窗口"));
        Do("drag list 600 0");
        Assert.Equal(0, Page("帮助窗口"));
        Do("tap 帮助窗口/btnOk");
        Assert.False(Shown("帮助窗口"));

        Do("tap btnHelp");
        Assert.True(Shown("帮助窗口"));
    }

    [Fact]
    public void LeaderboardSignsInAndShowsOnIPhoneOnly()
    {
        // On the default platform, Android, the leaderboard button is hidden. After a reset, an
        // iPhone start shows it, and a tap signs in just before the board is shown.
        Start();
        Assert.False(Shown("btnRank"));

        EngineLoop.Reset();
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", "IPhonePlayer");
        Start();
        Do("tap btnRank");
        Assert.Contains("leaderboard: signed in\nleaderboard: shown", Printed.Replace("\r", ""));
    }

    [Theory]
    [InlineData("official", "url: http://www.example-studio.example/games.php")]
    [InlineData("google", "url: https://play.google.com/store/apps/developer?id=Example+Studio")]
    [InlineData("ios", "url: https://itunes.apple.com/cn/developer/example-studio/id000000000")]
    public void MoreGamesOpensTheStorePageOfTheChannel(string channel, string line)
    {
        // Each channel suffix picks its own store page; the URL is printed only after the jump
        // window's OK, which also closes that window.
        Environment.SetEnvironmentVariable("UNITY_BUNDLE_IDENTIFIER", "com.example.saolei." + channel);
        Start();
        Do("tap btnMoreGame", "tap 跳转窗口/btnOk");
        Assert.Contains(line, Printed);
        Assert.False(Shown("跳转窗口"));
    }

    [Fact]
    public void LanguageSwitchReloadsTheSceneWithTheOtherTexts()
    {
        Start();
        Assert.Equal("Simple", Find("btnSimple").text);
        Assert.Equal(0, Page("btnLan"));

        Do("tap btnLan");
        // The switch reloads the scene. After 2.5 s the Chinese texts show, the choice is kept as
        // "_zh" under "lan", and the old window is no longer on the root.
        Program.Wait(2.5f);
        Assert.Equal("初级", Find("btnSimple").text);
        Assert.Equal(1, Page("btnLan"));
        Assert.Equal("_zh", PlayerPrefs.GetString("lan"));
        Assert.Single(GRoot.inst.children);
    }

    [Fact]
    public void SoundButtonTogglesSoundsAndMusic()
    {
        Start();
        // Page 1 of btnSound means sound on; one tap turns it off, stores 0 under "sound" and
        // disables the stage camera's AudioSource.
        Assert.Equal(1, Page("btnSound"));
        Do("tap btnSound");
        Assert.Equal(0, Page("btnSound"));
        Assert.Equal(0, PlayerPrefs.GetInt("sound"));
        Assert.False(GameObject.Find("Stage Camera").GetComponent<AudioSource>().enabled);

        // Output is compared from here on: while sound is off the help taps print nothing, and
        // turning sound back on prints only the music line.
        string before = Printed;
        Do("tap btnHelp", "tap 帮助窗口/btnOk", "tap btnSound");
        Assert.Equal(1, Page("btnSound"));
        Assert.Equal("audio: music\n", Printed.Substring(before.Length).Replace("\r", ""));
    }

    [Fact]
    public void ClassicGameOpensCellsWithFloodFillAndRunsTheTimerFromTheFirstTap()
    {
        Start();
        // With no Simple record Middle is locked, so tapping it opens the lock tip.
        Do("tap btnMiddle");
        Assert.True(Shown("锁按键提示窗口"));
        Do("tap 锁按键提示窗口/btnOk");

        GObject[] cells = Play("btnSimple");
        // The Simple board has 81 cells and 10 mines, and the clock stays empty until the first
        // tap, even after a second has passed.
        Assert.Equal(81, cells.Length);
        Assert.Equal(10, cells.Count(c => Of(c).IsMine));
        Assert.Equal("10", Find("mineLeft").text);
        Program.Wait(1);
        Assert.Equal("", Find("timeUsed").text);

        // A cell with no neighbouring mines shows ground and floods open further cells.
        GObject zero = cells.First(c => !Of(c).IsMine && Of(c).ContactMines == 0);
        Program.Tap(zero);
        Assert.Equal(Element.GroundURL, Url(zero));
        Assert.True(cells.Count(c => Of(c).IsDisplayed) > 1);
        // The running clock shows whole seconds, so 2.1 s after the first tap it reads 00:00:02.
        Program.Wait(2.1f);
        Assert.Equal("00:00:02", Find("timeUsed").text);
        // Each cell the game has flagged lowers the mine count by one: with 3 flagged it reads 7.
        int flagged = cells.Count(c => Url(c) == Element.SafeWithFlagURL);
        Assert.Equal((10 - flagged).ToString(), Find("mineLeft").text);
    }

    [Fact]
    public void ClassicWinShowsTheMinesAndKeepsTheRecord()
    {
        Start();
        GObject[] cells = WinSimple();

        // A win shows every mine and opens the success window on page 1 with a time just over a
        // second. The score is stored and reported under an empty name.
        Assert.All(cells.Where(c => Of(c).IsMine), c => Assert.Equal(Element.DisplayedMineURL, Url(c)));
        Assert.Equal(1, Page("经典成功窗口"));
        Assert.StartsWith("00:00:01.", Find("经典成功窗口/n4").text);
        int score = GameStart.Instance.RankOfPlayers["saolei1_Simple"].Score;
        Assert.Equal(":" + score, PlayerPrefs.GetString("saolei1_Simple"));
        Assert.Contains("leaderboard: saolei1_Simple " + score, Printed);

        // Back home, the new Simple record unlocks Middle.
        Do("tap btnGoHome");
        Assert.False(Find("btnMiddle/imageLock").visible);
    }

    [Fact]
    public void ClassicLossOffersAnAdOnceThenTheLostWindowAndANewBoard()
    {
        Start();
        GObject[] cells = Play("btnSimple");
        // Tapping a mine shows the explosion, and a second later the ad offer is up. Watching the
        // ad closes the offer and covers the mine again, so play goes on.
        GObject mine = Mine(cells);
        Program.Tap(mine);
        Assert.Equal(Element.ExplosionURL, Url(mine));
        Program.Wait(1);
        Do("tap btnAd");
        Program.Wait(0.1f);
        Assert.False(Shown("经典看广告窗口"));
        Assert.Equal(Element.CoverURL, Url(mine));

        // The offer comes once per board: the next mine leads straight to the lost window, and
        // Again covers every cell.
        Program.Tap(mine);
        Program.Wait(1);
        Assert.True(Shown("经典失败窗口"));
        Do("tap btnAgain");
        Assert.All(cells, c => Assert.Equal(Element.CoverURL, Url(c)));

        // After the next loss, a tapped ad cannot load and shows its own window; the lost window's
        // Home then leaves the main window as the root's only child.
        Program.Tap(Mine(cells));
        Program.Wait(1);
        Do("tap btnAd");
        Do("tap 无法加载广告窗口/btnOk");
        Do("tap 经典失败窗口/btnHome");
        Assert.Equal("主界面", GRoot.inst.GetChildAt(0).name);
        Assert.Single(GRoot.inst.children);
    }

    [Fact]
    public void PauseStopsBothModesUntilGoAndGoesHome()
    {
        Start();
        GObject[] cells = Play("btnSimple");
        Program.Tap(cells.First(c => !Of(c).IsMine));
        // A short wait lets the clock start. Pause swaps the banner for a medium rectangle, and
        // the clock holds at zero until Go; 1.1 s after Go it reads 00:00:01.
        Program.Wait(0.05f);
        Do("tap btnPause");
        Assert.Contains("ad: banners removed\nad: banner MediumRectangle shown", Printed.Replace("\r", ""));
        Program.Wait(2);
        Assert.Equal("00:00:00", Find("timeUsed").text);
        Do("tap btnGo");
        Program.Wait(1.1f);
        Assert.Equal("00:00:01", Find("timeUsed").text);

        // In Rage mode a pause freezes the falling board's y.
        Do("tap btnPause", "tap btnHome", "tap btnRage");
        Program.Wait(1);
        GObject board = Find("rageContainer/0");
        Do("tap btnPause");
        float y = board.y;
        Program.Wait(2);
        Assert.Equal(y, board.y);
        Do("tap btnHome");
        Assert.Equal("主界面", GRoot.inst.GetChildAt(0).name);
    }

    [Fact]
    public void PinchZoomsBetweenTheFitScaleAndOneAndAHalfAndDragPans()
    {
        // The Simple record unlocks Middle. Its map starts at the fit scale 1000/1760, about
        // 0.568. A pinch of 2 doubles that to about 1.136, a pinch of 10 stops at 1.5, and a pinch
        // of 0.1 stops at the fit scale with the scroll back at 0.
        Start(records: ("Simple", 500));
        Play("btnMiddle");
        GObject map = Find("gameContainer/0");
        float fit = 1000f / 1760;
        Assert.Equal(fit, map.scale.x, 3);
        Assert.True(Find("txtTip").visible);

        Do("pinch gameContainer/0 2");
        Assert.Equal(2 * fit, map.scale.x, 3);
        Assert.False(Shown("txtTip"));
        Do("pinch gameContainer/0 10");
        Assert.Equal(1.5f, map.scale.x, 3);
        ScrollPane pane = Find("gameContainer").asCom.scrollPane;
        float x = pane.posX, y = pane.posY;
        // Dragging the map by -200, -100 moves the scroll position the other way, by +200, +100.
        Do("drag gameContainer/0 -200 -100");
        Assert.Equal(x + 200, pane.posX, 3);
        Assert.Equal(y + 100, pane.posY, 3);
        Do("pinch gameContainer/0 0.1");
        Assert.Equal(fit, map.scale.x, 3);
        Assert.Equal(0, pane.posX);
    }

    [Fact]
    public void RageBoardsFallFasterWhileDraggingDownAndEndInTheLostWindow()
    {
        Start();
        Do("tap btnRage");
        Program.Wait(1);
        GObject board = Find("rageContainer/0");
        float y = board.y;
        Program.Wait(1);
        // Holding a drag down makes the boards fall more than five times as far per second.
        float normal = board.y - y;
        SpeedUp();
        y = board.y;
        Program.Wait(1);
        Assert.True(board.y - y > 5 * normal);

        // Within a minute the game is lost and the ad offer shows. Closing the offer shows the
        // lost window, whose positive score is stored and reported.
        Program.Wait(60);
        Assert.True(Shown("狂奔看广告窗口"));
        Stage.inst.TouchEnd(5);
        Do("tap btnClose");
        Assert.True(Shown("狂奔失败窗口"));
        int score = int.Parse(Find("狂奔失败窗口/txtScore").text);
        Assert.True(score > 0);
        Assert.Equal(":" + score, PlayerPrefs.GetString("saolei1_Rage"));
        Assert.Contains("leaderboard: saolei1_Rage " + score, Printed);
    }

    [Fact]
    public void FocusPausesARunningGameAndTheAnalyticsSession()
    {
        Start();
        GObject[] cells = Play("btnSimple");
        Program.Tap(cells.First(c => !Of(c).IsMine));
        Program.Wait(0.05f);
        // Losing focus stops the clock and ends the analytics session; regaining focus restarts
        // both.
        Do("focus off");
        Program.Wait(2);
        Assert.Equal("00:00:00", Find("timeUsed").text);
        Do("focus on");
        Program.Wait(1.1f);
        Assert.Equal("00:00:01", Find("timeUsed").text);
        Assert.Contains("analytics: session ended\nanalytics: session started", Printed.Replace("\r", ""));

        // A game paused by hand stays paused when focus comes back.
        Do("tap btnPause", "focus off", "focus on");
        Program.Wait(2);
        Assert.Equal("00:00:01", Find("timeUsed").text);
    }

    [Fact]
    public void HomeBringsBackTheMainWindowWithFreshRecordsMusicAndAds()
    {
        Start();
        Play("btnSimple");
        // A Simple score of 500 hundredths shows at home as 00:00:05.00. Going home plays the
        // music, then shows the banner and then an interstitial, in that order.
        GameStart.Instance.RankOfPlayers["saolei1_Simple"].Score = 500;
        string before = Printed;
        Do("tap btnPause", "tap btnHome");

        Assert.Equal("00:00:05.00", Find("btnSimple/txtTime").text);
        Assert.False(Find("btnMiddle/imageLock").visible);
        string home = Printed.Substring(before.Length);
        Assert.Contains("audio: music\nad: banner Banner shown\nad: interstitial shown", home.Replace("\r", ""));
    }

    [Fact]
    public void TipWindowPutsTheScoreIntoItsTitle()
    {
        Start();
        GameStart.Instance.ShowTip(42);
        Assert.Equal("Your score: 42", Find("提示窗口/title").text);
        Do("tap 提示窗口/n4");
        Assert.False(Shown("提示窗口"));
    }
}

/// <summary>The helpers, SoundManager, DragGestur and the analytics calls.</summary>
public class HelperTests : GameTest
{
    [Fact]
    public void GuidesMaskTheTargetAndPointAtIt()
    {
        Start();
        UIPackage.AddPackage("UI/主界面");
        // The mask's window covers btnHelp at 90, 1600, 150 by 150, and the finger sits 25 to the
        // right of and 15 below the window's corner.
        GObject help = Find("btnHelp");
        bool clicked = false;
        Tools.CreateFingerAndClickMask(help, () => clicked = true);
        GComponent guider = Find("guildfinger").asCom;
        Assert.Equal(new Vector2(90, 1600), guider.GetChild("window").xy);
        Assert.Equal(new Vector2(150, 150), guider.GetChild("window").size);
        Assert.Equal(new Vector2(115, 1615), guider.GetChild("fingerslide").xy);
        // Tapping the target through the mask runs the callback and disposes the guide.
        Program.Tap(help);
        Assert.True(clicked);
        Assert.True(guider.isDisposed);

        Assert.Equal(new Vector2(90, 1600), Tools.CreateMask(help).GetChild("window").xy);
        Tools.CreateFinger(Find("btnSound"));
        GObject finger = GRoot.inst.GetChildAt(GRoot.inst.numChildren - 1);
        Assert.Equal(new Vector2(875, 1615), finger.xy);
        // A lone finger goes away when it is tapped.
        Do("tap guildfinger");
        Assert.Null(finger.parent);
    }

    [Fact]
    public void FullScreenFollowsTheRootAndScoresAreSentSignedIn()
    {
        GComponent window = new GComponent();
        // The component takes the root's size and follows it when the content scale changes, here
        // from 1080 by 1920 to 720 by 1280.
        Tools.SetComponentFullScreen(window);
        Assert.Equal(new Vector2(1080, 1920), window.size);
        GRoot.inst.SetContentScaleFactor(720, 1280);
        Assert.Equal(new Vector2(720, 1280), window.size);

        // Sign-in happens once, and a lower score sent afterwards is still reported.
        Tools.SendScore(99, "board");
        Tools.SendScore(98, "board");
        Assert.Equal("leaderboard: signed in\nleaderboard: board 99\nleaderboard: board 98\n", Printed.Replace("\r", ""));
    }

    [Fact]
    public void SoundManagerPlaysMusicAndOneShotsAsItsSettingsSay()
    {
        // Init stores music as on (1) by default. Music plays on an object tagged "Sound", and
        // each one-shot on its own "sound" object, which is gone within 0.25 s.
        SoundManager.Init();
        Assert.Equal(1, PlayerPrefs.GetInt("music"));
        Assert.True(SoundManager.SoundEnable);
        SoundManager.PlayBackGroundMusic("Sound/grid");
        GameObject music = GameObject.FindGameObjectsWithTag("Sound").Single();
        SoundManager.PlaySound(Resources.Load<AudioClip>("Sound/boom"), false);
        Assert.Single(GameObject.FindGameObjectsWithTag("sound"));
        Program.Wait(0.25f);
        Assert.Empty(GameObject.FindGameObjectsWithTag("sound"));
        Assert.Equal("audio: grid\naudio: boom\n", Printed.Replace("\r", ""));

        // Playing right after a stop keeps the music at full volume with its clip; a stop alone
        // clears the clip within 0.25 s.
        SoundManager.StopBackGroundMusic();
        SoundManager.PlayBackGroundMusic("Sound/grid");
        Program.Wait(0.25f);
        Assert.Equal(1, music.GetComponent<AudioSource>().volume);
        Assert.NotNull(music.GetComponent<AudioSource>().clip);
        SoundManager.StopBackGroundMusic();
        Program.Wait(0.25f);
        Assert.Null(music.GetComponent<AudioSource>().clip);
        // Turning music off destroys its object, and later play calls do nothing until music is on
        // again.
        SoundManager.MusicEnable = false;
        Assert.False(music);
        SoundManager.PlayBackGroundMusic("Sound/grid");
        Assert.Empty(GameObject.FindGameObjectsWithTag("Sound"));
        SoundManager.MusicEnable = true;
        SoundManager.PlayBackGroundMusic("Sound/grid");
        Assert.True(GameObject.FindGameObjectsWithTag("Sound").Single());

        // With sounds off no one-shot object is made, and Init turns the stage's sound off even
        // after it was enabled.
        SoundManager.SoundEnable = false;
        SoundManager.PlaySound(Resources.Load<AudioClip>("Sound/boom"), false);
        Assert.Empty(GameObject.FindGameObjectsWithTag("sound"));
        Stage.inst.EnableSound();
        SoundManager.Init();
        Assert.False(Stage.inst.soundEnabled);
    }

    [Theory]
    [InlineData(10, 10, "horizontal")]
    [InlineData(-12, 3, "horizontal")]
    [InlineData(3, 12, "vertical")]
    [InlineData(9, 9, "")]
    public void DragGesturReportsTheDirectionADragStartsIn(float dx, float dy, string direction)
    {
        // A drag reports the axis it mostly moves along. A move of 10 on both axes reports
        // horizontal, a move of 9 on both reports nothing, and the move back to the start adds no
        // second report.
        GComponent host = new GComponent();
        DragGestur gesture = new DragGestur(host);
        string reported = "";
        gesture.OnHorizontalDragStart.Add(() => reported += "horizontal");
        gesture.OnVerticalDragStart.Add(() => reported += "vertical");
        Stage.inst.TouchBegin(host, new Vector2(100, 100), 0);
        Stage.inst.TouchMove(new Vector2(100 + dx, 100 + dy), 0);
        Stage.inst.TouchMove(new Vector2(100, 100), 0);
        Assert.Equal(direction, reported);
    }

    [Fact]
    public void DragGesturIgnoresASecondFingerAndStopsWhenDisposed()
    {
        // Once a second finger touches, the first finger's moves report nothing, even after the
        // second finger lifts; after Dispose a new drag reports nothing either.
        GComponent host = new GComponent();
        DragGestur gesture = new DragGestur(host);
        int reported = 0;
        gesture.OnHorizontalDragStart.Add(() => reported++);
        Stage.inst.TouchBegin(host, new Vector2(100, 100), 0);
        Stage.inst.TouchBegin(host, new Vector2(300, 100), 1);
        Stage.inst.TouchMove(new Vector2(150, 100), 0);
        Stage.inst.TouchEnd(1);
        Stage.inst.TouchMove(new Vector2(200, 100), 0);
        Assert.Equal(0, reported);

        gesture.Dispose();
        Stage.inst.TouchEnd(0);
        Stage.inst.TouchBegin(host, new Vector2(100, 100), 0);
        Stage.inst.TouchMove(new Vector2(150, 100), 0);
        Assert.Equal(0, reported);
    }

    [Fact]
    public void AnalyticsCallsReachTalkingData()
    {
        // Each Admanager call prints exactly one analytics line, in the order the calls are made.
        Admanager.LogEvent("share", new System.Collections.Generic.Dictionary<string, object> { ["level"] = "Simple" });
        Admanager.StartLevel("Simple");
        Admanager.FinishLevel("Simple");
        Admanager.FailLevel("Middle", "mine");
        Assert.Equal("analytics: event share level=Simple\nanalytics: mission begun Simple\nanalytics: mission completed Simple\n"
            + "analytics: mission failed Middle mine\n", Printed.Replace("\r", ""));
    }
}
