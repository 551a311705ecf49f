/*
 * Integer property mapping whose remembered LastValue starts at int.MinValue until a value is
 * stored.
 */
namespace SimHub.Plugins.OutputPlugins.Nextion
{
    public class IntMapping : NextionComponentMapping {
        public IntMapping()
        {
            this.LastValue = int.MinValue;
        }

        public int LastValue { get; set; }
    }
}
