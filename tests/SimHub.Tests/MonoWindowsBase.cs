using System;
using System.IO;
using System.Reflection;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace SimHub.Tests
{
    /// <summary>
    /// Under Mono, the WindowsBase run-time stand-in copied beside the tests (stubs/WindowsBase) forwards the
    /// WindowsBase types Mono has to the name WindowsBase.Mono: this binds that name, before any test runs, to
    /// Mono's own WindowsBase (loaded once, from its bytes, so it stands beside the stand-in of the same name).
    /// Other set-up that loads WPF types calls Bind first; it binds once.
    /// </summary>
    internal static class MonoWindowsBase
    {
        private static readonly Lazy<Assembly> monoWindowsBase = new Lazy<Assembly>(() =>
            Assembly.Load(File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "WindowsBase.dll"))));

        private static bool bound;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Bind()
        {
            if (bound || Type.GetType("Mono.Runtime") == null) return;
            bound = true;
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                new AssemblyName(args.Name).Name == "WindowsBase.Mono" ? monoWindowsBase.Value : null;
        }
    }
}
