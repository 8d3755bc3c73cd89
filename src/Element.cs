/*
 * Models one board cell bound to a FairyGUI component, keeping game state (mine flag, adjacent
 * mine count, position, displayed flag) beside the component's "icon" loader and "title" text. The
 * UI property must be assigned before ContactMines, Reset, ShowNum or ShowMine are used, since
 * they all reach into it; assigning it puts the cell in its covered look. The count is written
 * into the hidden title when set, and becomes visible only once ShowNum reveals the cell.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

/// <summary>
/// this class provide a model for element in a cell
/// </summary>
public class Element
{
    private GComponent _ui;

    /// <summary>
    /// Package resource URLs swapped into the "icon" loader to change the cell's look; they are
    /// public static fields, so changing one affects every cell.
    /// </summary>
    public static string CoverURL = "ui://tuv2m37xza40ti";
    public static string GroundURL = "ui://tuv2m37xza40th";
    public static string SafeWithFlagURL = "ui://tuv2m37xza40tg";
    public static string DisplayedMineURL = "ui://tuv2m37xza40tf";
    public static string ExplosionURL = "ui://tuv2m37xza40te";

    public GComponent UI
    {
        get
        {
            return _ui;
        }

        set
        {
            _ui = value;
            // Assigning a component resets its look to covered with the title hidden, but leaves
            // the game-state properties as they were.
            _ui.GetChild("icon").asLoader.url = CoverURL;
            _ui.GetChild("title").visible = false;
        }
    }

    public bool IsMine { get; set; }

    private int _contactMines;

    public int ContactMines
    {
        get
        {
            return _contactMines;
        }

        set
        {
            _contactMines = value;
            // Zero or negative counts clear the title text instead of writing a number.
            if (value > 0)
            {
                UI.GetChild("title").text = value.ToString();
                Color color;
                // Counts 1 to 5 each get their own color, and any count of 6 or more falls to the
                // default, so a count of 7 shows "7" in the default color.
                switch (value)
                {
                    case 1:
                        color = ToolSet.ConvertFromHtmlColor("#00ccff");
                        break;
                    case 2:
                        color = ToolSet.ConvertFromHtmlColor("#00FFCC");
                        break;
                    case 3:
                        color = ToolSet.ConvertFromHtmlColor("#ccff00");
                        break;
                    case 4:
                        color = ToolSet.ConvertFromHtmlColor("#ff9900");
                        break;
                    case 5:
                        color = ToolSet.ConvertFromHtmlColor("#ff0000");
                        break;
                    default:
                        color = ToolSet.ConvertFromHtmlColor("#cc00cc");
                        break;
                }
                UI.GetChild("title").asTextField.color = color;
            }
            else
            {
                UI.GetChild("title").text = string.Empty;
            }
        }
    }

    public int Row { get; set; }

    public int Column { get; set; }

    public void Reset()
    {
        // set initial ui state
        _ui.GetChild("icon").asLoader.url = CoverURL;
        _ui.GetChild("title").visible = false;
        _ui.GetChild("title").text = string.Empty;

        IsDisplayed = false;
        VisitFlag = 0;
        IsMine = false;
        // Setting the count to zero also empties the title through its setter.
        ContactMines = 0;
        MineCheckFlag = 0;
    }

    public void ShowCover()
    {
        // Only covers the cell again; the count text, title visibility and mine state stay as they
        // were.
        IsDisplayed = false;
        _ui.GetChild("icon").asLoader.url = CoverURL;
    }

    public bool IsDisplayed { get; set; }

    public int VisitFlag { get; set; }

    public int MineCheckFlag { get; set; }

    public void ShowNum()
    {
        IsDisplayed = true;

        // A zero count shows bare ground with no text.
        if (ContactMines == 0)
        {
            UI.GetChild("title").visible = false;
            UI.GetChild("icon").asLoader.url = GroundURL;
        }
        else
        {
            // The text is rewritten here, then made visible, since the title was hidden while the
            // cell was covered.
            UI.GetChild("title").text = ContactMines.ToString();
            UI.GetChild("title").visible = true;
            UI.GetChild("icon").asLoader.url = GroundURL;
        }
    }

    //地雷表示
    public void ShowMine(MineState state)
    {
        IsDisplayed = true;
        UI.GetChild("title").visible = false;
        // Any state other than these three leaves the icon unchanged, though the cell is still
        // marked displayed and its title hidden.
        switch (state)
        {
            case MineState.SafeWithFlag:
                UI.GetChild("icon").asLoader.url = SafeWithFlagURL;
                break;
            case MineState.Explosion:
                UI.GetChild("icon").asLoader.url = ExplosionURL;
                break;
            case MineState.Displayed:
                UI.GetChild("icon").asLoader.url = DisplayedMineURL;
                break;

            default:
                break;
        }
    }
}
