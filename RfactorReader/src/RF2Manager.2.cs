/*
 * Specializes RF2ManagerBase with WrapV2 and tags it with an install-pack attribute pointing to
 * RF2InstallManager; both constructors only forward to the base.
 */
using GameReaderCommon;
using RfactorReader.RF2;
using System;

namespace RfactorReader
{
    [GamePakInstallManagerAttribute(@"_Addons\GamePlugins\RFactor2\install.pak", typeof(RF2InstallManager), null)]
    public class RF2Manager : RF2ManagerBase<WrapV2>
    {
        public RF2Manager(String gamecode) : base(gamecode) { }

        public RF2Manager() : base() { }
    }
}
