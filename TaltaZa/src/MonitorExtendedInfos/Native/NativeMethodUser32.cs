/*
 * Names Win32 constants used with user32 calls: message-filter actions, ancestor lookup modes,
 * window-long indices and system metric indices, plus a WINDOWPLACEMENT-shaped struct. The metric
 * enum sets many values explicitly, so several names share a number and some numbers have no name.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.Remoting;

namespace TaltaZa.MonitorExtendedInfos.Native;

public enum ChangeWindowMessageFilterExAction : uint
{
    Reset = 0x00000000,
    Allow = 0x00000001,
    Disallow = 0x00000002
}

public enum GetAncestorFlag
{
    GetParent = 1,
    GetRoot,
    GetRootOwner
}

public enum GetWindowLongIndex
{
    Id = -12,
    Style = -16,
    ExtendedStyle = -20
}

public enum SystemMetric
{
    PrimaryScreenWidth = 0,
    PrimaryScreenHeight,
    HorizontalScrollBarWidth,
    HorizontalScrollBarHeight,
    CaptionAreaHeight,
    WindowBorderWidth,
    WindowBorderHeight,
    DialogFrameWidth,
    DialogFrameHeight,
    ThumbBoxHeight,
    ThumbBoxWidth,
    IconWidth,
    IconHeight,
    CursorWidth,
    CursorHeight,
    MenuItemHeight,
    FullScreenWindowWidth,
    FullScreenWindowHeight,
    KanjiWindowHeight,
    MouseWheelPresent = 75,
    /// <summary>
    /// Restarts the count at 20, so the next three names take 21, 22 and 23; MousePresent later
    /// fills 19.
    /// </summary>
    VerticalScrollBarArrowHeight = 20,
    VerticalScrollBarArrowWidth,
    Debug,
    MouseButtonsReversed,
    MinimumWindowWidth = 28,
    MinimumWindowHeight,
    CaptionButtonWidth,
    CaptionButtonHeight,
    WindowFrameWidth,
    WindowFrameHeight,
    MinimumTrackingWidth,
    MinimumTrackingHeight,
    DoubleClickAreaWidth,
    DoubleClickAreaHeight,
    GridCellIconWidth,
    GridCellIconHeight,
    DropDownMenuAlignment,
    PenComputingExtensions,
    SupportsDoubleByteCharacterSets,
    MouseButtonCount,
    /// <summary>
    /// 7 and 8 repeat DialogFrameWidth and DialogFrameHeight, so Enum.ToString may return either
    /// name for those values.
    /// </summary>
    FixedFrameWidth = 7,
    FixedFrameHeight,
    /// <summary>
    /// 32 and 33 repeat WindowFrameWidth and WindowFrameHeight.
    /// </summary>
    SizeFrameWidth = 32,
    SizeFrameHeight,
    Security = 44,
    Edge3DWidth,
    Edge3DHeight,
    GridCellMinimizedWidth,
    GridCellMinimizedHeight,
    SmallIconWidth,
    SmallIconHeight,
    SmallCaptionHeight,
    SmallCaptionButtonWidth,
    SmallCaptionButtonHeight,
    MenuBarButtonWidth,
    MenuBarButtonHeight,
    MinimizedWindowArrange,
    MinimizedWindowWidth,
    MinimizedWindowHeight,
    MaximumWindowWidth,
    MaximumWindowHeight,
    MaximumMaximizedWindowWidth,
    MaximumMaximizedWindowHeight,
    Network,
    /// <summary>
    /// Network ends at 63, so 64 to 66 have no name here.
    /// </summary>
    StartMode = 67,
    DragWidth,
    DragHeight,
    ShowSounds,
    MenuItemCheckmarkWidth,
    MenuItemCheckmarkHeight,
    SlowMachine,
    MideastLanguageSupport,
    MousePresent = 19,
    VirtualScreenLeft = 76,
    VirtualScreenTop,
    VirtualScreenWidth,
    VirtualScreenHeight,
    MonitorCount,
    SameDisplayFormat,
    InputManagerEnabled,
    FocusRectangleWidth,
    FocusRectangleHeight,
    TabletPC = 86,
    MediaCenterPC,

    /// <summary>
    /// Aliases of VirtualScreenLeft (76) and FocusRectangleWidth (83), not distinct metrics.
    /// </summary>
    MetricsOther = VirtualScreenLeft,
    Metrics2000 = FocusRectangleWidth,
    MetricsNT = 88,

    /// <summary>
    /// Values from 0x1000 on sit far above the counted range and are each set explicitly.
    /// </summary>
    RemoteSession = 0x1000,
    ShuttingDown = 0x2000,
    RemoteControl = 0x2001
}

/// <summary>
/// Fields follow the WINDOWPLACEMENT order, so reordering them would misplace every later field
/// when marshaled.
/// </summary>
public struct WindowPlacement
{
    public int Length;
    public int Flags;
    public WindowShowStyle ShowCmd;
    public Point MinPosition;
    public Point MaxPosition;
    public NativeRectangle NormalPosition;
}
