// Run-time stand-in for WPF's System.Windows.Media.ImageSource (PresentationCore), so that types holding a picture
// (the system info settings' media cover) can be reflected and serialized under Mono in the tests.
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}
