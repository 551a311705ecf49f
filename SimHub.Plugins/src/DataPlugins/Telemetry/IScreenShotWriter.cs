/*
 * Collects screenshots, reports the current index and timestamp, and closes the recording under a
 * lap id.
 */
using System;

namespace SimHub.Plugins.DataPlugins.Telemetry
{
    public interface IScreenShotWriter
    {
        int? CurrentScreenShotIndex { get; }
        TimeSpan? CurrentTimeStamp { get; }

        void AddScreenShot(System.Drawing.Bitmap data);
        void Close(Guid lapId);
    }
}
