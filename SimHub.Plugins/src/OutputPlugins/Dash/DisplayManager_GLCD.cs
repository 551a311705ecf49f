/*
 * Fills the graphic LCD data slots of a serial dash by running each GLCD template into a new
 * LcdData and storing it at the slot matching the template's position. One path renders a single
 * screen. The other renders the current screen but lets an empty template slot use the first
 * screen's template at the same position. A slot with nothing to render keeps its previous data,
 * and announcements produce no output.
 */
using System.Linq;
using SerialDash;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

namespace SimHub.Plugins.OutputPlugins.Dash
{
    public class DisplayManager_GLCD : DisplayManager<GLCDTemplate>
    {
        public DisplayManager_GLCD(PluginManager manager) : base(manager)
        {
        }

        protected override void DisplayScreen(PluginManager pluginManager, GLCDTemplate screen, MultipleSerialDashController dash)
        {
            int index = 0;
            foreach (GLCDTemplateParser template in screen.Templates)
            {
                // A null template leaves whatever data that slot already held.
                if (template != null)
                {
                    var data = new LcdData();
                    template.Execute(data, pluginManager);
                    dash.GraphLcdData[index] = data;
                }
                // This advances for null templates too, so slot numbers keep matching template
                // positions.
                index++;
            }
        }     

        protected override void DisplayScreen(PluginManager pluginManager, GLCDTemplate firstscreen, GLCDTemplate currentscreen, MultipleSerialDashController dash)
        {
            int index = 0;
            foreach (GLCDTemplateParser template in currentscreen.Templates)
            {
                if (template != null)
                {
                    var data = new LcdData();
                    template.Execute(data, pluginManager);
                    dash.GraphLcdData[index] = data;
                }
                else
                {
                    // This yields null when the first screen has fewer templates (for example
                    // index 3 with only two templates), and that slot is then left unchanged.
                    var firstmodule = firstscreen.Templates.ElementAtOrDefault(index);
                    if (firstmodule != null)
                    {
                        var firstData = new LcdData();
                        firstmodule.Execute(firstData, pluginManager);
                        dash.GraphLcdData[index] = firstData;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Intentionally empty: graphic LCD screens show no announce text.
        /// </summary>
        protected override void ShowAnnounce(MultipleSerialDashController dash, IAnnouncableDisplay screen)
        {
            
        }
    }
}
