/*
 * Holds the latest downscaled capture bitmap and its WPF preview copy.
 */
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace Simhub.Plugins.SimuLight.Core;

public class CaptureState : INotifyPropertyChanged
{
    public WriteableBitmap Preview { get; set; }
    public System.Drawing.Bitmap Capture { get; internal set; }
}
