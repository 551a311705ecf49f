// Stand-in for the outside library InputManagerCS: its Keyboard class, which the control remapper's
// keyboard output holds keys down and lets them up with (through the Windows SendInput API).
using System.Windows.Forms;

namespace InputManagerCS
{
    public static class Keyboard
    {
        public static void KeyDown(Keys key)
        {
            VirtualKeyboard.Send(key, false);
        }

        public static void KeyUp(Keys key)
        {
            VirtualKeyboard.Send(key, true);
        }
    }
}
