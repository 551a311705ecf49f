// Stand-in for the hidden string accessor ff2598.f.日259825 that WPF/Converters/IntToHexConverter.cs
// calls (no file of the repo holds it). It only lets the code compile: it decodes nothing and holds
// none of the hidden text. Each member returns its own name.
namespace ff2598.f
{
    internal static class 日259825
    {
        internal static string 日259b259a() => nameof(日259b259a);
        internal static string 日2598259d() => nameof(日2598259d);
        internal static string 日2599259f() => nameof(日2599259f);
        internal static string 日2599259e() => nameof(日2599259e);
    }
}
