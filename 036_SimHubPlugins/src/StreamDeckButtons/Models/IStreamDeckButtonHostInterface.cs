namespace SimHub.Plugins.StreamDeckButtons.Models
{
    public interface IStreamDeckButtonHostInterface
    {
        void ClearImage();
        void SetImage(byte[] data);
        void SetText(string text);
    }
}
