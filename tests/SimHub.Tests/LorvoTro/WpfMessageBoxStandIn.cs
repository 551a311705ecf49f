using System;
using System.Reflection;
using System.Reflection.Emit;

namespace SimHub.Tests.LorvoTro
{
    /// <summary>
    /// Stands in for the desktop's WPF message box where WPF is missing (Mono): the UDP port check
    /// of GameReaderCommon names System.Windows.MessageBox, so without an assembly of that name
    /// the readers could not open their socket here. The stand-in box shows nothing and answers OK.
    /// </summary>
    internal static class WpfMessageBoxStandIn
    {
        private static readonly object gate = new object();
        private static bool installed;

        public static void Install()
        {
            lock (gate)
            {
                if (installed) return;
                installed = true;
                if (Type.GetType("System.Windows.MessageBox, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", false) != null)
                    return;

                var name = new AssemblyName("PresentationFramework") { Version = new Version(4, 0, 0, 0) };
                var asm = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
                var module = asm.DefineDynamicModule("PresentationFramework");
                var button = Enum(module, "System.Windows.MessageBoxButton", "OK");
                var image = Enum(module, "System.Windows.MessageBoxImage", "None");
                var result = Enum(module, "System.Windows.MessageBoxResult", "None", "OK");
                var box = module.DefineType("System.Windows.MessageBox", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                var show = box.DefineMethod("Show", MethodAttributes.Public | MethodAttributes.Static, result,
                    new[] { typeof(string), typeof(string), button, image });
                var il = show.GetILGenerator();
                il.Emit(OpCodes.Ldc_I4_1);
                il.Emit(OpCodes.Ret);
                box.CreateType();

                AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
                    new AssemblyName(e.Name).Name == "PresentationFramework" ? asm : null;
            }
        }

        private static Type Enum(ModuleBuilder module, string fullName, params string[] names)
        {
            var e = module.DefineEnum(fullName, TypeAttributes.Public, typeof(int));
            for (int i = 0; i < names.Length; i++) e.DefineLiteral(names[i], i);
            return e.CreateType();
        }
    }
}
