using System.ComponentModel;

namespace SerialDash
{
    /// <summary>
    /// One shared PropertyChangedEventArgs per property name, so the settings classes raise
    /// PropertyChanged without allocating.
    /// </summary>
    internal static class bl
    {
        /// <summary>
        /// Each string must equal the name of the property being raised, exactly and with the same
        /// casing, or listeners won't match it. PropertyChangedEventArgs can't be changed once
        /// built, so one instance can be raised by any number of objects and threads. To add a
        /// property, add a field whose string matches its name exactly. Renaming a property means
        /// changing its string here too, or its change notifications stop reaching anyone bound to
        /// the new name.
        /// </summary>
        public static readonly PropertyChangedEventArgs AdditionalButtonsCount = new PropertyChangedEventArgs("AdditionalButtonsCount");
        public static readonly PropertyChangedEventArgs BufferSize = new PropertyChangedEventArgs("BufferSize");
        public static readonly PropertyChangedEventArgs ConnectedDevice = new PropertyChangedEventArgs("ConnectedDevice");
        public static readonly PropertyChangedEventArgs ConnectedModel = new PropertyChangedEventArgs("ConnectedModel");
        public static readonly PropertyChangedEventArgs Controller = new PropertyChangedEventArgs("Controller");
        public static readonly PropertyChangedEventArgs CurrentBaudRate = new PropertyChangedEventArgs("CurrentBaudRate");
        public static readonly PropertyChangedEventArgs DatagramMaxLength = new PropertyChangedEventArgs("DatagramMaxLength");
        public static readonly PropertyChangedEventArgs DeviceName = new PropertyChangedEventArgs("DeviceName");
        public static readonly PropertyChangedEventArgs ExpandedFeatures = new PropertyChangedEventArgs("ExpandedFeatures");
        public static readonly PropertyChangedEventArgs FailedDatagramsCount = new PropertyChangedEventArgs("FailedDatagramsCount");
        public static readonly PropertyChangedEventArgs Features = new PropertyChangedEventArgs("Features");
        public static readonly PropertyChangedEventArgs GLCDCount = new PropertyChangedEventArgs("GLCDCount");
        public static readonly PropertyChangedEventArgs HasBoost = new PropertyChangedEventArgs("HasBoost");
        public static readonly PropertyChangedEventArgs HasGearMatrix = new PropertyChangedEventArgs("HasGearMatrix");
        public static readonly PropertyChangedEventArgs HasI2CLcd = new PropertyChangedEventArgs("HasI2CLcd");
        public static readonly PropertyChangedEventArgs HasPerformanceStatistics = new PropertyChangedEventArgs("HasPerformanceStatistics");
        public static readonly PropertyChangedEventArgs HasRGBMatrix = new PropertyChangedEventArgs("HasRGBMatrix");
        public static readonly PropertyChangedEventArgs HasSpeedo = new PropertyChangedEventArgs("HasSpeedo");
        public static readonly PropertyChangedEventArgs HasTacho = new PropertyChangedEventArgs("HasTacho");
        public static readonly PropertyChangedEventArgs InUse = new PropertyChangedEventArgs("InUse");
        public static readonly PropertyChangedEventArgs IsBluetooth = new PropertyChangedEventArgs("IsBluetooth");
        public static readonly PropertyChangedEventArgs IsLeonardo = new PropertyChangedEventArgs("IsLeonardo");
        public static readonly PropertyChangedEventArgs LCDRefreshSpeed = new PropertyChangedEventArgs("LCDRefreshSpeed");
        public static readonly PropertyChangedEventArgs MCUModel = new PropertyChangedEventArgs("MCUModel");
        public static readonly PropertyChangedEventArgs MCUSignature = new PropertyChangedEventArgs("MCUSignature");
        /// <summary>
        /// The string is kept exactly as the property is named. Changing only the spelling here
        /// breaks the match with that property.
        /// </summary>
        public static readonly PropertyChangedEventArgs MapDecription = new PropertyChangedEventArgs("MapDecription");
        public static readonly PropertyChangedEventArgs MaxAheadDatagrams = new PropertyChangedEventArgs("MaxAheadDatagrams");
        public static readonly PropertyChangedEventArgs Motors = new PropertyChangedEventArgs("Motors");
        public static readonly PropertyChangedEventArgs MotorsBoard = new PropertyChangedEventArgs("MotorsBoard");
        public static readonly PropertyChangedEventArgs MotorsCount = new PropertyChangedEventArgs("MotorsCount");
        public static readonly PropertyChangedEventArgs NamePortAndSpeedDescription = new PropertyChangedEventArgs("NamePortAndSpeedDescription");
        public static readonly PropertyChangedEventArgs OLEDCount = new PropertyChangedEventArgs("OLEDCount");
        public static readonly PropertyChangedEventArgs PortName = new PropertyChangedEventArgs("PortName");
        public static readonly PropertyChangedEventArgs RGBLedsCount = new PropertyChangedEventArgs("RGBLedsCount");
        public static readonly PropertyChangedEventArgs ReceivedDatagramsCount = new PropertyChangedEventArgs("ReceivedDatagramsCount");
        /// <summary>
        /// Both entries must keep the same spelling as their properties, just like every other
        /// entry.
        /// </summary>
        public static readonly PropertyChangedEventArgs ReemitedDatagramsCount = new PropertyChangedEventArgs("ReemitedDatagramsCount");
        public static readonly PropertyChangedEventArgs ReemitedDatagramsDueToWait = new PropertyChangedEventArgs("ReemitedDatagramsDueToWait");
        public static readonly PropertyChangedEventArgs RefreshPerSecond = new PropertyChangedEventArgs("RefreshPerSecond");
        public static readonly PropertyChangedEventArgs RgbLeds = new PropertyChangedEventArgs("RgbLeds");
        public static readonly PropertyChangedEventArgs RotaryEncodersCount = new PropertyChangedEventArgs("RotaryEncodersCount");
        public static readonly PropertyChangedEventArgs SentDatagramsCount = new PropertyChangedEventArgs("SentDatagramsCount");
        public static readonly PropertyChangedEventArgs SimpleModuleCount = new PropertyChangedEventArgs("SimpleModuleCount");
        public static readonly PropertyChangedEventArgs TM1638ModulesCount = new PropertyChangedEventArgs("TM1638ModulesCount");
        public static readonly PropertyChangedEventArgs TargetRGBMatrix = new PropertyChangedEventArgs("TargetRGBMatrix");
        public static readonly PropertyChangedEventArgs USBDeviceName = new PropertyChangedEventArgs("USBDeviceName");
        public static readonly PropertyChangedEventArgs USBDriverVersion = new PropertyChangedEventArgs("USBDriverVersion");
        public static readonly PropertyChangedEventArgs UniqueId = new PropertyChangedEventArgs("UniqueId");
        /// <summary>
        /// These are separate from DeviceName and UniqueId above, because names are compared with
        /// their casing. Each one belongs to the property spelled the same way.
        /// </summary>
        public static readonly PropertyChangedEventArgs deviceName = new PropertyChangedEventArgs("deviceName");
        public static readonly PropertyChangedEventArgs deviceUniqueId = new PropertyChangedEventArgs("deviceUniqueId");
        /// <summary>
        /// Lower-case names like this one still follow the rule: the string is the property's exact
        /// name.
        /// </summary>
        public static readonly PropertyChangedEventArgs disabled = new PropertyChangedEventArgs("disabled");
        public static readonly PropertyChangedEventArgs displayModules = new PropertyChangedEventArgs("displayModules");
        public static readonly PropertyChangedEventArgs readButtons = new PropertyChangedEventArgs("readButtons");
        public static readonly PropertyChangedEventArgs speedLevel = new PropertyChangedEventArgs("speedLevel");
    }
}
