// Stand-in for the Unity engine, with only the members that the plug-in and its host call. GUI
// draws nothing: it records each draw call as a line of text.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public enum KeyCode
{
    None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, LeftShift, LeftControl, LeftAlt, Mouse0, Mouse1
}

public class Object
{
    public string name;

    /// <summary>
    /// Here Destroy removes a component from its GameObject at once and does nothing for a
    /// GameObject. Unity waits until the end of the frame and also destroys GameObjects.
    /// </summary>
    public static void Destroy(Object obj)
    {
        Component component = obj as Component;
        if (component != null) component.gameObject.Components.Remove(component);
    }
}

public class GameObject : Object
{
    internal static List<GameObject> Live = new List<GameObject>();
    internal List<Component> Components = new List<Component>();

    public GameObject() { Live.Add(this); }

    // As in the engine, a component's Awake runs as it is added.
    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T();
        component.gameObject = this;
        Components.Add(component);
        Application.Send(component, "Awake");
        return component;
    }

    public T GetComponent<T>() where T : Component
    {
        foreach (Component c in Components) { if (c is T) return (T)c; }
        return null;
    }
}

public class Component : Object
{
    public GameObject gameObject;

    public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
}

public class MonoBehaviour : Component { }

public class CanvasGroup : Component
{
    public float alpha = 1f;
    public bool blocksRaycasts;
    public bool interactable;
}

public static class Application
{
    public static bool isFocused = true;

    // Runs a frame: Update on each live MonoBehaviour, then OnGUI for a Layout and a Repaint event.
    public static void RunFrame()
    {
        GUI.Drawn.Clear();
        // Only Awake, on adding, and Update and OnGUI are ever sent here. Unity also calls Start
        // before a component's first Update, and LateUpdate after Update.
        SendAll("Update");
        Event.current = new Event { type = EventType.Layout };
        SendAll("OnGUI");
        Event.current.type = EventType.Repaint;
        SendAll("OnGUI");
        Time.frameCount++;
    }

    // Ends the scene: no GameObject of it runs again.
    public static void Quit() { GameObject.Live.Clear(); }

    static void SendAll(string message)
    {
        foreach (GameObject go in GameObject.Live.ToArray())
        {
            foreach (Component c in go.Components.ToArray()) { if (c is MonoBehaviour) Send(c, message); }
        }
    }

    internal static void Send(Component c, string message)
    {
        MethodInfo m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (m != null) m.Invoke(c, null);
    }
}

public static class Input
{
    static HashSet<KeyCode> _held = new HashSet<KeyCode>();
    static HashSet<KeyCode> _heldBefore = new HashSet<KeyCode>();
    static float _mouseX;
    static float _mouseY;

    // Set by the host before each frame: the keys held in it and the mouse axes.
    public static void Set(IEnumerable<KeyCode> held, float mouseX, float mouseY)
    {
        _heldBefore = _held;
        _held = new HashSet<KeyCode>(held);
        _mouseX = mouseX;
        _mouseY = mouseY;
    }

    public static bool GetKey(KeyCode key) { return _held.Contains(key); }

    public static bool GetKeyDown(KeyCode key) { return _held.Contains(key) && !_heldBefore.Contains(key); }

    /// <summary>
    /// Any axis but the two mouse axes reads 0 here, where Unity throws an ArgumentException for an
    /// axis its input manager does not define.
    /// </summary>
    public static float GetAxisRaw(string axisName)
    {
        if (axisName == "Mouse X") return _mouseX;
        return axisName == "Mouse Y" ? _mouseY : 0f;
    }
}

public static class Time { public static int frameCount; }

public static class Screen
{
    /// <summary>
    /// The screen size is a fixed, settable value here, 1920 by 1080 until changed, not read from
    /// the window as in Unity.
    /// </summary>
    public static int width = 1920;
    public static int height = 1080;
}

public enum EventType { Layout, Repaint }

public class Event
{
    public static Event current;
    public EventType type;
}

public struct Vector2
{
    public float x;
    public float y;
    public static Vector2 zero;

    public Vector2(float x, float y) { this.x = x; this.y = y; }

    public float magnitude { get { return MathF.Sqrt(x * x + y * y); } }

    public static Vector2 ClampMagnitude(Vector2 v, float maxLength)
    {
        return v.magnitude > maxLength ? v * (maxLength / v.magnitude) : v;
    }

    public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }

    public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
}

public static class Mathf
{
    public const float Rad2Deg = 180f / MathF.PI;
    public const float Deg2Rad = MathF.PI / 180f;

    public static float Min(float a, float b) { return MathF.Min(a, b); }
    public static float Atan2(float y, float x) { return MathF.Atan2(y, x); }
    public static float Sin(float f) { return MathF.Sin(f); }
    public static float Cos(float f) { return MathF.Cos(f); }
    public static int FloorToInt(float f) { return (int)MathF.Floor(f); }
    public static int RoundToInt(float f) { return (int)MathF.Round(f); }
}

public struct Rect
{
    public float x;
    public float y;
    public float width;
    public float height;

    public Rect(float x, float y, float width, float height)
    {
        this.x = x; this.y = y; this.width = width; this.height = height;
    }

    public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } }

    public override string ToString() { return FormattableString.Invariant($"({x:0.##}, {y:0.##}, {width:0.##}, {height:0.##})"); }
}

public struct Color
{
    public float r;
    public float g;
    public float b;
    public float a;
    public static Color white = new Color(1f, 1f, 1f, 1f);
    public static Color black = new Color(0f, 0f, 0f, 1f);

    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

    public override string ToString() { return FormattableString.Invariant($"RGBA({r:0.##}, {g:0.##}, {b:0.##}, {a:0.##})"); }
}

public class Texture2D : Object
{
    public static Texture2D whiteTexture = new Texture2D(1, 1) { name = "white" };
    public int width;
    public int height;

    public Texture2D(int width, int height) { this.width = width; this.height = height; }
}

public class Sprite : Object
{
    public Texture2D texture;
    public Rect textureRect;

    public Sprite(Texture2D texture, Rect textureRect) { this.texture = texture; this.textureRect = textureRect; }
}

public enum TextAnchor { MiddleCenter }

public enum FontStyle { Bold }

public class GUIStyle
{
    public TextAnchor alignment;
    public FontStyle fontStyle;
    public int fontSize;

    public GUIStyle() { }

    /// <summary>
    /// This copy constructor ignores its argument, so the new style starts from defaults, where
    /// Unity copies the given style's settings.
    /// </summary>
    public GUIStyle(GUIStyle other) { }
}

public class GUISkin { public GUIStyle label = new GUIStyle(); }

public static class GUI
{
    public static Color color = Color.white;
    public static GUISkin skin = new GUISkin();
    // This frame's draw calls, a line each, for the host to print.
    public static List<string> Drawn = new List<string>();

    public static void DrawTexture(Rect position, Texture2D image)
    {
        Drawn.Add("texture " + image.name + " " + position + " " + color);
    }

    public static void DrawTextureWithTexCoords(Rect position, Texture2D image, Rect texCoords)
    {
        Drawn.Add("texture " + image.name + " " + position + " uv " + texCoords + " " + color);
    }

    public static void Label(Rect position, string text, GUIStyle style)
    {
        Drawn.Add("label \"" + text + "\" " + position + " " + color + " size " + style.fontSize);
    }
}
