/*
 * Drives the radial-quickslot plug-in end to end through the example Host. A test's Start writes
 * or deletes the settings file and then calls Host.Start to build the scene, and Run feeds frame
 * lines to Host.Frame and gathers the lines each frame reports. Assertions then look in that text
 * for draw records, quickslot uses, camera turns and attacks. Dispose ends every test by releasing
 * all keys and clearing the scene, so the next Host.Start begins on fresh GameObjects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using UnityEngine;
using Xunit;

// The tests share the plug-in's static state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the plug-in as the example host does and plays frames through it.
public class JobTests : IDisposable
{
    /// <summary>
    /// Must match the path the BaseUnityPlugin stub builds from the plug-in's GUID, relative to the
    /// working directory, or the plug-in never reads what a test writes.
    /// </summary>
    const string SettingsFile = "BepInEx/config/com.evraro.radialquickslots.cfg";

    // With no settings given, the plug-in starts as it does the first time, with no settings file.
    static void Start(params string[] settings)
    {
        Directory.CreateDirectory("BepInEx/config");
        if (settings.Length > 0) File.WriteAllLines(SettingsFile, settings); else File.Delete(SettingsFile);
        Host.Start();
    }

    static List<string> Run(params string[] lines)
    {
        List<string> done = new List<string>();
        foreach (string line in lines) done.AddRange(Host.Frame(line));
        return done;
    }

    static int Count(List<string> done, string part)
    {
        return done.FindAll(l => l.Contains(part)).Count;
    }

    public void Dispose()
    {
        // The empty frame leaves no key held, so a key in the next test's first frame reads as
        // newly down. Quit drops the live GameObjects so old components stop running, and the
        // height undoes the scaling test's change.
        Run("");
        Application.Quit();
        Screen.height = 1080;
    }

    [Fact]
    public void LoadWritesSettingsAndPatches()
    {
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        Start();
        string[] settings = File.ReadAllLines(SettingsFile);
        // Counts the ten setting lines. Contains runs first, so an empty line is rejected before
        // l[0] could throw, and the ## description lines hold no " = ".
        Assert.Equal(10, Array.FindAll(settings, l => l.Contains(" = ") && l[0] != '#').Length);
        Assert.Contains("Hotkey = Q", settings);
        Assert.Contains("## Opacity of the unselected slot backgrounds.", settings);
        Assert.Equal(6, new List<System.Reflection.MethodBase>(Harmony.GetAllPatchedMethods()).Count);
        Assert.Contains("Radial Quickslots loaded", log.ToString());
    }

    [Fact]
    public void EditedSettingsAreReadClampedAndNeedTheirModifiers()
    {
        Start("[General]", "Hotkey = E + LeftShift", "[Appearance]", "SlotSize = 500", "SlotOpacity = 0.3");
        // E alone must draw nothing, and the empty frame after it lets E be newly pressed again.
        // With LeftShift, eight boxes show 200 square, the clamped SlotSize, in black at the given
        // 0.3 opacity.
        Assert.Equal(0, Count(Run("E", ""), "texture"));
        Assert.Equal(8, Count(Run("E LeftShift"), "200, 200) RGBA(0, 0, 0, 0.3)"));
        Assert.Contains("SlotSize = 200", File.ReadAllLines(SettingsFile));
    }

    [Fact]
    public void HotkeyNoneNeverOpensNorHoldsBackTheStockHotkeys()
    {
        Start("[General]", "Hotkey = None");
        List<string> done = Run("None Alpha1");
        Assert.Equal(0, Count(done, "texture"));
        Assert.Contains("used quickslot 0 (Bandages)", done);
    }

    [Fact]
    public void ReleaseUsesTheSlotDraggedTowardAndNothingInsideTheDeadzone()
    {
        Start();
        // An upward drag of 10 uses slot 0 on release, and one of 5 uses nothing, so the default
        // deadzone lies between them.
        Assert.Contains("used quickslot 0 (Bandages)", Run("Q", "Q mouse=0,10", ""));
        Assert.Equal(0, Count(Run("Q", "Q mouse=0,5", ""), "used"));
    }

    // Drags at 20 and 25 degrees, 340 and 335, for 8 wedges; 15 and 18 for 11.
    [Theory]
    [InlineData("false", "3.42,9.4", 0)]
    [InlineData("false", "4.23,9.06", 1)]
    [InlineData("false", "-3.42,9.4", 0)]
    [InlineData("false", "-4.23,9.06", 7)]
    [InlineData("true", "2.59,9.66", 0)]
    [InlineData("true", "3.09,9.51", 1)]
    public void WedgesSplitHalfwayBetweenSlots(string includeItems, string mouse, int slot)
    {
        // Eight wedges are 45 degrees wide, so slot 0 ends 22.5 degrees either side of straight up
        // and slots count clockwise. Eleven wedges are 360 / 11 = 32.7 degrees wide and split at
        // about 16.4.
        Start("[General]", "IncludeItemSlots = " + includeItems);
        Assert.Contains(Run("Q", "Q mouse=" + mouse, ""), l => l.StartsWith("used quickslot " + slot + " "));
    }

    [Fact]
    public void DeadzoneStaysBelowTheDragRange()
    {
        Start("[Selection]", "Deadzone = 140", "DragRange = 40");
        Assert.Contains("used quickslot 0 (Bandages)", Run("Q", "Q mouse=0,100", ""));
    }

    [Fact]
    public void ItemWedgesNeedTheSettingAndElevenQuickslots()
    {
        Start("[General]", "IncludeItemSlots = true");
        // At 1080 pixels high a box is 104 square. Eleven boxes need the setting and eleven slots.
        // A ten-slot manager, put in while the wheel is released and then reopened, gives eight.
        Assert.Equal(11, Count(Run("Q"), "104, 104)"));
        CharacterManager.Instance.LocalCharacter.QuickSlotMngr = new CharacterQuickSlotManager(new QuickSlot[10]);
        Assert.Equal(8, Count(Run("", "Q"), "104, 104)"));
    }

    [Fact]
    public void FocusLossMenuOrNoCharacterCloseTheWheelUsingNothing()
    {
        Start();
        List<string> done = Run("Q", "Q mouse=0,10 unfocused", "");
        Assert.Equal(9, Count(done, "texture white"));
        Assert.Equal(0, Count(done, "used"));
        done = Run("Q menu", "", "Q", "Q mouse=0,10 menu", "");
        Assert.Equal(9, Count(done, "texture white"));
        Assert.Equal(0, Count(done, "used"));
        Run("", "Q");
        CharacterManager.Instance.LocalCharacter = null;
        Assert.Contains("camera turns 1, 0", Run("Q mouse=1,0"));
    }

    [Fact]
    public void WheelDrawsBoxesIconsNubAndHoveredNameToScale()
    {
        Start();
        Screen.height = 2160;
        List<string> done = Run("Q", "Q mouse=0,10");
        // At 2160 high every size doubles. The 208 box at (856, 556) puts slot 0's centre at (960,
        // 660), 420 pixels above the screen centre, in the highlight colour. Fifteen black boxes
        // are drawn over the two frames: eight, then seven.
        Assert.Contains("texture white (856, 556, 208, 208) RGBA(1, 0.85, 0.3, 0.9)", done);
        Assert.Equal(15, Count(done, "208, 208) RGBA(0, 0, 0, 0.55)"));
        Assert.Contains("texture icons (868, 568, 184, 184) uv (0, 0, 0.06, 0.5) RGBA(1, 1, 1, 1)", done);
        Assert.Equal(2, Count(done, "RGBA(1, 1, 1, 0.4)"));
        Assert.Contains("texture white (952, 982, 16, 16) RGBA(1, 1, 1, 0.8)", done);
        // The name is centred on the wheel in an 800 by 80 area about (960, 1080), with a black
        // copy 2 pixels right and down of the white one.
        Assert.Contains("label \"Bandages\" (562, 1042, 800, 80) RGBA(0, 0, 0, 1) size 44", done);
        Assert.Contains("label \"Bandages\" (560, 1040, 800, 80) RGBA(1, 1, 1, 1) size 44", done);
        // The drag stops at the drag range, and the nub with it.
        Assert.Contains("texture white (952, 862, 16, 16) RGBA(1, 1, 1, 0.8)", Run("Q mouse=0,100"));
    }

    [Fact]
    public void IconsFitInsideTheirBoxKeepingTheirAspect()
    {
        Start();
        Texture2D tall = new Texture2D(64, 64) { name = "tall" };
        CharacterManager.Instance.LocalCharacter.QuickSlotMngr.GetQuickSlot(2).ActiveItem.QuickSlotIcon = new Sprite(tall, new Rect(0f, 0f, 32f, 64f));
        List<string> done = Run("Q");
        // At 1080 high the wedge centres lie 210 pixels out. Slot 1, at 45 degrees, centres at
        // (1108.49, 391.51), and the 2:1 torch fills the 92-pixel inner width as 92 by 46. Slot 2,
        // at (1170, 540), fits the 1:2 sprite as 46 by 92.
        Assert.Contains("texture icons (1062.49, 368.51, 92, 46) uv (0.13, 0, 0.25, 1) RGBA(1, 1, 1, 1)", done);
        Assert.Contains("texture tall (1147, 494, 46, 92) uv (0, 0, 0.5, 1) RGBA(1, 1, 1, 1)", done);
    }

    [Fact]
    public void StockHotkeysYieldToTheWheelUnlessAMenuIsFocused()
    {
        Start();
        // Open, on the frame it closes, and while the hotkey is held after losing focus closed it.
        List<string> done = Run("Q", "Q Alpha2", "Q mouse=0,10", "Alpha2", "Q", "Q unfocused", "Q Alpha2");
        // In the game's hotkeys Alpha2 is slot 1. Only the wheel's own release of slot 0 may
        // appear here.
        Assert.Equal(new List<string> { "used quickslot 0 (Bandages)" }, done.FindAll(l => l.StartsWith("used")));
        Assert.Contains("used quickslot 1 (Torch)", Run("", "Q", "Q Alpha2 menu"));
    }

    [Fact]
    public void StockBarIsHiddenAndRestoredOnlyWhereThePlugInHidIt()
    {
        Start();
        // The host prints the bar's alpha only when it changes. A second bar, whose group the test
        // set to 0.5, keeps that value through a frame.
        Assert.Contains("quickslot bar alpha 0, clicks pass through", Run(""));
        Assert.Contains("quickslot bar alpha 1", Run("hidebar=false"));
        CanvasGroup other = new GameObject().AddComponent<QuickSlotPanelSwitcher>().gameObject.AddComponent<CanvasGroup>();
        other.alpha = 0.5f;
        Run("");
        Assert.Equal(0.5f, other.alpha);
    }

    [Fact]
    public void CameraHoldsStillWhileOpen()
    {
        Start();
        // The frame that opens the wheel already holds the camera still.
        Assert.Equal(0, Count(Run("Q mouse=3,4"), "camera"));
        Assert.Contains("camera turns 3, 4", Run("mouse=3,4"));
    }

    [Fact]
    public void AttacksReadNotPressedWhileOpen()
    {
        Start();
        Assert.Equal(0, Count(Run("Q Mouse0 Mouse1"), "attack"));
        Assert.Equal(2, Count(Run("Mouse0 Mouse1"), "attack"));
    }
}
