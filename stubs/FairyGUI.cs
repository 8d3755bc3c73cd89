// Stand-in for FairyGUI (namespaces FairyGUI and FairyGUI.Utils), which can't be had here. It does the
// work the game's scripts rely on, without drawing: a display tree with positions, scales, relations
// and controllers, events that bubble, touches, scroll panes, pinch and swipe gestures, and packages
// and string sources read as XML through Resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DG.Tweening;
using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
    public delegate void EventCallback0();

    public delegate void EventCallback1(EventContext context);

    public class EventDispatcher
    {
    }

    public class InputEvent
    {
        public float x { get; internal set; }

        public float y { get; internal set; }
    }

    public class EventContext
    {
        public object sender { get; internal set; }

        public InputEvent inputEvent { get; internal set; }
    }

    public class EventListener
    {
        readonly EventDispatcher owner;
        readonly string type;
        EventCallback0 callback0;
        EventCallback1 callback1;

        public EventListener(EventDispatcher owner, string type)
        {
            this.owner = owner;
            this.type = type;
        }

        // A callback is held once, however often it is added.
        public void Add(EventCallback0 callback)
        {
            callback0 -= callback;
            callback0 += callback;
        }

        public void Add(EventCallback1 callback)
        {
            callback1 -= callback;
            callback1 += callback;
        }

        public void Remove(EventCallback0 callback) => callback0 -= callback;

        public void Remove(EventCallback1 callback) => callback1 -= callback;

        public void Clear()
        {
            callback0 = null;
            callback1 = null;
        }

        /// <summary>
        /// The data argument is dropped and the context gets a null inputEvent; FairyGUI's Call
        /// hands data on as the context's data.
        /// </summary>
        public void Call(object data) => Dispatch(null);

        internal void Dispatch(InputEvent inputEvent)
        {
            callback1?.Invoke(new EventContext { sender = owner, inputEvent = inputEvent });
            callback0?.Invoke();
        }
    }

    public enum RelationType
    {
        Size,
        Left_Left,
        Top_Top
    }

    public static class UIConfig
    {
        public static string defaultFont = "";
        public static AudioClip buttonSound;
        public static int touchDragSensitivity = 10;
    }

    /// <summary>Stands for the object's Unity side: its GameObject is made when first asked for.</summary>
    public class DisplayObject
    {
        readonly GObject owner;
        GameObject _gameObject;

        internal DisplayObject(GObject owner)
        {
            this.owner = owner;
        }

        public GameObject gameObject => _gameObject ??= new GameObject(owner.name) { persistent = true };

        internal void Destroy()
        {
            if (_gameObject != null) UnityEngine.Object.Destroy(_gameObject);
        }
    }

    public class GObject : EventDispatcher
    {
        readonly List<(GObject dependent, RelationType type)> dependents = new List<(GObject, RelationType)>();
        float _x;
        float _y;
        float _width;
        float _height;
        internal EventListener _onClick;
        internal EventListener _onTouchBegin;

        public GObject()
        {
            displayObject = new DisplayObject(this);
        }

        public string name { get; set; } = string.Empty;

        public object data { get; set; }

        public string text { get; set; } = string.Empty;

        public float alpha { get; set; } = 1;

        public bool visible { get; set; } = true;

        public bool touchable { get; set; } = true;

        public float rotation { get; set; }

        public Vector2 scale { get; set; } = new Vector2(1, 1);

        internal Vector2 pivot { get; private set; }

        internal bool isDisposed { get; private set; }

        public GComponent parent { get; internal set; }

        public DisplayObject displayObject { get; }

        public float x { get => _x; set => SetXY(value, _y); }

        public float y { get => _y; set => SetXY(_x, value); }

        public Vector2 xy { get => new Vector2(_x, _y); set => SetXY(value.x, value.y); }

        public Vector2 position { get => xy; set => xy = value; }

        public float width { get => _width; set => SetSize(value, _height); }

        public float height { get => _height; set => SetSize(_width, value); }

        public Vector2 size { get => new Vector2(_width, _height); set => SetSize(value.x, value.y); }

        public EventListener onClick => _onClick ??= new EventListener(this, "onClick");

        public EventListener onTouchBegin => _onTouchBegin ??= new EventListener(this, "onTouchBegin");

        public GComponent asCom => this as GComponent;

        public GLoader asLoader => this as GLoader;

        public GTextField asTextField => this as GTextField;

        public GImage asImage => this as GImage;

        public GList asList => this as GList;

        public void SetSize(float width, float height)
        {
            float dw = width - _width, dh = height - _height;
            _width = width;
            _height = height;
            foreach (var relation in dependents.Where(r => r.type == RelationType.Size))
                relation.dependent.SetSize(relation.dependent.width + dw, relation.dependent.height + dh);
        }

        void SetXY(float x, float y)
        {
            float dx = x - _x, dy = y - _y;
            _x = x;
            _y = y;
            foreach (var relation in dependents)
            {
                if (relation.type == RelationType.Left_Left) relation.dependent.x += dx;
                if (relation.type == RelationType.Top_Top) relation.dependent.y += dy;
            }
        }

        public void SetPivot(float xv, float yv) => pivot = new Vector2(xv, yv);

        /// <summary>This object follows the target's changes of the given kind.</summary>
        public void AddRelation(GObject target, RelationType relationType) => target.dependents.Add((this, relationType));

        // Through positions, scales and the parents' scroll offsets, up to the stage.
        internal Vector2 LocalToGlobal(Vector2 point)
        {
            // Rotation and pivot take no part in this mapping, while FairyGUI's transforms include
            // both.
            point = new Vector2(x + point.x * scale.x, y + point.y * scale.y);
            if (parent?.scrollPane != null) point -= new Vector2(parent.scrollPane.posX, parent.scrollPane.posY);
            return parent != null ? parent.LocalToGlobal(point) : point;
        }

        public Vector2 GlobalToLocal(Vector2 point)
        {
            if (parent != null) point = parent.GlobalToLocal(point);
            if (parent?.scrollPane != null) point += new Vector2(parent.scrollPane.posX, parent.scrollPane.posY);
            return new Vector2((point.x - x) / scale.x, (point.y - y) / scale.y);
        }

        public Vector2 TransformPoint(Vector2 point, GObject targetSpace) => targetSpace.GlobalToLocal(LocalToGlobal(point));

        public Rect TransformRect(Rect rect, GObject targetSpace)
        {
            Vector2 min = TransformPoint(rect.position, targetSpace);
            Vector2 max = TransformPoint(rect.position + rect.size, targetSpace);
            return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }

        public void RemoveFromParent() => parent?.RemoveChild(this);

        /// <summary>Removes the object and destroys its GameObject, whose components get OnDestroy.</summary>
        public virtual void Dispose()
        {
            if (isDisposed) return;
            isDisposed = true;
            RemoveFromParent();
            displayObject.Destroy();
        }

        public Tweener TweenFade(float endValue, float duration) =>
            DOTween.To(() => alpha, value => alpha = value, endValue, duration);
    }

    public class GImage : GObject
    {
    }

    public class GLoader : GObject
    {
        public string url { get; set; }
    }

    public class GTextField : GObject
    {
        public Color color { get; set; }
    }

    public class Controller
    {
        internal Controller(string name, int pageCount)
        {
            this.name = name;
            this.pageCount = pageCount;
        }

        internal string name { get; }

        internal int pageCount { get; }

        internal int selectedIndex { get; private set; }

        /// <summary>
        /// Any index is stored here without a range check; FairyGUI's Controller throws for an
        /// index outside its pages.
        /// </summary>
        public void SetSelectedIndex(int value) => selectedIndex = value;
    }

    public class GComponent : GObject
    {
        internal readonly List<GObject> children = new List<GObject>();
        internal readonly List<Controller> controllers = new List<Controller>();

        public ScrollPane scrollPane { get; internal set; }

        public int numChildren => children.Count;

        public GObject GetChild(string name) => children.Find(c => c.name == name);

        public GObject GetChildAt(int index) => children[index];

        public GObject AddChild(GObject child) => AddChildAt(child, children.Count);

        public GObject AddChildAt(GObject child, int index)
        {
            if (child.parent == this) children.Remove(child);
            else child.RemoveFromParent();
            // An index past the end appends here; FairyGUI throws for an index outside 0 to
            // numChildren.
            children.Insert(Math.Min(index, children.Count), child);
            child.parent = this;
            return child;
        }

        public GObject RemoveChild(GObject child, bool dispose = false)
        {
            if (children.Remove(child)) child.parent = null;
            if (dispose) child.Dispose();
            return child;
        }

        /// <summary>An end index past the last child (or below zero) means the last child.</summary>
        public void RemoveChildren(int beginIndex, int endIndex, bool dispose)
        {
            if (endIndex < 0 || endIndex >= children.Count) endIndex = children.Count - 1;
            for (int i = endIndex; i >= beginIndex; i--) RemoveChild(children[i], dispose);
        }

        public Controller GetController(string name) => controllers.Find(c => c.name == name);

        public void SetBoundsChangedFlag() => scrollPane?.SetBoundsChanged();

        public void EnsureBoundsCorrect() => scrollPane?.EnsureBounds();

        public override void Dispose()
        {
            for (int i = children.Count - 1; i >= 0; i--) children[i].Dispose();
            base.Dispose();
        }
    }

    public class GButton : GComponent
    {
    }

    public class GList : GComponent
    {
    }

    public class GRoot : GComponent
    {
        public static GRoot inst { get; internal set; } = new GRoot();

        internal GRoot()
        {
            // The root starts at a fixed 1080 by 1920; FairyGUI's root follows the screen size.
            SetSize(1080, 1920);
        }

        /// <summary>
        /// The root just takes the design size; FairyGUI works out a content scale factor from the
        /// screen size against the design resolution.
        /// </summary>
        public void SetContentScaleFactor(int designResolutionX, int designResolutionY) =>
            SetSize(designResolutionX, designResolutionY);

        /// <summary>The audio device: a sound prints its name while sound is enabled.</summary>
        public void PlayOneShotSound(AudioClip clip)
        {
            if (Stage.inst.soundEnabled && clip) Console.WriteLine("audio: " + clip.name);
        }

        public void EnableSound() => Stage.inst.EnableSound();

        public void DisableSound() => Stage.inst.DisableSound();
    }

    /// <summary>Scrolls a component's children by dragging: posX and posY stay within the content.</summary>
    public class ScrollPane
    {
        readonly GComponent owner;
        readonly bool horizontal;
        readonly bool vertical;
        readonly bool pageMode;
        Stage.Touch touch;
        Vector2 startPos;
        Vector2 contentSize;
        bool boundsChanged = true;
        float _posX;
        float _posY;

        internal ScrollPane(GComponent owner, string direction, bool pageMode)
        {
            this.owner = owner;
            horizontal = direction != "vertical";
            vertical = direction != "horizontal";
            this.pageMode = pageMode;
            onScrollEnd = new EventListener(owner, "onScrollEnd");
        }

        public EventListener onScrollEnd { get; }

        public float posX { get => _posX; set => _posX = horizontal ? Math.Clamp(value, 0, ScrollSize.x) : 0; }

        public float posY { get => _posY; set => _posY = vertical ? Math.Clamp(value, 0, ScrollSize.y) : 0; }

        public float percX => ScrollSize.x == 0 ? 0 : posX / ScrollSize.x;

        Vector2 ScrollSize
        {
            get
            {
                if (boundsChanged)
                {
                    boundsChanged = false;
                    contentSize = new Vector2(
                        owner.children.Select(c => c.x + c.width * c.scale.x).DefaultIfEmpty(0).Max(),
                        owner.children.Select(c => c.y + c.height * c.scale.y).DefaultIfEmpty(0).Max());
                }
                return new Vector2(Math.Max(0, contentSize.x - owner.width), Math.Max(0, contentSize.y - owner.height));
            }
        }

        public void CancelDragging() => touch = null;

        internal void SetBoundsChanged() => boundsChanged = true;

        internal void EnsureBounds()
        {
            posX = _posX;
            posY = _posY;
        }

        internal void Begin(Stage.Touch newTouch)
        {
            if (touch != null) return;
            touch = newTouch;
            startPos = new Vector2(posX, posY);
        }

        internal void Drag(Stage.Touch movedTouch)
        {
            if (movedTouch != touch || !touch.moved) return;
            posX = startPos.x - (touch.position.x - touch.begin.x);
            posY = startPos.y - (touch.position.y - touch.begin.y);
        }

        // A page pane settles on the nearest page, a page being the pane's own size.
        internal void End(Stage.Touch endedTouch)
        {
            if (endedTouch != touch) return;
            touch = null;
            if (!endedTouch.moved) return;
            // Paging here snaps at once and onScrollEnd fires right away; FairyGUI scrolls to the
            // page with an animation and raises onScrollEnd after it.
            if (pageMode)
            {
                posX = Mathf.Round(posX / owner.width) * owner.width;
                posY = Mathf.Round(posY / owner.height) * owner.height;
            }
            onScrollEnd.Call(null);
        }
    }

    /// <summary>The touch screen. TouchBegin, TouchMove and TouchEnd are the input of the start and the tests.</summary>
    public class Stage : EventDispatcher
    {
        readonly SortedDictionary<int, Touch> touches = new SortedDictionary<int, Touch>();
        internal bool soundEnabled = true;

        Stage()
        {
            onTouchMove = new EventListener(this, "onTouchMove");
            onTouchEnd = new EventListener(this, "onTouchEnd");
        }

        public static Stage inst { get; private set; } = new Stage();

        /// <summary>
        /// Fixed to true here; FairyGUI sets it by platform.
        /// </summary>
        public static bool touchScreen => true;

        public EventListener onTouchMove { get; }

        public EventListener onTouchEnd { get; }

        public int touchCount => touches.Count;

        public int GetAllTouch(int[] result)
        {
            int count = 0;
            foreach (int touchId in touches.Keys.Take(result.Length)) result[count++] = touchId;
            return count;
        }

        public Vector2 GetTouchPosition(int touchId) => touches[touchId].position;

        public void EnableSound() => soundEnabled = true;

        public void DisableSound() => soundEnabled = false;

        /// <summary>A finger down on the target at a point of the stage; onTouchBegin bubbles to GRoot.</summary>
        public void TouchBegin(GObject target, Vector2 position, int touchId)
        {
            Touch touch = new Touch { target = target, begin = position, position = position };
            touches[touchId] = touch;
            for (GObject obj = target; obj != null && touch.pane == null; obj = obj.parent) touch.pane = (obj as GComponent)?.scrollPane;
            touch.pane?.Begin(touch);
            Bubble(target, false, Input(position));
        }

        public void TouchMove(Vector2 position, int touchId)
        {
            Touch touch = touches[touchId];
            touch.position = position;
            Vector2 moved = position - touch.begin;
            if (Math.Abs(moved.x) > UIConfig.touchDragSensitivity || Math.Abs(moved.y) > UIConfig.touchDragSensitivity) touch.moved = true;
            touch.pane?.Drag(touch);
            onTouchMove.Dispatch(Input(position));
        }

        /// <summary>The finger lifts; a touch that did not move past the drag sensitivity clicks its target.</summary>
        public void TouchEnd(int touchId)
        {
            if (!touches.Remove(touchId, out Touch touch)) return;
            onTouchEnd.Dispatch(Input(touch.position));
            touch.pane?.End(touch);
            if (touch.moved || touch.target.isDisposed) return;
            Bubble(touch.target, true, Input(touch.position));
        }

        static InputEvent Input(Vector2 position) => new InputEvent { x = position.x, y = position.y };

        // The chain is taken before any listener runs, so a listener that disposes a window stops nothing.
        static void Bubble(GObject target, bool click, InputEvent inputEvent)
        {
            List<GObject> chain = new List<GObject>();
            for (GObject obj = target; obj != null; obj = obj.parent) chain.Add(obj);
            if (click && chain.Any(o => o is GButton)) GRoot.inst.PlayOneShotSound(UIConfig.buttonSound);
            foreach (GObject obj in chain) (click ? obj._onClick : obj._onTouchBegin)?.Dispatch(inputEvent);
        }

        internal static void Reset()
        {
            inst = new Stage();
            GRoot.inst = new GRoot();
            UIPackage.Reset();
        }

        internal class Touch
        {
            internal GObject target;
            internal Vector2 begin;
            internal Vector2 position;
            internal bool moved;
            internal ScrollPane pane;
        }
    }

    /// <summary>Raises onAction while two touches that began on the host move; scale is the change since the last.</summary>
    public class PinchGesture : EventDispatcher
    {
        float lastDistance;

        public PinchGesture(GObject host)
        {
            this.host = host;
            onAction = new EventListener(this, "onAction");
            host.onTouchBegin.Add(TouchBegin);
        }

        public GObject host { get; }

        public float scale { get; private set; } = 1;

        public EventListener onAction { get; }

        void TouchBegin()
        {
            if (Stage.inst.touchCount != 2) return;
            lastDistance = Distance();
            Stage.inst.onTouchMove.Add(TouchMove);
            Stage.inst.onTouchEnd.Add(TouchEnd);
        }

        void TouchMove()
        {
            float distance = Distance();
            if (Stage.inst.touchCount != 2 || distance == lastDistance || lastDistance == 0) return;
            scale = distance / lastDistance;
            lastDistance = distance;
            onAction.Call(null);
        }

        void TouchEnd()
        {
            Stage.inst.onTouchMove.Remove(TouchMove);
            Stage.inst.onTouchEnd.Remove(TouchEnd);
        }

        static float Distance()
        {
            int[] touchIds = new int[2];
            if (Stage.inst.GetAllTouch(touchIds) < 2) return 0;
            Vector2 between = Stage.inst.GetTouchPosition(touchIds[0]) - Stage.inst.GetTouchPosition(touchIds[1]);
            return (float)Math.Sqrt(between.x * between.x + between.y * between.y);
        }
    }

    /// <summary>Follows a touch that began on the host: onMove with the movement since the last, onEnd when it lifts.</summary>
    public class SwipeGesture : EventDispatcher
    {
        readonly GObject host;
        Vector2 lastPosition;

        public SwipeGesture(GObject host)
        {
            this.host = host;
            onMove = new EventListener(this, "onMove");
            onEnd = new EventListener(this, "onEnd");
            host.onTouchBegin.Add(TouchBegin);
        }

        public Vector2 delta { get; private set; }

        public EventListener onMove { get; }

        public EventListener onEnd { get; }

        void TouchBegin(EventContext context)
        {
            if (Stage.inst.touchCount > 1) return;
            lastPosition = new Vector2(context.inputEvent.x, context.inputEvent.y);
            Stage.inst.onTouchMove.Add(TouchMove);
            Stage.inst.onTouchEnd.Add(TouchEnd);
        }

        void TouchMove(EventContext context)
        {
            Vector2 position = new Vector2(context.inputEvent.x, context.inputEvent.y);
            delta = position - lastPosition;
            lastPosition = position;
            onMove.Call(null);
        }

        void TouchEnd()
        {
            StopFollowing();
            onEnd.Call(null);
        }

        void StopFollowing()
        {
            Stage.inst.onTouchMove.Remove(TouchMove);
            Stage.inst.onTouchEnd.Remove(TouchEnd);
        }

        public void Dispose()
        {
            host.onTouchBegin.Remove(TouchBegin);
            StopFollowing();
        }
    }

    /// <summary>
    /// A package is an XML file read through Resources: its components hold children named by kind
    /// (component, button, text, image, loader, list) and controllers. A string source gives texts keyed
    /// "component" and "component.child".
    /// </summary>
    public class UIPackage
    {
        public delegate void CreateObjectCallback(GObject result);

        static readonly Dictionary<string, UIPackage> packages = new Dictionary<string, UIPackage>();
        static Dictionary<string, string> strings = new Dictionary<string, string>();
        Dictionary<string, XElement> components;

        public static UIPackage AddPackage(string descFilePath)
        {
            XElement root = XElement.Parse(Resources.Load<TextAsset>(descFilePath).text);
            UIPackage package = new UIPackage { components = root.Elements("component").ToDictionary(e => (string)e.Attribute("name")) };
            packages[(string)root.Attribute("name")] = package;
            return package;
        }

        public static void RemoveAllPackages() => packages.Clear();

        public static void SetStringsSource(XML source) =>
            strings = source.element.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value);

        public static GObject CreateObject(string pkgName, string resName) =>
            packages.TryGetValue(pkgName, out UIPackage package) && package.components.TryGetValue(resName, out XElement element)
                ? Build(element, resName, resName)
                : null;

        /// <summary>The object comes to the callback on the next frame.</summary>
        public static void CreateObjectAsync(string pkgName, string resName, CreateObjectCallback callback) =>
            EngineLoop.NextFrame(() => callback(CreateObject(pkgName, resName)));

        internal static void Reset()
        {
            packages.Clear();
            strings.Clear();
        }

        static GObject Build(XElement element, string component, string key)
        {
            GObject obj = element.Name.LocalName switch
            {
                "button" => new GButton(),
                "list" => new GList(),
                "text" => new GTextField(),
                "image" => new GImage(),
                "loader" => new GLoader(),
                _ => new GComponent()
            };
            obj.name = (string)element.Attribute("name");
            obj.xy = new Vector2(Number(element, "x"), Number(element, "y"));
            obj.SetSize(Number(element, "width"), Number(element, "height"));
            obj.visible = (string)element.Attribute("visible") != "false";
            obj.text = strings.TryGetValue(key, out string text) ? text : string.Empty;
            if (obj is GComponent com)
            {
                foreach (XElement child in element.Elements())
                {
                    if (child.Name == "controller") com.controllers.Add(new Controller((string)child.Attribute("name"), (int)child.Attribute("pages")));
                    else com.AddChild(Build(child, component, component + "." + (string)child.Attribute("name")));
                }
                string scroll = (string)element.Attribute("scroll");
                if (scroll != null) com.scrollPane = new ScrollPane(com, scroll, (string)element.Attribute("page") == "true");
            }
            return obj;
        }

        static float Number(XElement element, string attribute) =>
            float.Parse((string)element.Attribute(attribute) ?? "0", CultureInfo.InvariantCulture);
    }
}

namespace FairyGUI.Utils
{
    public class XML
    {
        internal readonly XElement element;

        public XML(string text)
        {
            element = XElement.Parse(text);
        }
    }

    public static class ToolSet
    {
        /// <summary>"#rrggbb" to a colour.</summary>
        public static Color ConvertFromHtmlColor(string str)
        {
            // Only #rrggbb is read, alpha is always 1, and malformed input throws; FairyGUI's
            // ToolSet also reads #aarrggbb and gives black for a string that is too short or lacks
            // the #.
            int rgb = int.Parse(str.Substring(1), NumberStyles.HexNumber);
            return new Color((rgb >> 16 & 0xff) / 255f, (rgb >> 8 & 0xff) / 255f, (rgb & 0xff) / 255f, 1);
        }
    }
}
