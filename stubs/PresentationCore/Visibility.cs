// Run-time stand-in for PresentationCore's Visibility: the values a visibility converter returns (TaltaZa's).
namespace System.Windows
{
    public enum Visibility : byte
    {
        Visible,
        Hidden,
        Collapsed,
    }
}
