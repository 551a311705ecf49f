using SimHub.BitmapDisplay.Core;
using SimHub.LibUsbNative;
using SimHub.LibUsbNative.Interop.Linux;
using SimHub.LibUsbNative.Interop.Windows;
using SimHub.LibUsbNative.Interop.Windows.Model;
using System.Drawing.Imaging;


namespace SimHub.BitmapDisplay.Dalratra
{
    /// <summary>
    /// Entry point is empty; the driver is used through DALRATRAInterface, not from here.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
        }
    }
}
