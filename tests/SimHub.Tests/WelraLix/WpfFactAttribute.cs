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
            if (Type.GetType("System.Windows.Window, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
            {
                Skip = "PresentationFramework is not available here";
            }
        }
    }
}
