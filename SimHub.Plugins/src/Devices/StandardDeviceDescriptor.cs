/*
 * Describes a device defined by a zip package on disk. The package's device.json is read into a
 * StandardDevicePreset header, which is cached by file name in a JSON file under PluginsData and
 * reused while the file's last write time matches. The constructor copies identity and detection
 * fields from that header, and the icon and default settings are read from picture.png and
 * defaults.json in the same package when requested. Creating instances is handed to the factory of
 * the descriptor named by the header's InheritedFrom.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using SimHub.Plugins.Devices.Extensions;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices;

public class StandardDeviceDescriptor : DeviceDescriptor
{
    public override bool IsUserDefinition { get; }

    /// <summary>
    /// A missing or unreadable cache file is ignored and leaves an empty cache; the null check
    /// covers a load that yields nothing.
    /// </summary>
    static StandardDeviceDescriptor()
    {
        Presets = new Dictionary<string, StandardDevicePreset>();
        try
        {
            Presets = "PluginsData\\DevicesDesccriptorCache.json".FromJsonFile<Dictionary<string, StandardDevicePreset>>();
        }
        catch
        {
        }
        Presets = Presets ?? new Dictionary<string, StandardDevicePreset>();
    }

    private static StandardDevicePreset GetHeader(string filename, bool nocache)
    {
        // updated is set only when the cache had no entry and the factory ran, or when the file's
        // date changed.
        var updated = false;
        var result = nocache ? GetPresetHeader(filename) : Presets.GetOrAdd(filename, () =>
        {
            updated = true;
            return GetPresetHeader(filename);
        }, false);
        // A stale entry, whose stored date differs from the file's, is re-read, and the whole
        // cache is replaced with an empty dictionary before being saved.
        if (File.GetLastWriteTimeUtc(filename) != result.SourceFileDate)
        {
            result = GetPresetHeader(filename);
            Presets = new Dictionary<string, StandardDevicePreset>();
            updated = true;
        }
        // The cache file is rewritten only when something changed and caching is in use; with
        // nocache it is never written.
        if(updated && !nocache) Presets.ToJsonFile("PluginsData\\DevicesDesccriptorCache.json", false);
        return result;
    }

    private static Dictionary<string, StandardDevicePreset> Presets;

    public override DevicePublicationStatus PublicationStatus
    {
        get
        {
            if (!IsUserInstalled)
            {
                return DevicePublicationStatus.None;
            }
            return DevicePublicationStatus.InstalledDefinition;
        }
    }

    public StandardDeviceDescriptor(string filename, bool nocache = false, bool isUserInstalled = false)
    {
        StandardDevicePreset = GetHeader(filename, nocache);
        DeviceTypeID = StandardDevicePreset.StandardDeviceId;
        // Trim drops the space left by an empty brand: brand "" and name "Wheel" give "Wheel".
        Name = (StandardDevicePreset.Brand + " " + StandardDevicePreset.Name).Trim();
        Brand = StandardDevicePreset.Brand;
        MaximumInstances = StandardDevicePreset.MaximumInstances;
        DetectionDescriptor = StandardDevicePreset.DetectionDescriptor;
        IsDeprecated = StandardDevicePreset.IsDeprecated;
        CanDefineDefaults = false;
        Filename = filename;
        IsUserInstalled = isUserInstalled;
    }
    
    public string CurrentFileName => Path.GetFileNameWithoutExtension(Filename);

    private static StandardDevicePreset GetPresetHeader(string filename)
    {
        using var zip = ZipFile.Open(filename, ZipArchiveMode.Read);
        // Entry names are matched exactly and case-sensitively; a package without device.json
        // makes Open throw, and the exception reaches the caller.
        var entry = zip.Entries.FirstOrDefault(i => i.Name.Equals("device.json"));
        var lines = "";
        using(var stream = entry.Open())
        using (var memoryStream = new MemoryStream()) {
            stream.CopyTo(memoryStream);
            memoryStream.Position = 0;
            lines = Encoding.UTF8.GetString(memoryStream.ToArray());
        }
        var result = lines.FromJson<StandardDevicePreset>(false);
        // The stamped write time is what GetHeader compares to detect a changed package.
        result.SourceFileDate = File.GetLastWriteTimeUtc(filename);
        return result;
    }

    /// <summary>
    /// Evaluated on each read; the ?. yields null when the lookup returns no descriptor.
    /// </summary>
    public override Func<DeviceInstance> Factory => PluginManager.Instance.GetPlugin<DevicesPlugin>()
                                                          .GetDeviceDescriptor(StandardDevicePreset.InheritedFrom)?.Factory;

    public string Filename { get; }

    public bool IsUserInstalled { get; }

    public override BitmapImage Icon
    {
        get
        {
            try
            {
                // Any failure reading or decoding picture.png is logged, and the base icon is
                // returned instead.
                return GetIcon().ByteToImage();
            }
            catch (Exception e)
            {
                Logging.Current.Error(e.ToString());
            }
            return base.Icon;
        }
    }

    public StandardDevicePreset StandardDevicePreset { get; }

    public byte[] GetIcon()
    {
        using var zip = ZipFile.Open(Filename, ZipArchiveMode.Read);
        using var stream = zip.Entries.FirstOrDefault(i => i.Name.Equals("picture.png")).Open();
        using var memoryStream = new MemoryStream();
        stream.CopyTo(memoryStream);
        memoryStream.Position = 0;
        return memoryStream.ToArray();
    }

    internal override DeviceSaveSettings GetDefaultSettings()
    {
        try
        {
            using var zip = ZipFile.Open(Filename, ZipArchiveMode.Read);
            using var stream = zip.Entries.FirstOrDefault(i => i.Name.Equals("defaults.json")).Open();
            using var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            memoryStream.Position = 0;
            // A missing or malformed defaults.json is logged and falls back to the base defaults.
            return Encoding.UTF8.GetString(memoryStream.ToArray()).FromJson<DeviceSaveSettings>(false);
        }
        catch (Exception e)
        {
            Logging.Current.Error(e.ToString());
        }
        return base.GetDefaultSettings();
    }
}
