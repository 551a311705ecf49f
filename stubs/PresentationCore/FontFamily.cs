// Run-time stand-in for WPF's FontFamily (Windows-only PresentationCore), so that the dashboard font helper's
// default family loads under Mono in the tests: a family known by the name it was made with.
namespace System.Windows.Media
{
    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; }
    }
}
