/*
 * Lets other processes request a reconnection by signalling a named auto-reset event in the global
 * namespace. The single instance starts a background thread that waits on the event in an endless
 * loop and raises ConnectionRequested on that thread each time the event is set. If creating the
 * event or the thread throws, the error is swallowed and no event is ever raised.
 */
using System;
using System.Threading;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;
public class ConnectionNotifier
{
    private static EventWaitHandle GlobalHandle;
    public static readonly string Identifier = "Global\\SHMMFNotification";
    public static ConnectionNotifier Instance;
    private ConnectionNotifier()
    {
        try
        {
            bool created;
            GlobalHandle = new EventWaitHandle(false, EventResetMode.AutoReset, Identifier, out created);
            Thread runner = new Thread(new ThreadStart(() =>
            {
                while (true)
                {
                    GlobalHandle.WaitOne();
                    ConnectionRequested?.Invoke(this, EventArgs.Empty);
                }
            }));
            runner.IsBackground = true;
            runner.Start();
        }
        catch(Exception) { }
    }
    public static ConnectionNotifier GetInstance()
    {
        return Instance ?? (Instance = new ConnectionNotifier());
    }
    public event EventHandler ConnectionRequested;
}
