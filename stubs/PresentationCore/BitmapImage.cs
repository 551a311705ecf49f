// Run-time stand-in for PresentationCore's System.Windows.Media.Imaging.BitmapImage: only the type, so
// that classes holding a preview image (ReplayStatus) load under Mono in the tests; no image is decoded.
namespace System.Windows.Media.Imaging
{
    public class BitmapImage
    {
    }
}
