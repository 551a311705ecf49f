using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.Styles
{
    /// <summary>
    /// Border that clips its content to its own rounded corners.
    /// </summary>
    public class SHRoundedClipContainer : Border
    {
        public SHRoundedClipContainer()
        {
            CornerRadius = new CornerRadius(4);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Clip = new RectangleGeometry(new Rect(sizeInfo.NewSize), CornerRadius.TopLeft, CornerRadius.TopLeft);
        }
    }
}
