/*
 * Adds a hold-to-open radial selector for the local character's quickslots. Update opens the ring
 * on the hotkey's key-down, adds up raw mouse motion into a clamped vector, and maps that vector's
 * angle to a wedge with Pick. On key release, Update fires the chosen slot through the quickslot
 * manager, while OnGUI draws the ring from the same _slots, _hover and _accum state. Harmony
 * patches read the static Open flag to block the stock quickslot hotkeys, camera look and attack
 * inputs while the ring is up. Another patch hides the stock quickslot panel through a CanvasGroup
 * while HideStockBar is set.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The plugin id here is the same string used as the Harmony instance id in Awake.
/// </summary>
[BepInPlugin("com.evraro.radialquickslots", "Radial Quickslots", "0.5.0")]
public class RadialHotbar : BaseUnityPlugin
{
    /// <summary>
    /// This flag is shared with every patch class below. Update sets it true on open, and it goes
    /// false through Close or when the character, manager or menu state forces the ring shut.
    /// </summary>
    public static bool Open;
    /// <summary>
    /// Set in Awake; until then SwallowStockQuickSlots returns false, so stock hotkeys are never
    /// blocked.
    /// </summary>
    public static RadialHotbar Instance;

    ConfigEntry<KeyboardShortcut> _key;
    ConfigEntry<bool> _includeItems;
    /// <summary>
    /// Public and static because HideStockBarPatch reads it, and that patch treats a null entry as
    /// off.
    /// </summary>
    public static ConfigEntry<bool> HideStockBar;
    ConfigEntry<float> _deadzone;
    ConfigEntry<float> _dragRange;
    ConfigEntry<float> _sens;
    ConfigEntry<float> _uiScale;
    ConfigEntry<float> _ringRadius;
    ConfigEntry<float> _slotSize;
    ConfigEntry<float> _slotOpacity;
    /// <summary>
    /// Frame number of the last Close; -1 matches no real frame.
    /// </summary>
    static int _closedFrame = -1;

    /// <summary>
    /// Virtual cursor offset from the ring center, in drag units. It is reset on each open and
    /// clamped to DragRange in magnitude.
    /// </summary>
    Vector2 _accum = Vector2.zero;
    /// <summary>
    /// Index into _slots, not a quickslot number; -1 means the cursor is inside the deadzone.
    /// </summary>
    int _hover = -1;
    /// <summary>
    /// Maps wedge index to quickslot index; rebuilt on every open.
    /// </summary>
    int[] _slots = new int[] { 0, 1, 2, 3, 4, 5, 6, 7 };
    GUIStyle _label;

    void Awake()
    {
        Instance = this;
        _key = Config.Bind("General", "Hotkey", new KeyboardShortcut(KeyCode.Q),
            "Hold to open the radial, drag the mouse toward a slot, release to use it. "
            + "While the radial is open (or this key is held) the game's own quickslot "
            + "hotkeys are swallowed, so whatever key you pick here takes precedence "
            + "over the stock binding.");
        // The extra wedges are used only when the manager reports at least 11 quickslots.
        _includeItems = Config.Bind("General", "IncludeItemSlots", false, "Add the 3 item slots (8-10) as extra wedges");
        HideStockBar = Config.Bind("General", "HideStockBar", true, "Hide the game's on-screen quickslot bar");
        _deadzone = Config.Bind("Selection", "Deadzone", 35f, new ConfigDescription(
            "How far you must drag before a slot is selected. Releasing inside the deadzone does nothing. "
            + "Values at or above Drag Range are clamped just below it.", new AcceptableValueRange<float>(0f, 140f)));
        _dragRange = Config.Bind("Selection", "DragRange", 140f, new ConfigDescription(
            "Maximum drag distance (the cursor stops at this range). Smaller = less mouse travel to reach the edge.", new AcceptableValueRange<float>(40f, 400f)));
        _sens = Config.Bind("Selection", "Sensitivity", 6f, new ConfigDescription("Mouse sensitivity while the radial is open.", new AcceptableValueRange<float>(0.5f, 20f)));
        _uiScale = Config.Bind("Appearance", "UIScale", 1.0f, new ConfigDescription(
            "Overall size multiplier for the radial (slots, ring, text).", new AcceptableValueRange<float>(0.5f, 2.5f)));
        _ringRadius = Config.Bind("Appearance", "RingRadius", 210f, new ConfigDescription(
            "Distance of the slots from the center, in pixels at 1080p.", new AcceptableValueRange<float>(100f, 450f)));
        _slotSize = Config.Bind("Appearance", "SlotSize", 104f, new ConfigDescription(
            "Size of each slot box, in pixels at 1080p.", new AcceptableValueRange<float>(40f, 200f)));
        _slotOpacity = Config.Bind("Appearance", "SlotOpacity", 0.55f, new ConfigDescription(
            "Opacity of the unselected slot backgrounds.", new AcceptableValueRange<float>(0f, 1f)));

        // PatchAll applies every HarmonyPatch class in this assembly, which covers all the patch
        // classes below.
        new Harmony("com.evraro.radialquickslots").PatchAll();
        Logger.LogInfo("Radial Quickslots loaded");
    }

    /// <summary>
    /// Looked up fresh on each use and may be null, so every caller checks it.
    /// </summary>
    internal Character Local { get { return CharacterManager.Instance.GetFirstLocalCharacter(); } }

    static bool MenuFocused(Character ch)
    {
        return ch.CharacterUI != null && ch.CharacterUI.IsMenuFocused;
    }

    /// <summary>
    /// An empty modifier list yields true, and keys held beyond the listed modifiers do not block
    /// the shortcut.
    /// </summary>
    static bool ModsHeld(KeyboardShortcut sc)
    {
        foreach (KeyCode m in sc.Modifiers) { if (!Input.GetKey(m)) return false; }
        return true;
    }

    // Called from the patched LocalCharacterControl.UpdateQuickSlots. Returning
    // true makes that method skip its whole body.
    public static bool SwallowStockQuickSlots()
    {
        if (Instance == null) return false;
        Character ch = Instance.Local;
        if (ch == null || MenuFocused(ch)) return false;

        // While the radial is open, or on the same frame it closed, the
        // stock bar must not fire.
        if (Open || Time.frameCount == _closedFrame) return true;

        // Idle: while our key is held, the stock bar yields too.
        KeyboardShortcut sc = Instance._key.Value;
        // With no main key bound, the stock bar is never blocked while idle.
        return sc.MainKey != KeyCode.None && Input.GetKey(sc.MainKey) && ModsHeld(sc);
    }

    void Close(bool fire, Character ch, int slot)
    {
        Open = false;
        // Recording the frame lets SwallowStockQuickSlots keep blocking the stock handler for the
        // rest of this frame, even though Open is already false.
        _closedFrame = Time.frameCount;
        // A slot of -1 closes the ring without using anything.
        if (fire && slot >= 0 && ch != null && ch.QuickSlotMngr != null)
            ch.QuickSlotMngr.QuickSlotInput(slot);
    }

    void Update()
    {
        Character ch = Local;
        // Dropping Open directly, rather than through Close, leaves _closedFrame unchanged.
        if (ch == null) { Open = false; return; }
        CharacterQuickSlotManager mgr = ch.QuickSlotMngr;
        if (mgr == null) { Open = false; return; }

        KeyboardShortcut sc = _key.Value;
        KeyCode key = sc.MainKey;

        // Never surface while a menu is up; close if we somehow did.
        if (Open && MenuFocused(ch)) { Open = false; return; }

        // Open on key down. No focus gating here: that's what lets the
        // first press after alt-tabbing work, rather than needing one press
        // to focus the window and a second to do anything.
        if (!Open && key != KeyCode.None && Input.GetKeyDown(key) && ModsHeld(sc) && !MenuFocused(ch))
        {
            // The wedge list is fixed at open time, so toggling IncludeItemSlots takes effect on
            // the next open.
            _slots = (_includeItems.Value && mgr.QuickSlotCount >= 11)
                ? new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }
                : new int[] { 0, 1, 2, 3, 4, 5, 6, 7 };
            _accum = Vector2.zero;
            _hover = -1;
            Open = true;
        }

        if (Open)
        {
            // Losing window focus or clearing the hotkey cancels the ring without firing a slot.
            if (!Application.isFocused || key == KeyCode.None) { Close(false, ch, -1); return; }

            float range = _dragRange.Value;
            // Keeps the deadzone below the reachable range: with Deadzone 140 and DragRange 140 it
            // becomes 139, so a slot can still be selected at full drag.
            float deadzone = Mathf.Min(_deadzone.Value, range - 1f);

            // Raw axis deltas are scaled by sensitivity and summed across frames. For example, 2
            // units of Mouse X at sensitivity 6 moves the cursor 12.
            _accum += new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y")) * _sens.Value;
            _accum = Vector2.ClampMagnitude(_accum, range);
            _hover = Pick(_accum, _slots.Length, deadzone);

            // Releasing the main key fires the hovered wedge, translated through _slots into the
            // real quickslot index.
            if (!Input.GetKey(key)) { Close(true, ch, _hover >= 0 ? _slots[_hover] : -1); }
        }
    }

    /// <summary>
    /// Atan2(x, y) measures the angle clockwise from straight up, and the half-step offset centers
    /// wedge 0 on up. With n = 8 the step is 45: (1,1) gives 45°, (45+22.5)/45 = 1.5, so wedge 1;
    /// (-0.1,1) gives about 354.3°, which wraps to 16.8 and yields wedge 0.
    /// </summary>
    static int Pick(Vector2 v, int n, float deadzone)
    {
        if (v.magnitude < deadzone) return -1;
        float angle = Mathf.Atan2(v.x, v.y) * Mathf.Rad2Deg;
        if (angle < 0) angle += 360f;
        float step = 360f / n;
        return Mathf.FloorToInt(((angle + step * 0.5f) % 360f) / step);
    }

    void OnGUI()
    {
        if (!Open) return;
        // Drawing only on Repaint avoids drawing again on the layout and input events OnGUI also
        // receives.
        if (Event.current.type != EventType.Repaint) return;
        Character ch = Local;
        if (ch == null) return;
        CharacterQuickSlotManager mgr = ch.QuickSlotMngr;
        if (mgr == null) return;

        // Scale is relative to a 1080-pixel-tall screen. At 1440p with UIScale 1, s is about
        // 1.333, so a 104 px slot draws about 139 px.
        float s = Screen.height / 1080f * _uiScale.Value;
        float sz = _slotSize.Value * s;
        float rad = _ringRadius.Value * s;
        Vector2 center = new Vector2(Screen.width / 2f, Screen.height / 2f);
        if (_label == null)
            _label = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
        _label.fontSize = Mathf.RoundToInt(22 * s);

        string hoverName = null;
        for (int i = 0; i < _slots.Length; i++)
        {
            float ang = (360f / _slots.Length) * i * Mathf.Deg2Rad;
            // GUI y grows downward, so -cos puts wedge 0 above center and sin places higher
            // indices clockwise, matching Pick's wedge order.
            Vector2 p = center + new Vector2(Mathf.Sin(ang), -Mathf.Cos(ang)) * rad;
            Rect box = new Rect(p.x - sz / 2f, p.y - sz / 2f, sz, sz);

            // Background uses Unity's built-in blank texture.
            bool sel = i == _hover;
            GUI.color = sel ? new Color(1f, 0.85f, 0.3f, 0.9f) : new Color(0f, 0f, 0f, _slotOpacity.Value);
            GUI.DrawTexture(box, Texture2D.whiteTexture);

            QuickSlot qs = mgr.GetQuickSlot(_slots[i]);
            // Free slots, or slots the manager returns as null, show only the background.
            Item it = (qs != null && !qs.IsFree) ? qs.ActiveItem : null;
            Sprite icon = it != null ? it.QuickSlotIcon : null;
            if (icon != null)
            {
                Texture2D tex = icon.texture;
                Rect tr = icon.textureRect;
                float ar = tr.width / tr.height;
                // Fit the icon inside the slot without cutting it off.
                float inset = sz - 12f * s;
                float wfit = inset; float hfit = wfit;
                // Shrinks the short side to keep the aspect ratio. For example, with ar = 2 and
                // inset 92, the icon draws at 92 by 46.
                if (ar > 1f) hfit = wfit / ar; else wfit = hfit * ar;
                Rect fit = new Rect(box.center.x - wfit / 2f, box.center.y - hfit / 2f, wfit, hfit);
                // Locked slots draw their icon at 40% opacity.
                GUI.color = qs.IsLocked ? new Color(1f, 1f, 1f, 0.4f) : Color.white;
                // The texture coordinates are normalized from textureRect so that only the
                // sprite's region of a shared texture is drawn.
                GUI.DrawTextureWithTexCoords(fit, tex,
                    new Rect(tr.x / tex.width, tr.y / tex.height, tr.width / tex.width, tr.height / tex.height));
            }
            if (i == _hover && it != null) hoverName = it.Name;
        }

        // Cursor nub: just a small white square dot, no ring or trail.
        GUI.color = new Color(1f, 1f, 1f, 0.8f);
        // Y is negated because mouse up is positive but GUI y points down. A full drag reaches
        // half the ring radius.
        Vector2 nub = center + new Vector2(_accum.x, -_accum.y) * (rad / _dragRange.Value) * 0.5f;
        GUI.DrawTexture(new Rect(nub.x - 4 * s, nub.y - 4 * s, 8 * s, 8 * s), Texture2D.whiteTexture);

        // Name of the hovered item in the center of the ring.
        if (!string.IsNullOrEmpty(hoverName))
        {
            Rect lr = new Rect(center.x - 200f * s, center.y - 20f * s, 400f * s, 40f * s);
            GUI.color = Color.black;
            // Drawing the label in black offset by 2 px, then in white on top, gives it a drop
            // shadow.
            GUI.Label(new Rect(lr.x + 2, lr.y + 2, lr.width, lr.height), hoverName, _label);
            GUI.color = Color.white;
            GUI.Label(lr, hoverName, _label);
        }
        // Resets the tint so later IMGUI drawing is not colored.
        GUI.color = Color.white;
    }
}

[HarmonyPatch(typeof(LocalCharacterControl), "UpdateQuickSlots")]
static class SwallowStockHotkeys
{
    static bool Prefix()
    {
        // A Harmony prefix that returns false skips the original method, so the result is
        // inverted.
        return !RadialHotbar.SwallowStockQuickSlots();
    }
}

// Marker component on any stock quickslot panel we've already hidden, so
// the Update postfix can undo it the moment the user flips HideStockBar
// back off.
class HiddenByRadial : MonoBehaviour { }

[HarmonyPatch(typeof(QuickSlotPanelSwitcher), "Update")]
static class HideStockBarPatch
{
    static void Postfix(QuickSlotPanelSwitcher __instance)
    {
        HiddenByRadial marker = __instance.GetComponent<HiddenByRadial>();
        // A null entry is treated as off.
        bool want = RadialHotbar.HideStockBar != null && RadialHotbar.HideStockBar.Value;
        if (want)
        {
            // Stamp alpha on every Update rather than just once. CanvasGroup
            // at 0 leaves the real UI elements in place, it just renders
            // them invisibly.
            CanvasGroup cg = __instance.GetComponent<CanvasGroup>();
            // Adds a CanvasGroup when the panel has none, so the alpha can be controlled.
            if (cg == null) cg = __instance.gameObject.AddComponent<CanvasGroup>();
            // The marker is added only once and records that this panel was hidden here.
            if (marker == null) __instance.gameObject.AddComponent<HiddenByRadial>();
            cg.alpha = 0f;
            cg.blocksRaycasts = false;
            cg.interactable = false;
        }
        else if (marker != null)
        {
            CanvasGroup cg = __instance.GetComponent<CanvasGroup>();
            // Restoring sets alpha, raycasts and interactable to full on the panel's CanvasGroup,
            // whatever values it held before hiding.
            if (cg != null) { cg.alpha = 1f; cg.blocksRaycasts = true; cg.interactable = true; }
            // Removing the marker means the restore runs only once after HideStockBar is turned
            // off.
            Object.Destroy(marker);
        }
    }
}

// Freeze mouse look while the radial is open, so the drag only drives the
// selection instead of the camera swinging around every time you open it.
[HarmonyPatch(typeof(ControlsInput), "RotateCameraHorizontal")]
static class NoLookH
{
    /// <summary>
    /// While open, this prefix forces a zero rotation result and skips the original, so the camera
    /// receives no look input.
    /// </summary>
    static bool Prefix(ref float __result) { if (!RadialHotbar.Open) return true; __result = 0f; return false; }
}

[HarmonyPatch(typeof(ControlsInput), "RotateCameraVertical")]
static class NoLookV
{
    static bool Prefix(ref float __result) { if (!RadialHotbar.Open) return true; __result = 0f; return false; }
}

// Swallow the attack inputs while the radial is open.
[HarmonyPatch]
static class NoAttackWhileOpen
{
    /// <summary>
    /// Yields each of Attack1 and Attack2 that AccessTools can find; a name it cannot resolve is
    /// skipped rather than failing the patch.
    /// </summary>
    static IEnumerable<MethodBase> TargetMethods()
    {
        foreach (string name in new string[] { "Attack1", "Attack2" })
        {
            MethodInfo m = AccessTools.Method(typeof(ControlsInput), name);
            if (m != null) yield return m;
        }
    }

    static bool Prefix(ref bool __result)
    {
        if (!RadialHotbar.Open) return true;
        // While open, both attack queries report no press and the original method is skipped.
        __result = false;
        return false;
    }
}
