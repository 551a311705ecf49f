/*
 * Holds a component's name, numeric Id and its property mappings; the mapping list starts empty so
 * callers can add to it straight away.
 */
using System.Collections.Generic;
namespace SimHub.Plugins.OutputPlugins.Nextion
{
    public class Component
    {
        public string Name;

        public Component()
        {
            this.Mappings = new List<NextionComponentMapping>();
        }

        public List<NextionComponentMapping> Mappings { get; set; }

        public int Id { get; set; }
    }
}
