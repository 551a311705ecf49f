// Stand-in for Rhino.Licensing's LicenseType (outside library, not served): the licence types that
// SimHub.Licensing compares a licence's type with. Only None is named by the parts.
namespace Rhino.Licensing
{
    public enum LicenseType
    {
        None
    }
}
