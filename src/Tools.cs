/*
 * Static helpers for FairyGUI screens: full-screen sizing, line splitting, time formatting,
 * tutorial masks and finger pointers, and score reporting through Unity's Social API. The guide
 * helpers create the "guildfinger" component from the "主界面" package, stretch it over the root, and
 * move its "window" child onto the target's rect. CreateFingerAndClickMask and CreateFinger remove
 * what they add after one click and unsubscribe their own handler. CreateMask attaches no handler
 * and returns the mask, so removing it is left to the caller.
 */
using DG.Tweening;
using FairyGUI;
using UnityEngine;
public static class Tools
{
    public static void SetComponentFullScreen(GComponent window)
    {
        // The size is set now, and the Size relation keeps it matching GRoot whenever the root
        // resizes.
        window.SetSize(GRoot.inst.width, GRoot.inst.height);
        window.AddRelation(GRoot.inst, RelationType.Size);
    }

    public static void Relogin()
    {

    }

    /// <summary>
    /// 默认的以\r\n和\n来进行分隔
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static string[] SplitTextWithLines(string text)
    {
        // Empty lines are dropped, so "a\r\n\r\nb" gives ["a","b"]; "\r\n" comes first so that it
        // splits as one separator.
        return text.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
    }

    public static string FormatSeconds(int seconds)
    {
        // Negative input gives zeros; 0 takes the else branch and formats the same way.
        if (seconds < 0)
        {
            return "00:00:00";
        }
        else
        {
            //时
            int hour = seconds / 3600;
            // Example: 3725 gives hour 1, minute 2, second 5, so "01:02:05". Hours are not wrapped
            // at 24 and can exceed two digits.
            string hourText = hour < 10 ? "0" + hour : hour.ToString();
            //分
            int minute = seconds % 3600 / 60;
            string minuteText = minute < 10 ? "0" + minute : minute.ToString();
            //秒
            int second = seconds % 3600 % 60;
            string secondText = second < 10 ? "0" + second : second.ToString();
            return hourText + ":" + minuteText + ":" + secondText;
        }
    }

    /// <summary>
    /// 把一个拥有百分数的秒数格式化为00:00:00.00
    /// </summary>
    /// <returns>The percent seconds.</returns>
    /// <param name="percentSeconds">Percent seconds.</param>
    public static string FormatPercentSeconds(int percentSeconds)
    {
        if (percentSeconds <= 0)
        {
            return "00:00:00.00";
        }
        else
        {
            //百分点
            int percent = percentSeconds % 100;
            string percentText = percent < 10 ? "0" + percent : percent.ToString();
            percentSeconds = percentSeconds / 100;
            //时
            int hour = percentSeconds / 3600;
            string hourText = hour < 10 ? "0" + hour : hour.ToString();
            //分
            int minute = percentSeconds % 3600 / 60;
            string minuteText = minute < 10 ? "0" + minute : minute.ToString();
            //秒
            int second = percentSeconds % 3600 % 60;
            string secondText = second < 10 ? "0" + second : second.ToString();
            return hourText + ":" + minuteText + ":" + secondText + "." + percentText;
        }
    }
    /// <summary>
    /// 当传递进来的组件再次被点击之后，就会自动移除引导的ui和相关的遮罩，同时如果到指定计数的时候会引导希望点击的组件被点击
    /// 如果是个list或者combox之类的组件，是不能被回调下去的，那本身会被作为组件进行一次冒泡
    /// </summary>
    /// <param name="forClick">For click.</param>
    /// <param name="needFinger">If set to <c>true</c> need finger.</param>
    public static void CreateFingerAndClickMask(GObject forClick, System.Action callBack, bool needFinger = true, int rotate = 0)
    {
        GComponent clickGuider = UIPackage.CreateObject("主界面", "guildfinger").asCom;
        SetComponentFullScreen(clickGuider);
        // The variable is declared before the delegate is assigned so the delegate can refer to
        // itself when it unsubscribes.
        EventCallback0 onClick = null;
        onClick = delegate ()
        {
            forClick.onClick.Remove(onClick);
            // The guider is removed and disposed, so its hand child goes with it.
            clickGuider.parent.RemoveChild(clickGuider, true);
            if (callBack != null)
            {
                callBack();
            }
        };
        forClick.onClick.Add(onClick);
        GRoot.inst.AddChild(clickGuider);
        //	遮罩,只开放需要点击的区域,调整屏幕空洞的位置以及大小
        Rect toGlobalPos = forClick.TransformRect(new Rect(0, 0, forClick.width, forClick.height), clickGuider);
        GObject window = clickGuider.GetChild("window");

        // The size is truncated to whole pixels while the position keeps fractions.
        window.size = new Vector2((int)toGlobalPos.size.x, (int)toGlobalPos.size.y);
        window.xy = new Vector2(toGlobalPos.position.x, toGlobalPos.position.y);
        if (needFinger)
        {
            //	手指动画
            GObject hand = UIPackage.CreateObject("主界面", "fingerslide");
            // The hand is centred on the window, and the Left and Top relations keep it following
            // the window if the window moves.
            hand.xy = window.xy + (window.size / 2 - hand.size / 2);
            hand.touchable = false;
            hand.AddRelation(window, RelationType.Left_Left);
            hand.AddRelation(window, RelationType.Top_Top);
            clickGuider.AddChild(hand);
            if (rotate != 0)
            {
                // A centre pivot makes the hand rotate about its middle rather than its corner.
                hand.SetPivot(0.5f, 0.5f);
                hand.rotation = rotate;
            }
        }
    }

    /// <summary>
    /// 就是一个点击遮罩，遮住界面，只留下一点点活口让玩家点,和finger无关
    /// </summary>
    public static GComponent CreateMask(GObject forClick)
    {
        // No click handler is attached here, so the mask stays until the caller removes the
        // returned component.
        GComponent clickGuider = UIPackage.CreateObject("主界面", "guildfinger").asCom;
        Tools.SetComponentFullScreen(clickGuider);
        GRoot.inst.AddChild(clickGuider);
        Rect toGlobalPos = forClick.TransformRect(new Rect(0, 0, forClick.width, forClick.height), clickGuider);
        GObject window = clickGuider.GetChild("window");
        window.size = new Vector2((int)toGlobalPos.size.x, (int)toGlobalPos.size.y);
        window.xy = new Vector2(toGlobalPos.position.x, toGlobalPos.position.y);
        return clickGuider;
    }

    /// <summary>
    /// 就是一个点击遮罩，遮住界面，只留下一点点活口让玩家点,和遮罩无关，仅仅指示一下ugui位置
    /// </summary>
    public static void CreateFinger(GObject target, bool needAnyWhereClick = true)
    {
        GObject finger = UIPackage.CreateObject("主界面", "fingerslide");
        // The target's origin is taken in root coordinates, and the finger is centred over the
        // target's size.
        Vector2 toGlobalPos = target.TransformPoint(Vector2.zero, GRoot.inst);
        finger.xy = toGlobalPos + (target.size / 2 - finger.size / 2);
        GRoot.inst.AddChild(finger);
        //点击，然后就删除了手指
        finger.touchable = false;
        EventCallback0 click = null;
        click = delegate ()
        {
            // The handler is removed from the same source it was added to, chosen by
            // needAnyWhereClick.
            if (needAnyWhereClick)
            {
                GRoot.inst.onClick.Remove(click);
            }
            else
            {
                target.onClick.Remove(click);
            }
            finger.parent.RemoveChild(finger, true);
        };
        if (needAnyWhereClick)
        {
            GRoot.inst.onClick.Add(click);
        }
        else
        {
            target.onClick.Add(click);
        }
    }

    public static void SendScore(int score, string board)
    {
        // Nothing is sent without an active Social platform. An unauthenticated user is first
        // asked to authenticate, and the score is reported only if that succeeds; on failure it is
        // dropped.
        if (Social.Active != null)
        {
            if (Social.localUser.authenticated)
                Social.ReportScore(score, board, null);
            else
            {
                Social.localUser.Authenticate(delegate (bool success)
                {
                    if (success) Social.ReportScore(score, board, null);
                });
            }
        }
    }
}
