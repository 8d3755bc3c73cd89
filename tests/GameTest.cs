using System;
using System.Globalization;
using System.IO;
using System.Linq;
using FairyGUI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test begins from a clean engine, stage and PlayerPrefs file, with printed lines captured.</summary>
public abstract class GameTest : IDisposable
{
    static readonly string prefsFile = Path.Combine(Path.GetTempPath(), "saolei-tests-playerprefs.json");
    readonly TextWriter console = Console.Out;
    readonly StringWriter printed = new StringWriter();

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", prefsFile);
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
        Environment.SetEnvironmentVariable("UNITY_BUNDLE_IDENTIFIER", null);
        File.Delete(prefsFile);
        EngineLoop.Reset();
        Console.SetOut(printed);
    }

    public void Dispose() => Console.SetOut(console);

    protected string Printed => printed.ToString();

    /// <summary>Scene "GameStart" as the start builds it, past the logo; records are "saolei1_Level" = score.</summary>
    protected static void Start(bool firstStart = false, params (string level, int score)[] records)
    {
        CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        if (!firstStart) PlayerPrefs.SetInt("firstenter", 1);
        foreach (var record in records) PlayerPrefs.SetString("saolei1_" + record.level, ":" + record.score);
        Program.Boot();
        Program.Wait(2.5f);
    }

    protected static void Do(params string[] commands)
    {
        foreach (string command in commands) Program.Run(command);
    }

    protected static GObject Find(string path) => Program.Find(path);

    protected static bool Shown(string path) => Program.FindOrNull(path) != null;

    protected static int Page(string path) => Find(path).asCom.GetController("c1").selectedIndex;

    protected static GObject[] Cells(string board = "gameContainer/0") => Find(board).asCom.children.ToArray();

    protected static Element Of(GObject cell) => (Element)cell.data;

    /// <summary>A classic game of the level, laid out.</summary>
    protected static GObject[] Play(string button)
    {
        Do("tap " + button);
        Program.Wait(0.5f);
        return Cells();
    }

    /// <summary>Opens every safe cell of a Simple game, the first a second before the rest.</summary>
    protected static GObject[] WinSimple()
    {
        GObject[] cells = Play("btnSimple");
        GObject[] safe = cells.Where(c => !Of(c).IsMine).ToArray();
        Program.Tap(safe[0]);
        Program.Wait(1.1f);
        foreach (GObject cell in safe) Program.Tap(cell);
        Program.Wait(5);
        return cells;
    }

    /// <summary>A finger held on the rage board, dragged down until the boards fall nine times faster.</summary>
    protected static void SpeedUp()
    {
        Stage.inst.TouchBegin(Find("rageContainer"), new Vector2(500, 500), 5);
        for (int i = 1; i <= 10; i++) Stage.inst.TouchMove(new Vector2(500, 500 + 40 * i), 5);
    }

    protected static string Url(GObject cell) => cell.asCom.GetChild("icon").asLoader.url;

    protected static GObject Mine(GObject[] cells) => cells.First(c => Of(c).IsMine);
}
