using System;
using System.Threading;
using Xunit;

namespace SimHub.Tests.WelraLix
{
    /// <summary>
    /// A test of code that loads PresentationFramework (WPF controls, converters, the WPF design
    /// mode), which Mono lacks: it runs on Windows and is skipped elsewhere.
    /// </summary>
    public class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                Skip = "WPF does not run under Mono";
            }
        }
    }

    /// <summary>WPF controls are made on an STA thread: runs the action on one and rethrows what it threw.</summary>
    public static class StaThread
    {
        public static void Run(Action action)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { action(); } catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                throw new Exception("Failed on the STA thread", error);
        }
    }
}
