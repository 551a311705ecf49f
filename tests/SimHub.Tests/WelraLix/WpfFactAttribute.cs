using System;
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
}
