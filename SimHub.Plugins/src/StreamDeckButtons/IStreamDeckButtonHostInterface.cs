/*
 * Lets a host receive a button's rendered image bytes and label text.
 */
namespace SimHub.Plugins.StreamDeckButtons
{
    public interface IStreamDeckButtonHostInterface
    {
        void SetImage(byte[] data);
        void SetText(string text);
    }
}
