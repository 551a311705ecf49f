using System.Drawing;
using System.Drawing.Text;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.GenericMHArgbDash.Widgets.Base
{
    /// <summary>
    /// Renders one Stream Deck key face: the state's current text, white and centred on black, as a
    /// 72x72 PNG. The frame is rendered again only when the text changes, so a caller comparing frames
    /// by reference sends an image only when it differs.
    /// </summary>
    public class ButtonRenderer
    {
        public const int Size = 72;

        private readonly ButtonAnimation animation = new ButtonAnimation();
        private string renderedText;

        public string CurrentText { get; set; }

        /// <summary>
        /// The key face's style, copied and pasted between states by the button editors.
        /// </summary>
        public SimHub.Plugins.StreamDeckButtons.Models.IconStyle IconStyle { get; set; } = new SimHub.Plugins.StreamDeckButtons.Models.IconStyle();

        public ButtonAnimation GetAnimation()
        {
            if (animation.Frame == null || renderedText != CurrentText)
            {
                renderedText = CurrentText;
                animation.Frame = new ButtonFrame { Data = Render(renderedText) };
            }

            return animation;
        }

        private static byte[] Render(string text)
        {
            using (var image = new Bitmap(Size, Size))
            {
                using (var g = Graphics.FromImage(image))
                using (var font = new Font(FontFamily.GenericSansSerif, 12))
                using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                {
                    g.Clear(Color.Black);
                    g.TextRenderingHint = TextRenderingHint.AntiAlias;
                    g.DrawString(text ?? "", font, Brushes.White, new RectangleF(0, 0, Size, Size), format);
                }

                return image.ImageToByte();
            }
        }
    }

    /// <summary>
    /// The frames of a key face; a text face has a single current frame.
    /// </summary>
    public class ButtonAnimation
    {
        internal ButtonFrame Frame { get; set; }

        public ButtonFrame GetCurrentFrame() => Frame;
    }

    public class ButtonFrame
    {
        public byte[] Data { get; set; }
    }
}
