// The start: plays the loader's and the game's part around the plug-in, on the stand-ins in stubs/.
// Each line of standard input is one frame; after it, what the game did in it is printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Host
{
    static CharacterUI _ui = new CharacterUI();
    static CharacterQuickSlotManager _quickSlots;
    static QuickSlotPanelSwitcher _bar;
    static float _barAlpha;

    public static void Main()
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            foreach (string done in Frame(line)) Console.WriteLine(done);
        }
    }

    // The loader adds the plug-in to a GameObject; the game sets up the local character with 11
    // quickslots (slot 5 free, slot 3 locked), its own quickslot hotkeys and its quickslot bar.
    public static void Start()
    {
        new GameObject().AddComponent<RadialHotbar>();
        string[] names = { "Bandages", "Torch", "Bread", "Water", "Potion", null, "Rope", "Knife", "Lantern", "Map", "Salt" };
        Texture2D icons = new Texture2D(512, 64) { name = "icons" };
        QuickSlot[] slots = new QuickSlot[names.Length];
        for (int i = 0; i < slots.Length; i++)
        {
            slots[i] = new QuickSlot { IsLocked = i == 3 };
            // The torch's icon is twice as wide as it is tall.
            Rect rect = i == 1 ? new Rect(64f, 0f, 128f, 64f) : new Rect(i * 32f, 0f, 32f, 32f);
            if (names[i] != null) slots[i].ActiveItem = new Item { Name = names[i], QuickSlotIcon = new Sprite(icons, rect) };
        }
        _quickSlots = new CharacterQuickSlotManager(slots);
        CharacterManager.Instance.LocalCharacter = new Character { CharacterUI = _ui, QuickSlotMngr = _quickSlots };
        new GameObject().AddComponent<LocalCharacterControl>();
        _bar = new GameObject().AddComponent<QuickSlotPanelSwitcher>();
        _barAlpha = 1f;
    }

    // The words of a line: key names held in this frame, mouse=DX,DY, unfocused, menu, and
    // hidebar=true or hidebar=false as the game's settings menu would set it.
    public static List<string> Frame(string line)
    {
        List<string> done = new List<string>();
        List<KeyCode> held = new List<KeyCode>();
        float mouseX = 0f;
        float mouseY = 0f;
        Application.isFocused = true;
        _ui.IsMenuFocused = false;
        foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] mouse = word.StartsWith("mouse=") ? word.Substring(6).Split(',') : null;
            KeyCode key;
            bool hide;
            if (word == "unfocused") Application.isFocused = false;
            else if (word == "menu") _ui.IsMenuFocused = true;
            else if (word.StartsWith("hidebar=") && bool.TryParse(word.Substring(8), out hide)) RadialHotbar.HideStockBar.Value = hide;
            else if (mouse != null && mouse.Length == 2 && float.TryParse(mouse[0], CultureInfo.InvariantCulture, out mouseX)
                && float.TryParse(mouse[1], CultureInfo.InvariantCulture, out mouseY)) { }
            else if (Enum.TryParse(word, out key)) held.Add(key);
            else Console.WriteLine("cannot read \"" + word + "\"; the frame runs without it");
        }
        Input.Set(held, mouseX, mouseY);
        Application.RunFrame();

        foreach (int slot in _quickSlots.Used)
        {
            Item item = _quickSlots.GetQuickSlot(slot).ActiveItem;
            done.Add("used quickslot " + slot + " (" + (item != null ? item.Name : "free") + ")");
        }
        _quickSlots.Used.Clear();
        // The game reads its camera and attack inputs each frame.
        float turnX = ControlsInput.RotateCameraHorizontal();
        float turnY = ControlsInput.RotateCameraVertical();
        if (turnX != 0f || turnY != 0f) done.Add(FormattableString.Invariant($"camera turns {turnX}, {turnY}"));
        if (ControlsInput.Attack1()) done.Add("attack 1");
        if (ControlsInput.Attack2()) done.Add("attack 2");
        CanvasGroup group = _bar.GetComponent<CanvasGroup>();
        float alpha = group != null ? group.alpha : 1f;
        if (alpha != _barAlpha) done.Add("quickslot bar alpha " + alpha + (group.blocksRaycasts ? "" : ", clicks pass through"));
        _barAlpha = alpha;
        done.AddRange(GUI.Drawn);
        return done;
    }
}
