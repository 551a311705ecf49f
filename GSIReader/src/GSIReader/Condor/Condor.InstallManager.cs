/*
 * Checks and writes Condor's Settings\UDP.ini under the Steam install path so that its UDP output
 * targets the loopback address and the reader's UDPPort. ConfigureGame and GetInstallStatus parse
 * the file with the same parser settings, and both require the General, Connection and Misc
 * sections. The Set*Fields helpers write exactly the values that the Check*Fields helpers compare
 * against, so a file that ConfigureGame has written then reports Installed. The two manager
 * classes at the end attach this installer to their game readers.
 */
namespace GSIReader.Condor
{
  using ACToolsUtilities.Serialisation;
  using GameReaderCommon;
  using IniParser.Model;
  using System.Net;
  using System.Threading.Tasks;
  using TaltaZa;
  using TaltaZa.Extensions;

  public class CondorInstallManager : GameInstallManagerBase, IGameInstallManager
  {
    public Task<bool> ConfigureGame()
    {
      var iniReader = new IniFileReader();

      // No spaces around '=', and duplicate keys or sections are tolerated so that a file with
      // repeats still parses.
      iniReader.Parser.Configuration.AssigmentSpacer = "";
      iniReader.Parser.Configuration.AllowDuplicateKeys = true;
      iniReader.Parser.Configuration.AllowDuplicateSections = true;

      IniData data = null;

      string filename = SteamInstallPath + @"\Settings\UDP.ini";

      // If the file is absent, nothing is created and false is returned.
      if (FileOP.Exists(filename))
      {
        var iniContent = System.IO.File.ReadAllText(filename);
        data = iniReader.ReadData(iniContent);

        var settingsSectionExist = data.Sections["General"];
        // A missing section aborts before any change or backup is made.
        if (settingsSectionExist == null)
        {
          return Task.FromResult(false);
        }

        var ConnectionSection = data.Sections["Connection"];
        if (ConnectionSection == null)
        {
          return Task.FromResult(false);
        }

        var MiscSection = data.Sections["Misc"];
        if (MiscSection == null)
        {
          return Task.FromResult(false);
        }

        this.SetGeneralFields(settingsSectionExist);
        this.SetConnectionFields(ConnectionSection);
        this.SetMiscFields(MiscSection);

        // The original file is copied to a timestamped backup name before it is overwritten with
        // the edited data.
        System.IO.File.Copy(filename, $@"{filename}.simhubbak_{System.DateTime.Now.ToString("yyyyddmm_HHmmss")}");

        iniReader.SaveFile(filename, data);

        return Task.FromResult(true);
      }

      return Task.FromResult(false);
    }

    public GameInstallStatus GetInstallStatus()
    {
      var iniReader = new IniFileReader();

      iniReader.Parser.Configuration.AssigmentSpacer = "";
      iniReader.Parser.Configuration.AllowDuplicateKeys = true;
      iniReader.Parser.Configuration.AllowDuplicateSections = true;

      IniData data = null;

      string filename = SteamInstallPath + @"\Settings\UDP.ini";

      if (FileOP.Exists(filename))
      {
        // Any read or parse error maps to NotAvailable, while a missing file gives Unknown and a
        // missing section gives NotInstalled.
        try
        {
          var iniContent = System.IO.File.ReadAllText(filename);
          data = iniReader.ReadData(iniContent);

          var settingsSectionExist = data.Sections["General"];
          if (settingsSectionExist == null)
          {
            return GameInstallStatus.NotInstalled;
          }

          var ConnectionSection = data.Sections["Connection"];
          if (ConnectionSection == null)
          {
            return GameInstallStatus.NotInstalled;
          }

          var MiscSection = data.Sections["Misc"];
          if (MiscSection == null)
          {
            return GameInstallStatus.NotInstalled;
          }

          var isGeneralSectionGood = CheckGeneralFields(settingsSectionExist);
          var isConnectionSectionGood = CheckConnectionFields(ConnectionSection);
          var isMiscSectionGood = CheckMiscFields(MiscSection);

          // Installed requires all three sections to match.
          return (isGeneralSectionGood && isConnectionSectionGood && isMiscSectionGood) ? GameInstallStatus.Installed : GameInstallStatus.NotInstalled;
        }
        catch (System.Exception)
        {
          return GameInstallStatus.NotAvailable;
        }
      }

      return GameInstallStatus.Unknown;
    }

    /// <summary>
    /// Values are compared as exact strings, so "1" passes, but " 1", "true" or any other text
    /// fails.
    /// </summary>
    private bool CheckGeneralFields(KeyDataCollection general)
    {
      if (general["Enabled"] != "1")
      {
        return false;
      }

      return true;
    }

    private bool CheckConnectionFields(KeyDataCollection general)
    {
      if (general["Host"] != IPAddress.Loopback.ToString())
      {
        return false;
      }

      if (general["Port"] != this.UDPPort.ToString())
      {
        return false;
      }

      return true;
    }

    private bool CheckMiscFields(KeyDataCollection general)
    {
      // The send interval must be exactly 16, both extended-data flags must be on, and logging to
      // file must be off.
      if (general["SendIntervalMs"] != "16")
      {
        return false;
      }

      if (general["ExtendedData"] != "1")
      {
        return false;
      }

      if (general["ExtendedData1"] != "1")
      {
        return false;
      }

      if (general["LogToFile"] != "0")
      {
        return false;
      }

      return true;
    }

    private void SetGeneralFields(KeyDataCollection general)
    {
      general["Enabled"] = "1";
    }

    private void SetConnectionFields(KeyDataCollection general)
    {
      general["Host"] = IPAddress.Loopback.ToString();
      general["Port"] = this.UDPPort.ToString();
    }

    /// <summary>
    /// Writes the same four values that CheckMiscFields requires.
    /// </summary>
    private void SetMiscFields(KeyDataCollection general)
    {
      general["SendIntervalMs"] = "16";
      general["ExtendedData"] = "1";
      general["ExtendedData1"] = "1";
      general["LogToFile"] = "0";
    }
  }

  /// <summary>
  /// Both Condor versions share this install manager; the rest of their behaviour comes from
  /// CondorManager.
  /// </summary>
  [GameInstallManager(typeof(CondorInstallManager))]
  public class Condor3Manager : CondorManager
  {
  }

  [GameInstallManager(typeof(CondorInstallManager))]
  public class Condor2Manager : CondorManager
  {
  }
}
