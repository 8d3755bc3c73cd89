// The start: a console program that plays Unity's part for scene "GameStart". It builds the scene and
// reads commands from standard input, one a line, until the input ends (see README.md).
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using FairyGUI;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// Length of one simulated frame in seconds; waits, drags and pinches all advance time in steps
    /// of it.
    /// </summary>
    public const float Frame = 1f / 60;
    /// <summary>
    /// Number of moves a drag or pinch is split into, each followed by one frame.
    /// </summary>
    const int Steps = 10;

    public static void Main()
    {
        // Makes the culture-dependent formatting in Show (alpha, scale, scroll) print with a dot,
        // whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Boot();
        string line;
        while ((line = Console.ReadLine()) != null) Run(line);
    }

    /// <summary>Registers scene "GameStart" (the Stage Camera with its AudioSource and GameStart) and loads it.</summary>
    public static void Boot()
    {
        EngineLoop.RegisterScene("GameStart", () =>
        {
            GameObject camera = new GameObject("Stage Camera");
            camera.AddComponent<AudioSource>().loop = true;
            camera.AddComponent<GameStart>();
        });
        SceneManager.LoadScene("GameStart");
        // One frame is run after loading, so the scene has had a frame before the first command
        // arrives.
        EngineLoop.RunFrame(Frame);
    }

    public static void Run(string line)
    {
        // Runs of spaces collapse, so a blank or all-space line yields no words and is skipped.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        // A missing argument, a number that does not parse or a path that finds nothing throws
        // here; the message is printed as an error line and the input loop carries on.
        try
        {
            switch (words[0])
            {
                case "wait":
                    Wait(Number(words[1]));
                    break;
                case "tap":
                    Tap(Find(words[1]));
                    break;
                case "drag":
                    Drag(Find(words[1]), new Vector2(Number(words[2]), Number(words[3])));
                    break;
                case "pinch":
                    Pinch(Find(words[1]), Number(words[2]));
                    break;
                case "focus":
                    EngineLoop.SendFocus(words[1] == "on");
                    break;
                case "show":
                    // Without a path the dump starts at the root, which has no parent and so is
                    // shown with index 0.
                    GObject top = words.Length > 1 ? Find(words[1]) : GRoot.inst;
                    Show(top, top.parent == null ? 0 : top.parent.children.IndexOf(top), 0);
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + e.Message);
        }
    }

    public static void Wait(float seconds)
    {
        // Seconds are rounded to whole frames: 0.5 gives 30 frames, 0.01 gives 0.6 and so 1, and
        // 0.005 gives 0.3 and so none; zero or a negative time runs nothing.
        for (int i = (int)Math.Round(seconds / Frame); i > 0; i--) EngineLoop.RunFrame(Frame);
    }

    /// <summary>
    /// The first part of a path is looked for among the visible objects, from the topmost window down;
    /// each further part is a child's name or index.
    /// </summary>
    public static GObject Find(string path) => FindOrNull(path) ?? throw new ArgumentException("nothing visible at " + path);

    /// <summary>
    /// Windows are tried from the root's last child, the topmost, down to the first. A numeric
    /// later part is always read as an index, so a child whose name is digits is reached only by
    /// position; a part applied to a non-component, or an index past the end, gives null.
    /// </summary>
    public static GObject FindOrNull(string path)
    {
        string[] parts = path.Split('/');
        GObject found = GRoot.inst.children.AsEnumerable().Reverse().Select(w => Search(w, parts[0])).FirstOrDefault(o => o != null);
        foreach (string part in parts.Skip(1))
        {
            GComponent com = found?.asCom;
            found = com == null ? null
                : int.TryParse(part, out int index) ? (index < com.numChildren ? com.GetChildAt(index) : null)
                : com.GetChild(part);
        }
        return found;
    }

    /// <summary>
    /// An invisible object hides its whole subtree; children are searched in order, so the first
    /// match found depth first wins.
    /// </summary>
    static GObject Search(GObject obj, string name)
    {
        if (!obj.visible) return null;
        if (obj.name == name) return obj;
        return (obj as GComponent)?.children.Select(c => Search(c, name)).FirstOrDefault(o => o != null);
    }

    public static void Tap(GObject target)
    {
        // Down and up with no frame or move between, so the stage counts it as a click on the
        // target.
        Stage.inst.TouchBegin(target, Centre(target), 0);
        Stage.inst.TouchEnd(0);
    }

    static Vector2 Centre(GObject obj) => obj.TransformPoint(obj.size / 2, GRoot.inst);

    static void Drag(GObject target, Vector2 by)
    {
        Vector2 start = Centre(target);
        Stage.inst.TouchBegin(target, start, 0);
        for (int step = 1; step <= Steps; step++)
        {
            // Step k puts the finger at start + by*k/10: a drag by 50,0 passes 5, 10 … 50, one
            // frame each.
            Stage.inst.TouchMove(start + by * ((float)step / Steps), 0);
            EngineLoop.RunFrame(Frame);
        }
        Stage.inst.TouchEnd(0);
    }

    // Two fingers 200 apart across the object's centre, spread or closed until their distance is factor times that.
    static void Pinch(GObject target, float factor)
    {
        Vector2 centre = Centre(target);
        Vector2 half = new Vector2(100, 0);
        Stage.inst.TouchBegin(target, centre - half, 0);
        Stage.inst.TouchBegin(target, centre + half, 1);
        for (int step = 1; step <= Steps; step++)
        {
            // The half-gap goes linearly from 100 to 100*factor: factor 2 gives 110 at step 1 and
            // 200 at step 10, so the fingers end 400 apart; factor 0.5 ends them 100 apart.
            Vector2 offset = half * (1 + (factor - 1) * step / Steps);
            Stage.inst.TouchMove(centre - offset, 0);
            Stage.inst.TouchMove(centre + offset, 1);
            EngineLoop.RunFrame(Frame);
        }
        Stage.inst.TouchEnd(0);
        Stage.inst.TouchEnd(1);
    }

    static void Show(GObject obj, int index, int depth)
    {
        if (!obj.visible) return;
        StringBuilder line = new StringBuilder(new string(' ', depth * 2)).Append(index).Append(' ').Append(obj.name).Append(' ');
        // GRoot, GButton and GList come before GComponent because they derive from it; any other
        // kind, including a plain GObject, is printed as image.
        line.Append(obj switch
        {
            GRoot _ => "root",
            GButton _ => "button",
            GList _ => "list",
            GComponent _ => "component",
            GTextField _ => "text",
            GLoader _ => "loader",
            _ => "image"
        });
        if (obj.text.Length > 0) line.Append(" \"").Append(obj.text).Append('"');
        if (obj is GLoader loader) line.Append(" url=").Append(loader.url);
        GComponent com = obj as GComponent;
        if (com != null) foreach (Controller controller in com.controllers) line.Append(' ').Append(controller.name).Append('=').Append(controller.selectedIndex);
        if (obj.alpha < 1) line.Append(" alpha=").Append(obj.alpha.ToString("0.##"));
        // Only the horizontal scale is checked and printed.
        if (obj.scale.x != 1) line.Append(" scale=").Append(obj.scale.x.ToString("0.###"));
        ScrollPane pane = com?.scrollPane;
        if (pane != null && pane.posX + pane.posY > 0) line.Append(" scrolled=").Append(pane.posX.ToString("0")).Append(',').Append(pane.posY.ToString("0"));
        Console.WriteLine(line);
        for (int i = 0; com != null && i < com.numChildren; i++) Show(com.GetChildAt(i), i, depth + 1);
    }

    static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);
}
