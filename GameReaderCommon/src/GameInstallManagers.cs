/*
 * Declares two attributes that each build an install manager by reflection when CreateInstance is
 * called. Also declares a base class holding a UDP port and a Steam install path, which are set
 * only through its setter methods.
 */
using System;
using GameReaderCommon;

namespace GameReaderCommon
{
    public class GameInstallManagerAttribute : Attribute, IGameInstallManagerAttribute
    {
        public GameInstallManagerAttribute(Type installManagerType)
        {
            this.InstallManagerType = installManagerType;
        }

        public Type InstallManagerType { get; }

        /// <summary>
        /// Needs a public parameterless constructor on InstallManagerType; the cast throws if the
        /// created object is not an IGameInstallManager.
        /// </summary>
        public IGameInstallManager CreateInstance()
        {
            return (IGameInstallManager)Activator.CreateInstance(InstallManagerType);
        }
    }

    public class GamePakInstallManagerAttribute : Attribute, IGameInstallManagerAttribute
    {
        public GamePakInstallManagerAttribute(string pakPath)
        {
            this.PakPath = pakPath;
        }

        public GamePakInstallManagerAttribute(string pakPath, Type pakManagerType)
        {
            this.PakPath = pakPath;
            this.PakManagerType = pakManagerType;
        }

        public string PakPath { get; }
        public Type PakManagerType { get; }

        /// <summary>
        /// Without a manager type, the default GamePakInstallManager is used; otherwise the given
        /// type must have a public constructor that takes the pak path string.
        /// </summary>
        public IGameInstallManager CreateInstance()
        {
            if (PakManagerType == null)
            {
                return new GamePakInstallManager(PakPath);
            }
            else
            {
                return (IGameInstallManager)Activator.CreateInstance(PakManagerType, PakPath);
            }
        }
    }

    public abstract class GameInstallManagerBase
    {
        public int UDPPort { get; private set; }
        public string SteamInstallPath { get; private set; }

        public void SetUDPPort(int port)
        {
            UDPPort = port;
        }

        public void SetSteamInstallPath(string installPath)
        {
            SteamInstallPath = installPath;
        }
    }
}
