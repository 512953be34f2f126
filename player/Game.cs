using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Internal;
using UnityEngine.UI;

/// <summary>
/// Unity's part of a run: starts the engine stand-in with the scene compositions, and carries out
/// the player's typed commands (the same calls the tests make).
/// </summary>
public static class Game
{
    /// <summary>The version server's base URL (--server); null means no server is reached.</summary>
    public static string ServerUrl;
    /// <summary>
    /// True once the engine has had a quit request, such as the Exit dialog's yes.
    /// </summary>
    public static bool Ended => Engine.QuitRequested;

    /// <summary>
    /// Order matters: the engine and the input devices are reset before anything is made.
    /// Initialize methods run before the scene loads, and after-load methods run after it.
    /// </summary>
    public static void Start(string scene = "TitleScene")
    {
        Engine.Reset();
        Mouse.ResetState();
        Keyboard.ResetState();
        // Each run starts with the pointer at the screen's center.
        Mouse.current.MoveTo(new Vector2(Screen.width / 2f, Screen.height / 2f));
        SceneCompositions.Register();
        var assembly = typeof(Datas).Assembly;
        Engine.RunInitializeMethods(assembly);
        Engine.LoadSceneNow(scene);
        Engine.RunAfterSceneLoadMethods(assembly);
        // The first frame runs before the scene is seen, as in Unity: Start has set it up.
        Engine.Frames(1);
    }

    /// <summary>Carries out one typed command and gives what it prints.</summary>
    public static string Run(string line)
    {
        // Runs of spaces give no empty arguments. A blank line prints nothing.
        var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return "";
        // A missing argument throws ArgumentException, which the catch below turns into the
        // printed reply.
        string Arg(int i) => parts.Length > i ? parts[i] : throw new ArgumentException($"{parts[0]}: missing argument");
        // Numbers are read in the invariant culture, so "0.5" works under any locale. A malformed
        // number throws FormatException and is printed like a missing argument.
        float F(int i) => float.Parse(Arg(i), CultureInfo.InvariantCulture);
        try
        {
            switch (parts[0])
            {
                case "frames": Engine.Frames(int.Parse(Arg(1))); return "";
                case "click":
                {
                    // The name is the rest of the line: sound buttons are named with spaces ("Nylon Guitar").
                    var name = Arg(1).Length > 0 ? string.Join(" ", parts.Skip(1)) : "";
                    // The filter runs before any [N] index is applied, so "Name[1]" counts only
                    // active, interactable buttons.
                    var b = Find(name, g => g.GetComponent<Button>() is Button x && x.IsInteractable())?.GetComponent<Button>();
                    if (b == null) return $"click: no active, interactable button named {name}";
                    // Calls the listeners directly: no pointer events are sent, so hover and press
                    // handlers don't run.
                    b.onClick.Invoke();
                    Engine.Frames(1);
                    return "";
                }
                case "enter": return Pointer(Arg(1), "enter");
                case "exit": return Pointer(Arg(1), "exit");
                case "down": return Pointer(Arg(1), "down");
                case "up": return Pointer(Arg(1), "up");
                // drag NAME X Y [HOLD]: the hold count is optional and defaults to 0 frames.
                case "drag": return Drag(Arg(1), new Vector2(F(2), F(3)), parts.Length > 4 ? int.Parse(parts[4]) : 0);
                case "scroll": return Scroll(Arg(1), F(2));
                case "mouse":
                    Mouse.current.MoveTo(new Vector2(F(1), F(2)));
                    Engine.Frames(1);
                    return "";
                case "key":
                {
                    // Shift is taken only when another word follows it. A bare "key shift" tries
                    // "shift" itself as the key name.
                    bool shift = parts.Length > 2 && parts[1] == "shift";
                    if (!Enum.TryParse<Key>(shift ? Arg(2) : Arg(1), true, out var key)) return $"key: unknown key {parts.Last()}";
                    PressKey(key, shift);
                    return "";
                }
                case "select":
                {
                    var d = Find(Arg(1), g => g.GetComponent<TMP_Dropdown>() != null)?.GetComponent<TMP_Dropdown>();
                    // parts[1] exists here, because Arg(1) has already succeeded.
                    if (d == null) return $"select: no active dropdown named {parts[1]}";
                    d.value = int.Parse(Arg(2));
                    Engine.Frames(1);
                    return "";
                }
                case "type":
                {
                    var f = Find(Arg(1), g => g.GetComponent<TMP_InputField>() != null)?.GetComponent<TMP_InputField>();
                    if (f == null) return $"type: no active input field named {parts[1]}";
                    // The text is the rest of the line after the field's name, or empty when
                    // nothing follows.
                    f.text = string.Join(" ", parts.Skip(2));
                    Engine.Frames(1);
                    return "";
                }
                case "slide":
                {
                    var s = Find(Arg(1), g => g.GetComponent<Slider>() != null)?.GetComponent<Slider>();
                    if (s == null) return $"slide: no active slider named {parts[1]}";
                    s.value = F(2);
                    Engine.Frames(1);
                    return "";
                }
                case "toggle":
                {
                    var t = Find(Arg(1), g => g.GetComponent<Toggle>() != null)?.GetComponent<Toggle>();
                    if (t == null) return $"toggle: no active toggle named {parts[1]}";
                    // Any word but "on" turns the toggle off.
                    t.isOn = Arg(2) == "on";
                    Engine.Frames(1);
                    return "";
                }
                case "gaze":
                    // "gaze off" removes the gaze point. Otherwise the next two words are its x
                    // and y.
                    if (parts.Length > 1 && parts[1] == "off") Tobii.Gaming.TobiiAPI.SetGaze(null);
                    else Tobii.Gaming.TobiiAPI.SetGaze(new Vector2(F(1), F(2)));
                    Engine.Frames(1);
                    return "";
                case "show": return Show();
                default: return $"unknown command: {parts[0]}";
            }
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException)
        {
            return e.Message;
        }
        catch (Exception e)
        {
            // As Unity's event system does: a handler's exception is logged and the run goes on.
            Debug.LogException(e);
            return "";
        }
    }

    #region Lookups

    /// <summary>Active objects in hierarchy order, roots in the order they were made.</summary>
    public static IEnumerable<GameObject> ActiveObjects()
    {
        // Depth-first, parent before children. An inactive object ends the walk, so nothing under
        // it is listed.
        IEnumerable<GameObject> Walk(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) yield break;
            yield return t.gameObject;
            foreach (Transform c in t)
                foreach (var g in Walk(c)) yield return g;
        }
        // The root list is copied when this is called. Children are only walked as the result is
        // enumerated.
        return Engine.AllGameObjects().Where(g => g.transform.parent == null).ToList().SelectMany(r => Walk(r.transform));
    }

    /// <summary>
    /// The first active object named NAME; "Outer/NAME" picks one lying under an object named Outer;
    /// "NAME[N]" the N-th (from 0, in hierarchy order) of those so named, for copies sharing a name.
    /// </summary>
    public static GameObject Find(string name, Func<GameObject, bool> fit = null)
    {
        // "Item[2]" gives the name "Item" and n = 2. Brackets that don't hold a number leave the
        // name whole, with n = 0. A negative N skips nothing and acts as 0.
        int n = 0, open = name.LastIndexOf('[');
        if (name.EndsWith("]") && open > 0 && int.TryParse(name.Substring(open + 1, name.Length - open - 2), out n))
            name = name.Substring(0, open);
        // The fit test is applied before Skip, so N counts only matching objects.
        return ActiveObjects().Where(g => Named(g, name.Split('/')) && (fit == null || fit(g))).Skip(n).FirstOrDefault();
    }

    /// <summary>
    /// The last path part must be the object's own name. The earlier parts must appear among its
    /// ancestors in order, though not as direct parents: "A/C" matches C under A/B/C.
    /// </summary>
    private static bool Named(GameObject g, string[] path)
    {
        if (g.name != path[path.Length - 1]) return false;
        int i = path.Length - 2;
        for (var t = g.transform.parent; t != null && i >= 0; t = t.parent)
            if (t.name == path[i]) i--;
        return i < 0;
    }

    /// <summary>The object's screen position: its rect's center on a canvas, else its camera projection.</summary>
    public static Vector2 ScreenPoint(GameObject g)
    {
        var canvas = g.GetComponentInParent<Canvas>();
        var rt = (RectTransform)g.transform;
        if (canvas != null)
        {
            // On an overlay canvas, or on a canvas with no camera, the world point is already in
            // screen pixels.
            var world = rt.TransformPoint(rt.rect.center);
            var root = canvas.rootCanvas;
            return root.renderMode == RenderMode.ScreenSpaceOverlay || root.worldCamera == null ? (Vector2)world : (Vector2)root.worldCamera.WorldToScreenPoint(world);
        }
        var cam = Camera.main;
        var collider = g.GetComponent<Collider>();
        // Off a canvas, the collider's bounds center is used, or else the pivot. With no main
        // camera, the world x and y are returned unchanged.
        var center = collider != null ? collider.bounds.center : g.transform.position;
        return cam != null ? (Vector2)cam.WorldToScreenPoint(center) : (Vector2)center;
    }

    #endregion

    #region Input

    /// <summary>
    /// The object that took the last down. It is kept across commands until an up.
    /// </summary>
    private static GameObject _pressed;

    private static string Pointer(string name, string what)
    {
        var g = Find(name);
        if (g == null) return $"{what}: no active object named {name}";
        var p = ScreenPoint(g);
        Mouse.current.MoveTo(p);
        var data = new PointerEventData(EventSystem.current) { position = p, pointerEnter = g, button = PointerEventData.InputButton.Left };
        switch (what)
        {
            case "enter": ExecuteEvents.ExecuteHierarchy(g, data, ExecuteEvents.pointerEnterHandler); break;
            case "exit": ExecuteEvents.ExecuteHierarchy(g, data, ExecuteEvents.pointerExitHandler); break;
            case "down":
                Mouse.current.leftButton.SetPressed(true);
                data.pressPosition = p;
                // ExecuteHierarchy gives the object that handled the event, or null. Then g itself
                // counts as pressed.
                _pressed = ExecuteEvents.ExecuteHierarchy(g, data, ExecuteEvents.pointerDownHandler) ?? g;
                break;
            case "up":
                Mouse.current.leftButton.SetPressed(false);
                // The up goes to the pressed object. A click follows only when the release is over
                // that object or one of its children, so a down on one button and an up on another
                // gives no click.
                ExecuteEvents.ExecuteHierarchy(_pressed ?? g, data, ExecuteEvents.pointerUpHandler);
                if (_pressed != null && (g.transform.IsChildOf(_pressed.transform) || g == _pressed))
                    ExecuteEvents.ExecuteHierarchy(_pressed, data, ExecuteEvents.pointerClickHandler);
                _pressed = null;
                break;
        }
        Engine.Frames(1);
        return "";
    }

    /// <summary>Drags NAME to the screen point in five moves, then holds it there for hold frames before letting go.</summary>
    private static string Drag(string name, Vector2 to, int hold = 0)
    {
        var g = Find(name);
        if (g == null) return $"drag: no active object named {name}";
        var from = ScreenPoint(g);
        Mouse.current.MoveTo(from);
        Mouse.current.leftButton.SetPressed(true);
        var data = new PointerEventData(EventSystem.current) { position = from, pressPosition = from, pointerPress = g, button = PointerEventData.InputButton.Left };
        // The object that takes begin-drag receives every later drag and the end-drag.
        var target = ExecuteEvents.ExecuteHierarchy(g, data, ExecuteEvents.beginDragHandler) ?? g;
        data.pointerDrag = target;
        data.dragging = true;
        Engine.Frames(1);
        // Each step moves a fifth of the way. From (0,0) to (100,50) the points are (20,10),
        // (40,20) … (100,50), each with delta (20,10). A drag takes 7 + hold frames in all.
        const int steps = 5;
        for (int i = 1; i <= steps; i++)
        {
            var p = Vector2.Lerp(from, to, i / (float)steps);
            data.delta = p - data.position;
            data.position = p;
            Mouse.current.MoveTo(p);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.dragHandler);
            Engine.Frames(1);
        }
        if (hold > 0) Engine.Frames(hold);
        data.dragging = false;
        Mouse.current.leftButton.SetPressed(false);
        ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.endDragHandler);
        Engine.Frames(1);
        return "";
    }

    private static string Scroll(string name, float dy)
    {
        var g = Find(name);
        if (g == null) return $"scroll: no active object named {name}";
        var p = ScreenPoint(g);
        Mouse.current.MoveTo(p);
        // The scroll is set for one frame only, then cleared, so it isn't read again on later
        // frames.
        Mouse.current.SetScroll(new Vector2(0f, dy));
        var data = new PointerEventData(EventSystem.current) { position = p, scrollDelta = new Vector2(0f, dy) };
        ExecuteEvents.ExecuteHierarchy(g, data, ExecuteEvents.scrollHandler);
        Engine.Frames(1);
        Mouse.current.SetScroll(Vector2.zero);
        return "";
    }

    /// <summary>Presses the key for one frame and releases it on the next, Shift held if asked.</summary>
    public static void PressKey(Key key, bool shift)
    {
        var kb = Keyboard.current;
        if (shift) kb.leftShiftKey.SetPressed(true);
        // The key is down for exactly one frame. Shift is let go without a frame of its own, so
        // its release is first seen on the next command's frame.
        kb[key].SetPressed(true);
        Engine.Frames(1);
        kb[key].SetPressed(false);
        Engine.Frames(1);
        if (shift) kb.leftShiftKey.SetPressed(false);
    }

    #endregion

    private static string Show()
    {
        // The scene name comes first, then one "name: text" line per enabled, non-empty text.
        // Newlines become " | ", so each text stays on one line.
        var sb = new StringBuilder(Engine.ActiveSceneName);
        foreach (var g in ActiveObjects())
            foreach (var t in g.GetComponents<TMP_Text>())
                if (t.enabled && !string.IsNullOrEmpty(t.text)) sb.Append('\n').Append(g.name).Append(": ").Append(t.text.Replace("\n", " | "));
        return sb.ToString();
    }
}
