/*
 * Holds a replaceable delegate that creates offline browsers from a frame rate; assign Factory
 * before calling CreateInstance.
 */
using System;

namespace SimHub.Plugins
{
  public class COfflineWebBrowserFactory
  {
    internal static Func<int, IOfflineWebBrowser> Factory;

    public static IOfflineWebBrowser CreateInstance(int fps)
    {
      // The call goes straight to Factory, so it must already be assigned.
      return COfflineWebBrowserFactory.Factory(fps);
    }
  }
}
