/*
 * Holds a display's list of screen templates, which starts empty. Assigning a different list
 * instance raises a Templates notice, while adding items to the same list raises none.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    /// <summary>
    /// A display holding an ordered list of screen templates, starting empty.
    /// </summary>
    public class GLCDTemplate : DisplayBase
    {
        public GLCDTemplate()
        {
            Templates = new List<GLCDTemplateParser>();
        }

        private List<GLCDTemplateParser> templates;

        public List<GLCDTemplateParser> Templates
        {
            get => templates;
            set
            {
                if (Equals(templates, value))
                    return;

                templates = value;
                RaisePropertyChanged(nameof(Templates));
            }
        }
    }
}
