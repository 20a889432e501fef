// Stand-in for the engine (UnityEngine.dll): a small immediate-mode GUI. Controls answer the
// player's input of the frame and every control drawn is recorded so the start program can print
// the window. Only the members the plug-in calls, written from its callers; not the engine's code.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { name = string.Empty; normal = new GUIStyleState(); hover = new GUIStyleState(); }
        public GUIStyle(GUIStyle other)
        {
            name = other.name; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            normal = other.normal; hover = other.hover;
        }
        public string name { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; }
        public GUIStyleState hover { get; set; }
        /// <summary>The skin's style of that name.</summary>
        public static implicit operator GUIStyle(string styleName) { GUIStyle s = new GUIStyle(); s.name = styleName; return s; }
    }

    public class GUI
    {
        public delegate void WindowFunction(int id);

        public static bool enabled { get; set; }
        public static Color color { get; set; }
        public static Color backgroundColor { get; set; }

        /// <summary>The window's function runs after OnGUI returns, as in the engine; the rect a drag moved comes back.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            return Gui.AddWindow(id, clientRect, func, text);
        }
        public static void DragWindow() { Gui.DragWindow(); }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Rect r;
            // Here, as in every control of this stub, the style argument is ignored; in Unity it
            // decides how the control looks.
            bool hit = Gui.Control("Button", text, null, position, out r);
            if (hit) Gui.Use();
            return hit;
        }
        public static bool RepeatButton(Rect position, string text, GUIStyle style)
        {
            Rect r;
            if (Gui.Control("RepeatButton", text, null, position, out r)) { Gui.Use(); Gui.hot = r; return true; }
            return Gui.IsHot(r) && enabled;
        }
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Rect r;
            Gui.Control("Label", text, null, position, out r);
        }
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
        {
            Rect r;
            if (Gui.Control("Toggle", text, value ? "on" : "off", position, out r)) { Gui.Use(); return !value; }
            return value;
        }
        public static string TextField(Rect position, string text, GUIStyle style)
        {
            Rect r;
            if (Gui.Control("TextField", text, null, position, out r)) { Gui.Use(); Gui.focus = r; }
            if (!enabled || Gui.layout || !Gui.Same(Gui.focus, r)) return text;
            foreach (char c in Player.typed)
                text = c == '\b' ? (text.Length > 0 ? text.Substring(0, text.Length - 1) : text) : text + c;
            Gui.Shows(text, null);
            return text;
        }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            Rect r;
            if (Gui.Control("Slider", null, value.ToString("0.###"), position, out r)) { Gui.Use(); Gui.hot = r; }
            if (!enabled || !Gui.IsHot(r)) return value;
            value = leftValue + (rightValue - leftValue) * Mathf.Clamp01((Player.mouse.x - r.x) / r.width);
            Gui.Shows(null, value.ToString("0.###"));
            return value;
        }
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style)
        {
            int rows = (texts.Length + xCount - 1) / Math.Max(1, xCount);
            float w = position.width / xCount, h = position.height / Math.Max(1, rows);
            for (int i = 0; i < texts.Length; i++)
            {
                Rect r;
                if (Gui.Control("Item", texts[i], null, new Rect(position.x + i % xCount * w, position.y + i / xCount * h, w, h), out r))
                {
                    Gui.Use();
                    selected = i;
                }
            }
            return selected;
        }
        public static void DrawTexture(Rect position, Texture image)
        {
            Rect r;
            // This stub draws no image and only records the texture's name, unlike Unity, which
            // draws the texture stretched to fill the rect.
            Gui.Control("Texture", image == null ? "(none)" : image.name, null, position, out r);
        }

        public static void BeginGroup(Rect position) { Gui.Push(position, new Vector2(0, 0)); }
        public static void BeginGroup(Rect position, string text, GUIStyle style)
        {
            Rect r;
            Gui.Control("Group", text, null, position, out r);
            Gui.Push(position, new Vector2(0, 0));
        }
        public static void EndGroup() { Gui.Pop(); }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            // This stub draws no scrollbars and ignores both alwaysShow flags, unlike Unity, which
            // draws them when the content is larger than the view or a flag asks for them; here
            // only the wheel scrolls, and only vertically.
            Rect r = Gui.ToScreen(position);
            if (Player.wheel != 0 && Gui.Targets() && r.Contains(Player.mouse))
                scrollPosition.y = Mathf.Clamp(scrollPosition.y - Player.wheel * 200f, 0f, Math.Max(0f, viewRect.height - position.height));
            Gui.Push(position, new Vector2(viewRect.x - scrollPosition.x, viewRect.y - scrollPosition.y));
            return scrollPosition;
        }
        public static void EndScrollView() { Gui.Pop(); }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>One control as drawn in the last frame, in screen pixels from the top-left corner.</summary>
    public sealed class GuiControl
    {
        public string Window;
        public string Kind;
        public string Text;
        public string Value;
        public Rect Rect;
        public bool Enabled;
        public Color Color;
    }

    public static class Gui
    {
        sealed class Win { public int id; public Rect rect; public GUI.WindowFunction func; public string title; }

        /// <summary>The controls drawn in the last finished frame, in drawing order.</summary>
        public static List<GuiControl> LastFrame = new List<GuiControl>();
        static List<GuiControl> current = new List<GuiControl>();
        static List<Win> windows = new List<Win>(), lastWindows = new List<Win>();
        static readonly Stack<Vector2> origins = new Stack<Vector2>();
        static readonly Stack<Rect> clips = new Stack<Rect>();
        static readonly Dictionary<int, Vector2> moved = new Dictionary<int, Vector2>();
        static Win win;
        static int target = int.MinValue, dragging = int.MinValue;
        static Vector2 dragFrom;
        static bool used;
        internal static bool layout;
        internal static Rect focus, hot;

        internal static void BeginFrame(bool layoutPass)
        {
            layout = layoutPass;
            current = new List<GuiControl>();
            windows = new List<Win>();
            win = null;
            used = false;
            GUI.enabled = true;
            GUI.color = GUI.backgroundColor = Color.white;
            origins.Clear(); clips.Clear();
            origins.Push(new Vector2(0, 0));
            clips.Push(new Rect(0, 0, Screen.width, Screen.height));
            // The mouse goes to the topmost window under it, as laid out in the last frame.
            if (Player.down[0] || Player.down[1] || Player.wheel != 0 || !Player.held[0])
            {
                target = int.MinValue;
                foreach (Win w in lastWindows) if (w.rect.Contains(Player.mouse)) target = w.id;
            }
            if (Player.down[0] && !layout) focus = new Rect();
            if (!Player.held[0]) { hot = new Rect(); dragging = int.MinValue; }
        }

        internal static void EndFrame()
        {
            foreach (Win w in windows.ToArray())
            {
                win = w;
                GUI.enabled = true;
                GUI.color = GUI.backgroundColor = Color.white;
                Record("Window", w.title, null, w.rect);
                origins.Push(new Vector2(w.rect.x, w.rect.y));
                clips.Push(w.rect);
                try { w.func(w.id); }
                catch (Exception e) { Engine.Log(e); }
                origins.Pop(); clips.Pop();
            }
            win = null;
            if (layout) return;
            lastWindows = windows;
            LastFrame = current;
        }

        internal static Rect AddWindow(int id, Rect rect, GUI.WindowFunction func, string title)
        {
            Vector2 d;
            if (moved.TryGetValue(id, out d)) { rect.x += d.x; rect.y += d.y; moved.Remove(id); }
            windows.RemoveAll(w => w.id == id);
            windows.Add(new Win { id = id, rect = rect, func = func, title = title });
            return rect;
        }

        internal static void DragWindow()
        {
            if (win == null || layout) return;
            if (Player.down[0] && !used && Targets() && win.rect.Contains(Player.mouse)) { used = true; dragging = win.id; dragFrom = Player.mouse; }
            if (dragging != win.id || !Player.held[0]) return;
            Vector2 d;
            moved.TryGetValue(win.id, out d);
            moved[win.id] = new Vector2(d.x + Player.mouse.x - dragFrom.x, d.y + Player.mouse.y - dragFrom.y);
            dragFrom = Player.mouse;
        }

        internal static bool Targets() { return !layout && (win == null ? int.MinValue : win.id) == target; }
        internal static void Use() { used = true; }
        /// <summary>The control just drawn shows what its input made of it.</summary>
        internal static void Shows(string text, string value)
        {
            if (current.Count == 0) return;
            if (text != null) current[current.Count - 1].Text = text;
            if (value != null) current[current.Count - 1].Value = value;
        }
        internal static bool Same(Rect a, Rect b) { return a.width > 0 && a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
        internal static bool IsHot(Rect r) { return !layout && Same(hot, r) && Player.held[0]; }

        internal static Rect ToScreen(Rect local)
        {
            Vector2 o = origins.Peek();
            return new Rect(local.x + o.x, local.y + o.y, local.width, local.height);
        }

        internal static void Push(Rect local, Vector2 scroll)
        {
            Rect r = ToScreen(local);
            origins.Push(new Vector2(r.x + scroll.x, r.y + scroll.y));
            clips.Push(Intersect(clips.Peek(), r));
        }
        internal static void Pop() { origins.Pop(); clips.Pop(); }

        static Rect Intersect(Rect a, Rect b)
        {
            float x = Math.Max(a.x, b.x), y = Math.Max(a.y, b.y);
            return new Rect(x, y, Math.Max(0, Math.Min(a.xMax, b.xMax) - x), Math.Max(0, Math.Min(a.yMax, b.yMax) - y));
        }

        static GuiControl Record(string kind, string text, string value, Rect r)
        {
            GuiControl c = new GuiControl { Window = win == null ? string.Empty : win.title, Kind = kind, Text = text, Value = value, Rect = r, Enabled = GUI.enabled, Color = GUI.color };
            current.Add(c);
            return c;
        }

        /// <summary>Records the control when any of it is visible; true when the left button went down on it this frame.</summary>
        internal static bool Control(string kind, string text, string value, Rect local, out Rect screen)
        {
            screen = ToScreen(local);
            Rect visible = Intersect(clips.Peek(), screen);
            if (visible.width <= 0 || visible.height <= 0) return false;
            Record(kind, text, value, visible);
            return GUI.enabled && Player.down[0] && !used && Targets() && visible.Contains(Player.mouse);
        }
    }
}
