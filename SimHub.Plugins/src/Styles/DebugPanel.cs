/*
 * A DebugPanel whose parent is a Panel removes itself from that panel's children during
 * initialization; under any other kind of parent it stays in place.
 */
using System;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{

    public class DebugPanel : ContentControl
    {
        protected override void OnInitialized(EventArgs e)
        {
            var p = this.Parent as Panel;
            if (p != null)
            {
                p.Children.Remove(this);
            }
            base.OnInitialized(e);
        }
    }
}
