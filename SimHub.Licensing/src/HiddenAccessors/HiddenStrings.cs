// Stand-in for the hidden string accessors a.l (src/_/*.cs) and a.g (LicenseManagerHelpers.cs), and
// for LicenseManager's Get and the values it names beside them (PublicKey, SecondaryListSeparator,
// MissingMachineId); no file of the repo holds them. It only lets the code compile: it decodes nothing
// and holds none of the hidden text. Each member returns its own name, Get the length of its argument.
// So the addresses are no addresses (every request fails before it leaves this machine), and PublicKey
// is no key: no licence verifies against it.
namespace a
{
    internal static class l
    {
        internal static string 릈() => nameof(릈);
        internal static string 릋() => nameof(릋);
        internal static string 릌() => nameof(릌);
        internal static string 릎() => nameof(릎);
        internal static string 릏() => nameof(릏);
        internal static string 릓() => nameof(릓);
        internal static string 릔() => nameof(릔);
        internal static string 릕() => nameof(릕);
        internal static string 릙() => nameof(릙);
        internal static string 릚() => nameof(릚);
        internal static string 릝() => nameof(릝);
        internal static string 릟() => nameof(릟);
        internal static string 릠() => nameof(릠);
        internal static string 릢() => nameof(릢);
        internal static string 릥() => nameof(릥);
        internal static string 릧() => nameof(릧);
        internal static string 릨() => nameof(릨);
        internal static string 릩() => nameof(릩);
        internal static string 릪() => nameof(릪);
        internal static string 릫() => nameof(릫);
        internal static string 릵() => nameof(릵);
        internal static string 릷() => nameof(릷);
        internal static string 림() => nameof(림);
        internal static string 맀() => nameof(맀);
        internal static string 맂() => nameof(맂);
        internal static string 맃() => nameof(맃);
        internal static string 맇() => nameof(맇);
        internal static string 막() => nameof(막);
        internal static string 맊() => nameof(맊);
        internal static string 맍() => nameof(맍);
        internal static string 맏() => nameof(맏);
        internal static string 맑() => nameof(맑);
        internal static string 맒() => nameof(맒);
        internal static string 맓() => nameof(맓);
        internal static string 맔() => nameof(맔);
        internal static string 맕() => nameof(맕);
        internal static string 맗() => nameof(맗);
        internal static string 맘() => nameof(맘);
        internal static string 맙() => nameof(맙);
        internal static string 맚() => nameof(맚);
        internal static string 맞() => nameof(맞);
        internal static string 맠() => nameof(맠);
        internal static string 맣() => nameof(맣);
        internal static string 맥() => nameof(맥);
        internal static string 맬() => nameof(맬);
        internal static string 맯() => nameof(맯);
        internal static string 맱() => nameof(맱);
        internal static string 맲() => nameof(맲);
        internal static string 맳() => nameof(맳);
        internal static string 맴() => nameof(맴);
        internal static string 맵() => nameof(맵);
        internal static string 맸() => nameof(맸);
        internal static string 맹() => nameof(맹);
        internal static string 맻() => nameof(맻);
        internal static string 맼() => nameof(맼);
        internal static string 맿() => nameof(맿);
        internal static string 먂() => nameof(먂);
        internal static string 먃() => nameof(먃);
        internal static string 먇() => nameof(먇);
    }

    internal static class g
    {
        internal static string 푂() => nameof(푂);
        internal static string 표() => nameof(표);
        internal static string 푩() => nameof(푩);
        internal static string 풁() => nameof(풁);
        internal static string 풑() => nameof(풑);
        internal static string 풙() => nameof(풙);
        internal static string 풜() => nameof(풜);
        internal static string 풥() => nameof(풥);
        internal static string 풸() => nameof(풸);
        internal static string 풹() => nameof(풹);
        internal static string 풺() => nameof(풺);
    }
}

namespace SimHub.Licensing
{
    public static partial class LicenseManager
    {
        private static string Get(string hidden) => hidden.Length.ToString();

        internal static string PublicKey => nameof(PublicKey);

        private static string SecondaryListSeparator => nameof(SecondaryListSeparator);

        private static string MissingMachineId => nameof(MissingMachineId);
    }
}
