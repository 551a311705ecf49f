/*
 * Adds a settings-typed layer over BitmapDisplayBase and a shared, per-sub-family cache of
 * DeviceLister instances. Callers get a lister through the static lookup, which creates one on
 * first request for each key.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;
using Point = System.Windows.Point;
using WMPath = System.Windows.Shapes.Path;
using WPoint = System.Windows.Point;
using WPresentation = System.IO.Packaging;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash;

public abstract class BitmapDisplayBase<T> : BitmapDisplayBase where T : BitmapDisplaySettings
{
    /// <summary>
    /// Each closed type of BitmapDisplayBase&lt;T&gt; gets its own dictionary, so listers are
    /// shared across instances with the same T but not across different T.
    /// </summary>
    private static ConcurrentDictionary<string, DeviceLister> DeviceListers = new();

    // companion method to lookup the lister
    public static DeviceLister DeviceLister(string SubFamilyId)
    {
        // A null SubFamilyId shares the "none" entry, and repeated calls with the same key return
        // the stored lister.
        return DeviceListers.GetOrAdd(SubFamilyId ?? "none", k => new DeviceLister());
    }

    /// <summary>
    /// Yields null when the base settings object is not a T.
    /// </summary>
    public BitmapDisplaySettings Settings => base.Settings as T;

    public BitmapDisplayBase(int displayWidth, int displayHeight, string displayTypeName, BitmapDisplaySettings settings, int touchDebounce = 300, int framerateLimit = 60) : base(displayWidth, displayHeight, displayTypeName, settings, touchDebounce)
    {}
}
