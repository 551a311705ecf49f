/*
 * Button face sink: set image bytes, clear the image, or set text.
 */
namespace SimHub.Plugins.StreamDeckButtons.Models
{
    public interface IStreamDeckButtonHostInterface
    {
        void SetImage(byte[] data);
        void ClearImage();
        void SetText(string text);
    }
}
