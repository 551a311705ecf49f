/*
 * Holds viewer window options: whether it stays on top, and seat visibility.
 */
namespace Simhub.Plugins.Motion.Settings
{
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class MMFViewerSettings
    {
        public bool TopMost { get; set; }
        public bool ShowSeat { get; set; } = true;
    }
}
