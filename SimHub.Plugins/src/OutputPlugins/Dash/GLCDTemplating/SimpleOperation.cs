/*
 * Holds data for a comparison: one property against a constant, or two properties against each
 * other, with Operator choosing the relation.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public class SimpleOperation
    {
        public Operator Operator;
        public string Property;
        public double Value;
    }

    public class SimpleOperationProp
    {
        public Operator Operator;
        public string Property1;
        public string Property2;
    }

    public enum Operator { Sup, Inf, Eq }
}
