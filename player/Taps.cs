// The touch screen's stand-in: the player's `--taps FILE`. One touch a line, done in order, each once its object is
// shown (active, and its collider enabled where it has one), each logged as "taps: LINE":
//   tap PATH          a UI object by its path (or name) among the shown objects, the newest first, once no touch
//                     blocker covers it (UICamera.IsCovered): OnPress true,
//                     OnPress false, OnClick, delivered through UICamera.Notify as NGUI's camera delivers a tap
//   touch NAME        a scene object by its path (or name), on a unit's body: EasyTouch's On_TouchStart, On_SimpleTap, On_TouchUp with it picked
//   drag FROM TO      NGUI drag and drop of FROM onto TO: OnPress, OnDragStart, OnDrag, OnDrop (on TO), OnDragEnd, OnPress false
//   swipe FROM TO     a scene object (a unit by its body) dragged through EasyTouch to TO (a scene object, or a screen point X,Y): the pointer
//                     (Input.mousePosition) on FROM, On_TouchStart, On_DragStart, the pointer on TO, On_Drag, then after a
//                     frame (the game's Update sees the pointer on TO) On_DragEnd, On_TouchUp, each with FROM picked
//   type PATH TEXT    a UIInput's value as the keyboard gives it (onChange), then submitted (onSubmit)
//   key NAME          a key (KeyCode name) down for one frame; Escape is the back button
//   mouse X,Y X2,Y2   the raw mouse (Input): the button pressed with the pointer on screen point X,Y, the pointer moved to
//                     X2,Y2 the next frame and the button released the frame after (the same point twice: a click)
//   pause SECONDS     the app paused (OnApplicationPause true), the time passing, then resumed
//   look [PATH]       (a path may hold spaces) prints the text of every active UILabel and UIInput under PATH, or under every shown view
//                     (and, for a scene object that is not a widget, its position and rotation)
//   wait SECONDS      game time passes
// A line whose object does not show within 30 seconds (game time and wall-clock time both) ends the run: the line is printed and the exit is non-zero.
// Blank lines and lines starting with # are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

class Taps
{
    const float Timeout = 30f;

    class Line
    {
        public string Text, Verb;
        public string[] Args;
        /// <summary>Skipped once the scene the taps began in is left (the --login taps a returning user doesn't get).</summary>
        public bool Optional;
    }

    readonly List<Line> _lines = new List<Line>();
    int _next;
    float _waited, _until = -1f;
    readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();
    string _scene;
    KeyCode? _keyUp;
    Action _dragEnd;

    public bool Failed { get; private set; }
    public bool Done { get { return _next >= _lines.Count; } }
    /// <summary>The line being waited for, or null when all are done.</summary>
    public string Pending { get { return Done ? null : _lines[_next].Text; } }

    public Taps(IEnumerable<string> lines, bool optionalAfterFirst = false)
    {
        foreach (var raw in lines)
        {
            var text = raw.Trim();
            if (text.Length == 0 || text.StartsWith("#")) continue;
            var parts = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            _lines.Add(new Line { Text = text, Verb = parts[0], Args = parts.Skip(1).ToArray(), Optional = optionalAfterFirst && _lines.Count > 0 });
        }
    }

    /// <summary>The taps of a new user logging in, reading through the prologue of the first download; a returning user
    /// gets only the first.</summary>
    public static Taps Login(string nickname)
    {
        return new Taps(new[] { "tap Login/GameStart", "type Popup_NickName/Input " + nickname, "tap Popup_NickName/OK", "tap Popup/OK",
                                "tap Scenario/Next", "tap Scenario/Next", "tap Scenario/Next" }, true);
    }

    /// <summary>Called after each frame: does the next line once its object shows.</summary>
    public void Frame(float dt)
    {
        if (_keyUp != null) { Input.SetKey(_keyUp.Value, false); _keyUp = null; }
        if (_dragEnd != null) { _dragEnd(); _dragEnd = null; }
        if (Done || Failed) return;
        var line = _lines[_next];
        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        if (line.Optional && scene != _scene) { Console.WriteLine("taps: skipped " + line.Text); Next(); return; }
        if (Try(line, dt)) { if (_scene == null) _scene = scene; Next(); return; }
        if (line.Verb == "wait" || line.Verb == "pause") return;
        _waited += dt;
        if (_waited > Timeout && _clock.Elapsed.TotalSeconds > Timeout)
        {
            Failed = true;
            Console.WriteLine("taps: not shown within " + Timeout + " s: " + line.Text);
        }
    }

    void Next() { _next++; _waited = 0f; _until = -1f; _clock.Restart(); }

    bool Try(Line line, float dt)
    {
        var a = line.Args;
        switch (line.Verb)
        {
            case "wait":
            case "pause":
                if (_until < 0f)
                {
                    _until = Seconds(a[0]);
                    Console.WriteLine("taps: " + line.Text);
                    if (line.Verb == "pause") EngineLoop.Pause(true);
                }
                _until -= dt;
                if (_until > 0f) return false;
                if (line.Verb == "pause") EngineLoop.Pause(false);
                return true;
            case "key":
                Log(line);
                _keyUp = (KeyCode)Enum.Parse(typeof(KeyCode), a[0], true);
                Input.SetKey(_keyUp.Value, true);
                return true;
            case "mouse":
            {
                Log(line);
                Func<string, Vector3> point = p => { var xy = p.Split(','); return new Vector3(Seconds(xy[0]), Seconds(xy[1]), 0f); };
                Input.SetMousePosition(point(a[0]));
                Input.SetKey(KeyCode.Mouse0, true);
                _dragEnd = () => { Input.SetMousePosition(point(a[1])); _keyUp = KeyCode.Mouse0; };
                return true;
            }
            case "look":
                if (a.Length > 0 && Shown(string.Join(" ", a)) == null) return false;
                Log(line);
                Look(a.Length > 0 ? string.Join(" ", a) : null);
                return true;
            case "tap":
            {
                var go = Shown(a[0]);
                if (go == null || UICamera.IsCovered(go)) return false;
                Log(line);
                UICamera.Notify(go, "OnPress", true);
                UICamera.Notify(go, "OnPress", false);
                UICamera.Notify(go, "OnClick", null);
                return true;
            }
            case "type":
            {
                var go = Shown(a[0]);
                var input = go != null ? go.GetComponent<UIInput>() : null;
                if (input == null) return false;
                Log(line);
                input.value = string.Join(" ", a.Skip(1).ToArray());
                input.Submit();
                return true;
            }
            case "touch":
            {
                var go = Shown(a[0]);
                if (go == null) return false;
                Log(line);
                var cam = Camera.main;
                var gesture = new Gesture { fingerIndex = 0, pickedObject = go, position = cam != null ? (Vector2)cam.WorldToScreenPoint(Body(go)) : Vector2.zero };
                EasyTouch.RaiseEvent(EasyTouch.EvtType.On_TouchStart, gesture);
                EasyTouch.RaiseEvent(EasyTouch.EvtType.On_SimpleTap, gesture);
                EasyTouch.RaiseEvent(EasyTouch.EvtType.On_TouchUp, gesture);
                return true;
            }
            case "drag":
            {
                var from = Shown(a[0]);
                var to = Shown(a[1]);
                if (from == null || to == null) return false;
                Log(line);
                UICamera.Notify(from, "OnPress", true);
                UICamera.Notify(from, "OnDragStart", null);
                // NGUI's drag is in screen pixels: the move in the UI root's units over its pixel size
                var root = NGUITools.FindInParents<UIRoot>(from);
                var delta = (Vector2)(root != null ? root.transform.InverseTransformVector(to.transform.position - from.transform.position) / root.pixelSizeAdjustment : to.transform.position - from.transform.position);
                UICamera.Notify(from, "OnDrag", delta);
                UICamera.hoveredObject = to;
                UICamera.Notify(to, "OnDrop", from);
                UICamera.Notify(from, "OnDragEnd", null);
                UICamera.Notify(from, "OnPress", false);
                UICamera.hoveredObject = null;
                return true;
            }
            case "swipe":
            {
                var from = Shown(a[0]);
                var point = a[1].Split(',');
                var to = point.Length == 2 ? null : Shown(a[1]);
                if (from == null || (to == null && point.Length != 2)) return false;
                Log(line);
                var cam = Camera.main;
                var gesture = new Gesture { fingerIndex = 0, pickedObject = from, position = cam.WorldToScreenPoint(Body(from)) };
                Input.SetMousePosition(gesture.position);
                EasyTouch.RaiseEvent(EasyTouch.EvtType.On_TouchStart, gesture);
                EasyTouch.RaiseEvent(EasyTouch.EvtType.On_DragStart, gesture);
                gesture.position = to != null ? (Vector2)cam.WorldToScreenPoint(to.transform.position) : new Vector2(Seconds(point[0]), Seconds(point[1]));
                Input.SetMousePosition(gesture.position);
                EasyTouch.RaiseEvent(EasyTouch.EvtType.On_Drag, gesture);
                _dragEnd = () => { EasyTouch.RaiseEvent(EasyTouch.EvtType.On_DragEnd, gesture); EasyTouch.RaiseEvent(EasyTouch.EvtType.On_TouchUp, gesture); };
                return true;
            }
        }
        Console.WriteLine("taps: unknown line: " + line.Text);
        Failed = true;
        return false;
    }

    static void Log(Line line) { Console.WriteLine("taps: " + line.Text); }

    /// <summary>Where a finger touches a unit: its body (its capsule from the centre up), not its feet, at the first point
    /// where no unit in front covers it, as the finger goes where the unit shows.</summary>
    static Vector3 Body(GameObject go)
    {
        var capsule = go.GetComponent<CapsuleCollider>();
        if (capsule == null) return go.transform.position;
        var cam = Camera.main;
        for (float up = 0; cam != null && up < capsule.height / 2; up += capsule.height / 8)
        {
            var at = go.transform.TransformPoint(capsule.center + Vector3.up * up);
            RaycastHit hit;
            if (!Physics.Raycast(cam.ScreenPointToRay(cam.WorldToScreenPoint(at)), out hit, float.PositiveInfinity, 24576) || hit.collider.gameObject == go) return at;
        }
        return go.transform.TransformPoint(capsule.center);
    }

    static float Seconds(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    /// <summary>The newest active object whose path ends with PATH, with its collider enabled where it has one.</summary>
    static GameObject Shown(string path)
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().Reverse().FirstOrDefault(go =>
        {
            var p = PathOf(go.transform);
            if (p != path && !p.EndsWith("/" + path)) return false;
            var colliders = go.GetComponents<Collider>();
            return colliders.Length == 0 || colliders.Any(c => c.enabled);
        });
    }

    /// <summary>The text of each active label and input under PATH (or every root), one line each.</summary>
    static void Look(string path)
    {
        var roots = path != null ? new[] { Shown(path) }.Where(g => g != null)
            : UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().Where(g => g.transform.parent == null);
        foreach (var root in roots)
        {
            if (path != null && root.GetComponent<UIRect>() == null) Console.WriteLine("look: " + PathOf(root.transform) + " at " + root.transform.position + " turned " + root.transform.eulerAngles);
            foreach (var label in root.GetComponentsInChildren<UILabel>())
                if (!string.IsNullOrEmpty(label.text)) Console.WriteLine("look: " + PathOf(label.transform) + ": " + label.text);
            foreach (var input in root.GetComponentsInChildren<UIInput>())
                Console.WriteLine("look: " + PathOf(input.transform) + ": [" + input.value + "]");
        }
    }
}
