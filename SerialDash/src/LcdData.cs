using System;
using System.Collections.Generic;
using System.Text;

namespace SerialDash
{
    /// <summary>
    /// What one graphical LCD shows: its drawing items, written in order after a clear.
    /// </summary>
    public class LcdData
    {
        public List<ILcdRenderItem> RenderData = new List<ILcdRenderItem>();
    }

    /// <summary>
    /// Coordinates go out as one byte each, clamped to 0..255; the LCDs are at most 128 wide.
    /// </summary>
    internal static class LcdBytes
    {
        public static byte Clamp(int value) => (byte)Math.Max(0, Math.Min(255, value));
    }

    /// <summary>
    /// Text at X,Y, ended by PROTOCOL_COMMAND_NOKIALCD_PRINT_TERMINATOR.
    /// </summary>
    public class LcdText : ILcdRenderItem
    {
        public int FontSize { get; set; } = 1;
        public int X { get; set; }
        public int Y { get; set; }
        public int Color { get; set; } = 1;
        public string Text { get; set; }
        public bool WordWrap { get; set; }
        public int Align { get; set; } = 1;
        public int FontType { get; set; }

        public void Write(SerialDashController controller, int index)
        {
            var args = new List<byte>
            {
                LcdBytes.Clamp(X), LcdBytes.Clamp(Y), LcdBytes.Clamp(FontSize), LcdBytes.Clamp(Color),
                LcdBytes.Clamp(Align), (byte)(WordWrap ? 1 : 0), LcdBytes.Clamp(FontType)
            };
            // The terminator is a 0 byte, so a 0 char in the text would end it early.
            args.AddRange(Encoding.GetEncoding(1252).GetBytes((Text ?? "").Replace('\0', ' ')));
            args.Add(DashProtocol.PROTOCOL_COMMAND_NOKIALCD_PRINT_TERMINATOR);
            controller.SendLcdCommand(index, DashProtocol.PROTOCOL_COMMAND_NOKIALCD_PRINT, args.ToArray());
        }
    }

    public class LcdLine : ILcdRenderItem
    {
        public int X1 { get; set; }
        public int Y1 { get; set; }
        public int X2 { get; set; }
        public int Y2 { get; set; }
        public int Color { get; set; } = 1;
        public int Thickness { get; set; } = 1;

        /// <summary>
        /// A line thicker than one dot goes out as a tick line, which carries its thickness.
        /// </summary>
        public void Write(SerialDashController controller, int index)
        {
            if (Thickness > 1)
                controller.SendLcdCommand(index, DashProtocol.PROTOCOL_COMMAND_NOKIALCD_DRAW_TICK_LINE, LcdBytes.Clamp(X1), LcdBytes.Clamp(Y1), LcdBytes.Clamp(X2), LcdBytes.Clamp(Y2), LcdBytes.Clamp(Color), LcdBytes.Clamp(Thickness));
            else
                controller.SendLcdCommand(index, DashProtocol.PROTOCOL_COMMAND_NOKIALCD_DRAW_LINE, LcdBytes.Clamp(X1), LcdBytes.Clamp(Y1), LcdBytes.Clamp(X2), LcdBytes.Clamp(Y2), LcdBytes.Clamp(Color));
        }
    }

    public class LcdRectangle : ILcdRenderItem
    {
        public int CornerRadius { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Color { get; set; } = 1;
        public bool Fill { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }

        public void Write(SerialDashController controller, int index)
        {
            WriteRectangle(controller, index, Fill, X, Y, Width, Height, CornerRadius, Color);
        }

        internal static void WriteRectangle(SerialDashController controller, int index, bool fill, int x, int y, int width, int height, int cornerRadius, int color)
        {
            controller.SendLcdCommand(index,
                fill ? DashProtocol.PROTOCOL_COMMAND_NOKIALCD_FILL_RECTANGLE : DashProtocol.PROTOCOL_COMMAND_NOKIALCD_RECTANGLE,
                LcdBytes.Clamp(x), LcdBytes.Clamp(y), LcdBytes.Clamp(width), LcdBytes.Clamp(height), LcdBytes.Clamp(cornerRadius), LcdBytes.Clamp(color));
        }
    }

    /// <summary>
    /// A frame and, inside it, a part for Value between MinValue and MaxValue, filled when Fill is
    /// set. It grows from the left, or from the bottom when vertical; Reverse grows it from the
    /// other side.
    /// </summary>
    public class LcdProgressBar : ILcdRenderItem
    {
        public int CornerRadius { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Color { get; set; } = 1;
        public bool Fill { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public double MaxValue { get; set; } = 100;
        public double MinValue { get; set; }
        public bool Reverse { get; set; }
        public bool Vertical { get; set; }
        public double Value { get; set; }

        public void Write(SerialDashController controller, int index)
        {
            LcdRectangle.WriteRectangle(controller, index, false, X, Y, Width, Height, CornerRadius, Color);

            double range = MaxValue - MinValue;
            double ratio = range == 0 ? 0 : Math.Max(0, Math.Min(1, (Value - MinValue) / range));
            // The bar stands one dot inside the frame.
            int innerWidth = Math.Max(0, Width - 2), innerHeight = Math.Max(0, Height - 2);
            if (Vertical)
            {
                int h = (int)Math.Round(innerHeight * ratio);
                if (h == 0) return;
                int top = Reverse ? Y + 1 : Y + 1 + innerHeight - h;
                LcdRectangle.WriteRectangle(controller, index, Fill, X + 1, top, innerWidth, h, 0, Color);
            }
            else
            {
                int w = (int)Math.Round(innerWidth * ratio);
                if (w == 0) return;
                int left = Reverse ? X + 1 + innerWidth - w : X + 1;
                LcdRectangle.WriteRectangle(controller, index, Fill, left, Y + 1, w, innerHeight, 0, Color);
            }
        }
    }
}
