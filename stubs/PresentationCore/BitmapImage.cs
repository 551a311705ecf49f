// Run-time stand-in for PresentationCore's System.Windows.Media.Imaging.BitmapSource and BitmapImage: only the
// types, so that classes holding a preview image (ReplayStatus) or a logo (an external sim's manifest) load under
// Mono in the tests; no image is decoded.
namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
    }

    public class BitmapImage : BitmapSource
    {
    }
}
