/*
 * Checks the game's rules end to end through the GameTest harness. Each test seeds PlayerPrefs
 * records, boots the game, then drives it with taps, touches and timed waits through Program. It
 * reads the results back from cell Elements, UI texts, controller pages and PlayerPrefs. Around
 * serves as the independent reference for neighbours, mine counts and flood fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using Xunit;

/// <summary>The rules the game rests on.</summary>
public class RuleTests : GameTest
{
    /// <summary>
    /// Yields the up to eight neighbour indices of a cell on a size-by-size row-major board,
    /// skipping the cell itself and anything off the edges; index 0 with size 9 gives 1, 9 and 10.
    /// </summary>
    static IEnumerable<int> Around(int index, int size) =>
        from dr in new[] { -1, 0, 1 }
        from dc in new[] { -1, 0, 1 }
        let r = index / size + dr
        let c = index % size + dc
        where (dr != 0 || dc != 0) && r >= 0 && c >= 0 && r < size && c < size
        select r * size + c;

    [Theory]
    [InlineData("btnSimple", 9, 10)]
    [InlineData("btnMiddle", 16, 40)]
    [InlineData("btnHard", 30, 168)]
    [InlineData("btnNightMare", 59, 721)]
    public void EachLevelLaysOutItsBoardScaledToFit(string button, int size, int mines)
    {
        // A record on each lower level unlocks the next one, so every level button can be tapped.
        Start(records: new[] { ("Simple", 1), ("Middle", 1), ("Hard", 1) });
        GObject[] cells = Play(button);
        Assert.Equal(size * size, cells.Length);
        Assert.Equal(mines, cells.Count(c => Of(c).IsMine));
        Assert.Equal(mines.ToString(), Find("mineLeft").text);
        // Cells sit on a 110-unit pitch, so the last cell of a 9-wide board lies at (880, 880).
        Assert.Equal(new Vector2(110 * (size - 1), 110 * (size - 1)), cells[^1].xy);
        // Comparing each count with Around at the cell's index also proves that the board's
        // children are in row-major order.
        Assert.All(cells.Where(c => !Of(c).IsMine), c => Assert.Equal(Around(Array.IndexOf(cells, c), size).Count(k => Of(cells[k]).IsMine), Of(c).ContactMines));
        // Scale is capped at 1 and otherwise fits the board into 1000 units: 9 cells span 990 and
        // keep 1, while 16 cells give 1000/1760 ≈ 0.568.
        Assert.Equal(Math.Min(1, 1000f / (110 * size)), Find("gameContainer/0").scale.x, 4);
    }

    [Fact]
    public void FloodFillOpensAZeroRegionUpToItsNumberedBorder()
    {
        Start();
        GObject[] cells = Play("btnSimple");
        GObject numbered = cells.First(c => !Of(c).IsMine && Of(c).ContactMines > 0);
        // A numbered cell opens alone and shows its count, with no flood fill.
        Program.Tap(numbered);
        Assert.Single(cells, c => !Of(c).IsMine && Of(c).IsDisplayed);
        Assert.True(numbered.asCom.GetChild("title").visible);

        // Each open zero must have all its neighbours open, and each open numbered cell except the
        // first must border an open zero, so it was reached as the region's edge.
        Program.Tap(cells.First(c => !Of(c).IsMine && Of(c).ContactMines == 0));
        for (int i = 0; i < cells.Length; i++)
        {
            Element cell = Of(cells[i]);
            if (!cell.IsDisplayed || cell.IsMine) continue;
            if (cell.ContactMines == 0) Assert.All(Around(i, 9), k => Assert.True(Of(cells[k]).IsDisplayed));
            else if (cells[i] != numbered) Assert.Contains(Around(i, 9), k => Of(cells[k]).IsDisplayed && Of(cells[k]).ContactMines == 0);
        }
    }

    [Fact]
    public void AMineIsFlaggedOnlyWhenEveryCellAroundItsMinesIsOpen()
    {
        Start();
        GObject[] cells = Play("btnSimple");
        foreach (GObject safe in cells.Where(c => !Of(c).IsMine))
        {
            // After every safe tap, the expected flags are recomputed from scratch.
            Program.Tap(safe);
            int flagged = 0;
            for (int m = 0; m < cells.Length; m++)
            {
                if (!Of(cells[m]).IsMine) continue;
                // Depth-first search grows the 8-connected group of mines that holds mine m.
                HashSet<int> group = new HashSet<int> { m };
                Stack<int> todo = new Stack<int>(group);
                while (todo.Count > 0)
                    foreach (int k in Around(todo.Pop(), 9))
                        if (Of(cells[k]).IsMine && group.Add(k)) todo.Push(k);
                // The group counts as open when every safe cell touching any of its mines is
                // displayed; only then should m show the flag. The mine counter drops by one per
                // flagged mine from Simple's 10.
                bool open = group.SelectMany(k => Around(k, 9)).All(k => Of(cells[k]).IsMine || Of(cells[k]).IsDisplayed);
                Assert.Equal(open, Url(cells[m]) == Element.SafeWithFlagURL);
                if (open) flagged++;
            }
            Assert.Equal((10 - flagged).ToString(), Find("mineLeft").text);
        }
    }

    [Fact]
    public void AWinThatIsNotBetterKeepsTheOldRecord()
    {
        Start(records: ("Simple", 1));
        WinSimple();
        Assert.Equal(0, Page("经典成功窗口"));
        // The window shows the kept record of 1 hundredth, not the time of this win, which took
        // over a second.
        Assert.Equal("00:00:00.01", Find("经典成功窗口/n5").text);
        Assert.Equal(":1", PlayerPrefs.GetString("saolei1_Simple"));
        Assert.DoesNotContain("leaderboard", Printed);
    }

    [Fact]
    public void OtherChannelsReviveWithARewardedVideo()
    {
        // A bundle identifier of another channel makes revive go through a rewarded video, after
        // which the exploded mine is covered again.
        Environment.SetEnvironmentVariable("UNITY_BUNDLE_IDENTIFIER", "com.example.saolei.google");
        Start();
        GObject mine = Mine(Play("btnSimple"));
        Program.Tap(mine);
        Program.Wait(1);
        Do("tap btnAd");
        Program.Wait(0.1f);
        Assert.Contains("ad: rewarded video shown", Printed);
        Assert.Equal(Element.CoverURL, Url(mine));
    }

    [Fact]
    public void RecordsParseAfterTheLastColonAndEachUnlocksOnlyTheNextLevel()
    {
        // The score is read after the last colon, so "a:b:250" gives name "a:b" and 250 hundredths
        // (00:00:02.50). A value with no colon scores 0 and shows no time.
        PlayerPrefs.SetString("saolei1_Middle", "a:b:250");
        PlayerPrefs.SetString("saolei1_Hard", "no score");
        Start();
        Player middle = GameStart.Instance.RankOfPlayers["saolei1_Middle"];
        Assert.Equal(("a:b", 250), (middle.Name, middle.Score));
        Assert.Equal(0, GameStart.Instance.RankOfPlayers["saolei1_Hard"].Score);
        Assert.Equal("00:00:02.50", Find("btnMiddle/txtTime").text);
        Assert.Equal("", Find("btnHard/txtTime").text);
        // Simple is always open, Middle stays locked without a Simple record, Hard opens from
        // Middle's record, and the zero Hard score leaves NightMare locked.
        Assert.Equal(new[] { false, true, false, true },
            new[] { "btnSimple", "btnMiddle", "btnHard", "btnNightMare" }.Select(b => Find(b + "/imageLock").visible));
        Assert.Equal("", Find("btnRage/txtScore").text);
    }

    [Fact]
    public void ARageRowWithAClosedMineCostsALifeAndTheHundredthRowGivesItBack()
    {
        Start();
        Do("tap btnRage");
        Program.Wait(0.1f);
        Element[] elements = Cells("rageContainer/0").Concat(Cells("rageContainer/1")).Select(Of).ToArray();
        // The closed mine is the one with the highest Row of those at 102 or above. Every other
        // mine is opened, so only this one can cost a life.
        Element closed = elements.Where(e => e.IsMine && e.Row >= 102).OrderBy(e => e.Row).Last();
        foreach (Element mine in elements.Where(e => e.IsMine && e != closed)) mine.IsDisplayed = true;
        SpeedUp();

        // The score at which that row is expected to cost the life; for example, Row 110 gives 94.
        int lost = 102 - (closed.Row - 102);
        WaitForScore(lost - 1);
        Assert.Equal(1, Find("HP5").alpha);
        WaitForScore(lost);
        Program.Wait(1);
        Assert.Equal(Element.ExplosionURL, Url(closed.UI));
        Assert.Equal(new[] { 1f, 1f, 1f, 1f, 0f }, Enumerable.Range(1, 5).Select(i => Find("HP" + i).alpha));
        WaitForScore(100);
        Program.Wait(1);
        Assert.Equal(1, Find("HP5").alpha);
    }

    static void WaitForScore(int score)
    {
        // Steps one frame at a time, for at most 20000 frames, until the score reaches the target.
        // It then demands an exact match, so skipping past the target within one frame fails.
        for (int frame = 0; frame < 20000 && !(int.TryParse(Find("txtScore").text, out int now) && now >= score); frame++)
            Program.Wait(Program.Frame);
        Assert.Equal(score.ToString(), Find("txtScore").text);
    }

    [Fact]
    public void RageReviveRestoresLivesAndHoldsTheBoardsFiveSecondsThenTheNextEndIsFinal()
    {
        Start(records: ("Rage", 1000));
        Do("tap btnRage");
        Program.Wait(0.1f);
        SpeedUp();
        // Holding the speed-up for a minute ends the run; releasing the finger and tapping btnAd
        // revives it.
        Program.Wait(60);
        Stage.inst.TouchEnd(5);
        Do("tap btnAd");
        Program.Wait(0.1f);
        Assert.All(Enumerable.Range(1, 5), i => Assert.Equal(1, Find("HP" + i).alpha));
        GObject board = Find("rageContainer/0");
        float y = board.y;
        // After the revive the boards hold still at 4.8 seconds and are moving again by 5.3.
        Program.Wait(4.8f);
        Assert.Equal(y, board.y);
        Program.Wait(0.5f);
        Assert.True(board.y > y);

        SpeedUp();
        Program.Wait(60);
        // The second end offers no ad and shows the failure page with the unbeaten record of 1000
        // left in PlayerPrefs.
        Assert.False(Shown("狂奔看广告窗口"));
        Assert.Equal("1000", Find("狂奔失败窗口/txtRecord").text);
        Assert.Equal(0, Page("狂奔失败窗口"));
        Assert.Equal(":1000", PlayerPrefs.GetString("saolei1_Rage"));
    }

    [Fact]
    public void ElementShowsCountsInTheirColoursAndMinesByState()
    {
        UIPackage.AddPackage("UI/Main");
        // The cell is built straight from the UI package, so Element is tested without starting a
        // game.
        Element element = new Element { UI = UIPackage.CreateObject("Main", "格子").asCom };
        GObject title = element.UI.GetChild("title");
        string[] colours = { "#00ccff", "#00FFCC", "#ccff00", "#ff9900", "#ff0000", "#cc00cc", "#cc00cc", "#cc00cc" };
        for (int count = 1; count <= 8; count++)
        {
            element.ContactMines = count;
            Assert.Equal(ToolSet.ConvertFromHtmlColor(colours[count - 1]), title.asTextField.color);
            Assert.Equal(count.ToString(), title.text);
        }
        // Setting a count colours the title and sets its text but leaves it hidden; only ShowNum
        // reveals it.
        Assert.False(title.visible);
        element.ShowNum();
        Assert.True(title.visible && element.IsDisplayed);
        element.ContactMines = 0;
        element.ShowNum();
        Assert.Equal((false, ""), (title.visible, title.text));
        Assert.Equal(Element.GroundURL, Url(element.UI));

        element.ShowMine(MineState.SafeWithFlag);
        Assert.Equal(Element.SafeWithFlagURL, Url(element.UI));
        element.ShowMine(MineState.Displayed);
        Assert.Equal(Element.DisplayedMineURL, Url(element.UI));
        element.ShowCover();
        Assert.Equal((Element.CoverURL, false), (Url(element.UI), element.IsDisplayed));
        element.IsMine = true;
        element.ContactMines = 3;
        element.Reset();
        Assert.Equal((false, "", 0), (element.IsMine, title.text, element.ContactMines));
    }
}
