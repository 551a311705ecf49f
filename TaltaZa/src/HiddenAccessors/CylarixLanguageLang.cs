// Stand-in for a hidden string accessor (the CylarixLanguage.Lang string table that
// Serial/SerialPortDescriptionHelper.cs reads its strings from; no file of the repo holds it).
// It only lets the code compile: it decodes nothing and holds none of the hidden text. Each
// member returns its own name, so the values stay distinct (the helper keys a dictionary by them).
namespace CylarixLanguage
{
    internal static class Lang
    {
        internal static string ACM => nameof(ACM);
        internal static string CH340DriverLowerVersionKudos => nameof(CH340DriverLowerVersionKudos);
        internal static string ComPortPrefix => nameof(ComPortPrefix);
        internal static string IBloodyPortDriver => nameof(IBloodyPortDriver);
        internal static string IBloodyVidPid => nameof(IBloodyVidPid);
        internal static string IPortTTL => nameof(IPortTTL);
        internal static string IVidPidSeparator => nameof(IVidPidSeparator);
        internal static string PhysicalUsb => nameof(PhysicalUsb);
        internal static string PluginNotLoaded => nameof(PluginNotLoaded);
        internal static string PortCutRegex => nameof(PortCutRegex);
        internal static string ReservedDevice01 => nameof(ReservedDevice01);
        internal static string ReservedDevice02 => nameof(ReservedDevice02);
        internal static string ReservedDevice03 => nameof(ReservedDevice03);
        internal static string ReservedDevice04 => nameof(ReservedDevice04);
        internal static string ReservedDevice05 => nameof(ReservedDevice05);
        internal static string ReservedDevice06 => nameof(ReservedDevice06);
        internal static string ReservedDevice07 => nameof(ReservedDevice07);
        internal static string ReservedDevice08 => nameof(ReservedDevice08);
        internal static string ReservedDevice09 => nameof(ReservedDevice09);
        internal static string ReservedDevice10 => nameof(ReservedDevice10);
        internal static string ReservedDevice11 => nameof(ReservedDevice11);
        internal static string ReservedDevice12 => nameof(ReservedDevice12);
        internal static string ReservedDevice13 => nameof(ReservedDevice13);
        internal static string ReservedDevice14 => nameof(ReservedDevice14);
        internal static string ReservedDevice15 => nameof(ReservedDevice15);
        internal static string ReservedDevice16 => nameof(ReservedDevice16);
        internal static string ReservedDevice17 => nameof(ReservedDevice17);
        internal static string ReservedDevice18 => nameof(ReservedDevice18);
        internal static string ReservedDevice19 => nameof(ReservedDevice19);
        internal static string ReservedDevice20 => nameof(ReservedDevice20);
        internal static string ReservedDevice21 => nameof(ReservedDevice21);
        internal static string ReservedDevice22 => nameof(ReservedDevice22);
        internal static string ReservedDevice23 => nameof(ReservedDevice23);
        internal static string ReservedDevice24 => nameof(ReservedDevice24);
        internal static string ReservedDevice25 => nameof(ReservedDevice25);
        internal static string ReservedDevice26 => nameof(ReservedDevice26);
        internal static string ReservedDevice27 => nameof(ReservedDevice27);
        internal static string ReservedDevice28 => nameof(ReservedDevice28);
        internal static string ReservedDevice30 => nameof(ReservedDevice30);
        internal static string ReservedDevice31 => nameof(ReservedDevice31);
        internal static string ReservedDevice32 => nameof(ReservedDevice32);
        internal static string ReservedDevice33 => nameof(ReservedDevice33);
        internal static string ak64Driver => nameof(ak64Driver);
        internal static string lgEmpty => nameof(lgEmpty);
        internal static string lgFake340 => nameof(lgFake340);
        internal static string lgIsNotTheListWithPortName => nameof(lgIsNotTheListWithPortName);
        internal static string lgKudoAndBlood => nameof(lgKudoAndBlood);
        internal static string lgNoDriver => nameof(lgNoDriver);
        internal static string lgParseListPortCOM => nameof(lgParseListPortCOM);
        internal static string lgPort => nameof(lgPort);
        internal static string lgPortDetected => nameof(lgPortDetected);
        internal static string lgPortIsGone => nameof(lgPortIsGone);
        internal static string lgPortsSearchError => nameof(lgPortsSearchError);
        internal static string lgReservedReason01 => nameof(lgReservedReason01);
        internal static string lgReservedReason02 => nameof(lgReservedReason02);
        internal static string lgReservedReason03 => nameof(lgReservedReason03);
        internal static string lgReservedReason04 => nameof(lgReservedReason04);
        internal static string lgReservedReason05 => nameof(lgReservedReason05);
        internal static string lgReservedReason06 => nameof(lgReservedReason06);
        internal static string lgReservedReason07 => nameof(lgReservedReason07);
        internal static string lgReservedReason08 => nameof(lgReservedReason08);
        internal static string lgReservedReason09 => nameof(lgReservedReason09);
        internal static string lgReservedReason10 => nameof(lgReservedReason10);
        internal static string lgReservedReason11 => nameof(lgReservedReason11);
        internal static string lgReservedReason12 => nameof(lgReservedReason12);
        internal static string lgReservedReason13 => nameof(lgReservedReason13);
        internal static string lgReservedReason14 => nameof(lgReservedReason14);
        internal static string lgReservedReason15 => nameof(lgReservedReason15);
        internal static string lgReservedReason16 => nameof(lgReservedReason16);
        internal static string lgReservedReason17 => nameof(lgReservedReason17);
        internal static string lgReservedReason18 => nameof(lgReservedReason18);
        internal static string lgReservedReason19 => nameof(lgReservedReason19);
        internal static string lgReservedReason20 => nameof(lgReservedReason20);
        internal static string lgReservedReason21 => nameof(lgReservedReason21);
        internal static string lgReservedReason22 => nameof(lgReservedReason22);
        internal static string lgReservedReason23 => nameof(lgReservedReason23);
        internal static string lgReservedReason24 => nameof(lgReservedReason24);
        internal static string lgUsedFallback => nameof(lgUsedFallback);
        internal static string lgUsedFallbackUnknown => nameof(lgUsedFallbackUnknown);
        internal static string lgV3ReportMeLG => nameof(lgV3ReportMeLG);
        internal static string lgwithDriver => nameof(lgwithDriver);
        internal static string rkUsbSerPath => nameof(rkUsbSerPath);
        internal static string v340 => nameof(v340);
    }
}
