// Stand-in for the game, with only the members that the plug-in and its host call. The methods
// that the plug-in patches are never inlined, as the game's are not, so a patch holds for every caller.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character
{
    public CharacterUI CharacterUI;
    public CharacterQuickSlotManager QuickSlotMngr;
}

public class CharacterUI
{
    public bool IsMenuFocused;
}

public class CharacterManager
{
    public static CharacterManager Instance = new CharacterManager();
    public Character LocalCharacter;

    public Character GetFirstLocalCharacter() { return LocalCharacter; }
}

public class CharacterQuickSlotManager
{
    QuickSlot[] _quickSlots;
    // The slots used, in order, for the host to report.
    public List<int> Used = new List<int>();

    public CharacterQuickSlotManager(QuickSlot[] quickSlots) { _quickSlots = quickSlots; }

    public int QuickSlotCount { get { return _quickSlots.Length; } }

    public QuickSlot GetQuickSlot(int index) { return _quickSlots[index]; }

    public void QuickSlotInput(int index) { Used.Add(index); }
}

public class QuickSlot
{
    public Item ActiveItem;
    public bool IsLocked;

    public bool IsFree { get { return ActiveItem == null; } }
}

public class Item
{
    public string Name;
    public Sprite QuickSlotIcon;
}

// The game's own quickslot hotkeys: Alpha1 to Alpha8 use slots 0 to 7.
public class LocalCharacterControl : MonoBehaviour
{
    void Update() { UpdateQuickSlots(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateQuickSlots()
    {
        for (int i = 0; i < 8; i++)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1 + i))
                CharacterManager.Instance.GetFirstLocalCharacter().QuickSlotMngr.QuickSlotInput(i);
        }
    }
}

// The game's quickslot bar.
public class QuickSlotPanelSwitcher : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update() { }
}

public static class ControlsInput
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float RotateCameraHorizontal() { return Input.GetAxisRaw("Mouse X"); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float RotateCameraVertical() { return Input.GetAxisRaw("Mouse Y"); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool Attack1() { return Input.GetKey(KeyCode.Mouse0); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool Attack2() { return Input.GetKey(KeyCode.Mouse1); }
}
