/*
 * Display data for a template source: a WPF bitmap icon, null unless assigned, plus name and
 * description text.
 */
using System.Windows.Media.Imaging;

namespace Simhub.Plugins.Motion.Settings
{
    public class MotionProfileTemplateSourcePreview
    {
        public BitmapImage Icon { get; set; } = null;
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
