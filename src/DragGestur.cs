/*
 * Detects the direction in which a one-finger drag on a host GObject starts, and raises one of two
 * events with the host as data. A touch on the host records the start point and subscribes move
 * and end handlers on the Stage. The first move past the sensitivity threshold removes those
 * handlers and raises either the horizontal or the vertical event. Touch end removes them without
 * raising anything, so each press raises at most one event. Enable(false) or Dispose removes all
 * three handlers.
 */
using DG.Tweening;
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

/// <summary>
/// 通过拖动object获取它所有方向上拖动,或者通过某个方向上的拖动
/// </summary>
public class DragGestur : EventDispatcher
{
    private Vector2 _startPoint;
    // 宿主gObject;
    private GObject _host;
    public DragGestur(GObject host)
    {
        // The constructor calls Enable(true) at once, so host must be non-null here.
        this._host = host;
        OnHorizontalDragStart = new EventListener(this, "OnHorizontalDragStart");
        OnVerticalDragStart = new EventListener(this, "OnVerticalDragStart");
        Enable(true);
    }

    /// <summary>
    /// 当从水平方向开始拖动的时候触发
    /// </summary>
    public EventListener OnHorizontalDragStart { get; set; }

    /// <summary>
    /// 当从垂直方向开始拖动的时候触发
    /// </summary>
    public EventListener OnVerticalDragStart { get; set; }

    /// <summary>
    /// 停止监听，不然_host一直被引用不会被释放
    /// </summary>
    public void Dispose()
    {
        Enable(false);
        OnHorizontalDragStart.Clear();
        OnVerticalDragStart.Clear();
        this._host = null;
    }

    /// <summary>
    /// 控制拖动开启
    /// </summary>
    /// <param name="value"></param>
    public void Enable(bool value)
    {
        if (value)
        {
            _host.onTouchBegin.Add(__touchBegin);
        }
        else
        {
            _host.onTouchBegin.Remove(__touchBegin);
            Stage.inst.onTouchMove.Remove(this.__touchMove);
            Stage.inst.onTouchEnd.Remove(this.__touchEnd);
        }
    }

    private void __touchBegin(EventContext context)
    {
        // A second finger cancels the tracking already started by the first one.
        if (Stage.inst.touchCount > 1) // 限制一次只有一只手指点击
        {

            Stage.inst.onTouchMove.Remove(this.__touchMove);
            Stage.inst.onTouchEnd.Remove(this.__touchEnd);
            return; //限制一次只有一只手指点击  
        }

        InputEvent evt = context.inputEvent;
        // The start point is the input event's position in stage coordinates, which is compared
        // against each later move.
        this._startPoint = new Vector2(evt.x, evt.y);
        Stage.inst.onTouchMove.Add(__touchMove);
        Stage.inst.onTouchEnd.Add(__touchEnd);
    }

    private void __touchMove(EventContext context)
    {
        if (Stage.inst.touchCount > 1)
            return; //限制一次只有一只手指点击  

        InputEvent evt = context.inputEvent;
        Vector2 nowStart = new Vector2(evt.x, evt.y);
        // Example: start (100,100), now (108,103) gives (-8,-3), which becomes (8,3) after
        // rounding and Abs.
        Vector2 subPoint = _startPoint - nowStart;
        subPoint.x = Mathf.Abs(Mathf.Round(subPoint.x)); //记录一下两个点之间的差值
        subPoint.y = Mathf.Abs(Mathf.Round(subPoint.y));
        // Moves that round to no change on either axis are ignored.
        if (subPoint.x == 0 && subPoint.y == 0)
        {
            return;
        }
        //fairygui根据系统区分对待
        int touchDragSensitivity = Stage.touchScreen ? UIConfig.touchDragSensitivity : 5;
        if (subPoint.x < touchDragSensitivity && subPoint.y < touchDragSensitivity)
        {
            return;
        }

        // The handlers are removed before an event is raised, so later moves in the same drag
        // raise nothing more.
        Stage.inst.onTouchMove.Remove(this.__touchMove);
        Stage.inst.onTouchEnd.Remove(this.__touchEnd);

        // Ties count as horizontal: (8,3) and (5,5) both raise the horizontal event.
        if (subPoint.x >= subPoint.y)
        {
            OnHorizontalDragStart.Call(_host);
        }
        else
        {
            OnVerticalDragStart.Call(_host);
        }
    }

    private void __touchEnd(EventContext context)
    {
        Stage.inst.onTouchMove.Remove(this.__touchMove);
        Stage.inst.onTouchEnd.Remove(this.__touchEnd);
    }
}
