using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.PostProcessing
{
    /// <summary>
    /// The response curve editor of a post-processing filter (its DataContext is the filter); no
    /// file of it was in the repo: it shows the filter's own settings through the default template.
    /// </summary>
    public class ResponseCurve : UserControl
    {
        public ResponseCurve()
        {
            SetBinding(ContentProperty, new System.Windows.Data.Binding());
        }
    }
}
