/*
 * Creates browsers through a settable static delegate that takes an overlay flag; Factory must be
 * assigned first.
 */
namespace SimHub.Plugins
{
  public abstract class CWebBrowserFactory
  {
    public static System.Func<bool, ICWebBrowser> Factory;

    public static ICWebBrowser GetInstance(bool overlay)
    {
      return CWebBrowserFactory.Factory(overlay);
    }
  }
}
