// Stand-in for MahApps.Metro's MetroProgressBar (outside library, not served): a plain progress bar.
namespace MahApps.Metro.Controls
{
    public class MetroProgressBar : System.Windows.Controls.ProgressBar
    {
    }
}
