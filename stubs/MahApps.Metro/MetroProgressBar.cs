// Stand-in for MahApps.Metro's MetroProgressBar (outside library, not served): the plain WPF progress bar.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class MetroProgressBar : ProgressBar
    {
    }
}
