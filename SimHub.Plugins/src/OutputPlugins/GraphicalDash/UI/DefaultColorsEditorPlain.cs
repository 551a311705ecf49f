using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// A device's default colours editor in its plainest working form: one marker per LED, in the
    /// order of the LED settings list, numbered from 1. The devices whose picture of their LEDs is
    /// not in the repo use it.
    /// </summary>
    public class DefaultColorsEditorPlain : UserControl, IDefaultColorsEditor
    {
        private readonly WrapPanel mainPanel = new WrapPanel();

        public DefaultColorsEditorPlain()
        {
            Content = mainPanel;
        }

        public void SetContext(List<DefaultLedModel> model, Color[] defaultcolors)
        {
            mainPanel.Children.Clear();
            for (var i = 0; i < model.Count; i++)
            {
                mainPanel.Children.Add(new DefaultButtonColor
                {
                    DefaultLedModel = model[i],
                    LedModels = model,
                    DefaultColors = defaultcolors,
                    DefaultColor = defaultcolors[i],
                    Text = (i + 1).ToString()
                });
            }
        }
    }
}
