/*
 * Returns a variant string for a vendor and product id pair, and raises VariantChanged when
 * variants change.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Variants
{
    public interface IVariantProvider
    {
        string GetVariant(int vendorid, int productid);
        event EventHandler VariantChanged;
    }
}
