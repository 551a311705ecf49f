/*
 * Implements the button host interface with methods that take an image, text or clear request and
 * do nothing.
 */
using SimHub.Plugins.StreamDeckButtons.Models;

namespace SimHub.Plugins.StreamDeckButtons
{
    internal class DummySource : IStreamDeckButtonHostInterface
    {
        public void ClearImage() { }

        public void SetImage(byte[] data) { }

        public void SetText(string text) { }
    }
}
