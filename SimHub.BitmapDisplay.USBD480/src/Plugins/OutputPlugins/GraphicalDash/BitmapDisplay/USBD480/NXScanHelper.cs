/*
 * Walks every display the USBD480 native library reports and hands each one's extended
 * configuration, with its index, to a caller-supplied callback. The walk runs only when the
 * helper's mutex wait succeeds.
 */
using SimHub.BitmapDisplay.Core;
using System;
using static SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480.WrapperNX;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
    public static class NXScanHelper
    {
        private static MutexHelper ScanMutexHelper = new MutexHelper();

        public static void EnumerateScreens(Action<DisplayInfoExt, int> action)
        {
            ScanMutexHelper.ForceCreateSharableMutex("NXScanHelper");
            // Exceptions from the native calls or from the callback are swallowed, so a failure
            // ends the walk with no error reaching the caller.
            try
            {
                if (ScanMutexHelper.WaitForMutex(2000))
                {
                    int dc = USBD480NX_GetNumberOfDisplays();
                    for (int i = 0; i < dc; i++)
                    {
                        var di = new DisplayInfoExt();
                        USBD480NX_GetDisplayConfigurationExt((uint)i, ref di);
                        action(di, i);
                    }
                }
            }
            catch { }
            finally
            {
                ScanMutexHelper.ReleaseMutex();
            }
        }
    }
}
