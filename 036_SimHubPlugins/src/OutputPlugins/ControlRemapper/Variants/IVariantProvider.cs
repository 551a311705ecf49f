using System;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Variants
{
    public interface IVariantProvider
    {
        string GetVariant(int vendorid, int productid);

        event EventHandler VariantChanged;
    }
}
