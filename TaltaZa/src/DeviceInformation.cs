/*
 * Enumerates the devices of a Windows setup class and turns each one into a DeviceInformation
 * record. GetDeviceInformation resolves the class name to one or more class GUIDs and opens a
 * device list for each GUID. It walks each list by index and reads the instance id, friendly name,
 * bus-reported description, driver version and INF path. It then parses vendor and product ids
 * from the instance id and a port name from the name. The properties have private setters, so
 * records are filled only during this enumeration, and each device list is destroyed after its
 * walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TaltaZa
{
  /// <summary>
  /// Win32 support for finding properties of devices based on the setup class of the device.
  /// </summary>
  public partial class DeviceInformation
  {
    /// <summary>
    /// Setup class names meant to be passed as the className argument of GetDeviceInformation.
    /// </summary>
    public static readonly string SerialPort = "Ports";
    public static readonly string Usb = "USB";
    public static readonly object DisplayNameProperty = _SetupDi.DEVPKEY_Device_FriendlyName;

    private string _name;
    private string _busReportedDeviceDesc;
    private string _deviceDriverVersion;
    private string _instanceId;
    private string _driverInfPath;
    private string _vid;
    private string _pid;
    private string _portName;

    /// <summary>
    /// Captures the four hex digits after VID_; an instance id such as USB\VID_2341&amp;PID_0043\x
    /// yields VID "2341", and the PID pattern yields "0043".
    /// </summary>
    private const string _VidPattern = @"VID_([0-9A-F]{4})";
    private const string _PidPattern = @"PID_([0-9A-F]{4})";

    /// <summary>
    /// Private, so instances come only from GetDeviceInformation.
    /// </summary>
    private DeviceInformation()
    {
    }

    public string Name
    {
      get
      {
        return _name;
      }
      private set
      {
        _name = value;
      }
    }

    public string BusReportedDeviceDesc
    {
      get
      {
        return _busReportedDeviceDesc;
      }
      private set
      {
        _busReportedDeviceDesc = value;
      }
    }

    public string DeviceDriverVersion
    {
      get
      {
        return _deviceDriverVersion;
      }
      private set
      {
        _deviceDriverVersion = value;
      }
    }

    public string InstanceId
    {
      get
      {
        return _instanceId;
      }
      private set
      {
        _instanceId = value;
      }
    }

    public string DriverInfPath
    {
      get
      {
        return _driverInfPath;
      }
      private set
      {
        _driverInfPath = value;
      }
    }

    public string VID
    {
      get
      {
        return _vid;
      }
      private set
      {
        _vid = value;
      }
    }

    public string PID
    {
      get
      {
        return _pid;
      }
      private set
      {
        _pid = value;
      }
    }

    public string PortName
    {
      get
      {
        return _portName;
      }
      private set
      {
        _portName = value;
      }
    }

    public static IEnumerable<DeviceInformation> GetDeviceInformation(string className)
    {
      List<DeviceInformation> result = new List<DeviceInformation>();
      // One class name may map to several GUIDs; devices from all of them are appended to the same
      // list.
      foreach (Guid portClass in _SetupDi.GetClassGuid(className))
      {
        IntPtr handle = _SetupDi.GetDevices(portClass);
        // A zero handle means no list was opened for this GUID, so it is skipped.
        if (handle != IntPtr.Zero)
        {
          UInt32 i = 0;
          try
          {
            object deviceInfo = _SetupDi.GetDeviceInfo(handle, i);
            // Indices are read from 0 upward until GetDeviceInfo returns null, which ends the walk
            // for this list.
            while (deviceInfo != null)
            {
              String instanceId = _SetupDi.GetDeviceProperty(handle, deviceInfo, _SetupDi.DEVPKEY_Device_InstanceId) as string;

              DeviceInformation info = new DeviceInformation();
              info.InstanceId = instanceId;
              info.Name = _SetupDi.GetDeviceProperty(handle, deviceInfo, _SetupDi.DEVPKEY_Device_FriendlyName) as String;
              info.BusReportedDeviceDesc = _SetupDi.GetDeviceProperty(handle, deviceInfo, _SetupDi.DEVPKEY_Device_BusReportedDeviceDesc) as String;
              info.DeviceDriverVersion = _SetupDi.GetDeviceProperty(handle, deviceInfo, _SetupDi.DEVPKEY_Device_DriverVersion) as String;
              info.DriverInfPath = _SetupDi.GetDeviceProperty(handle, deviceInfo, _SetupDi.DEVPKEY_Device_DriverInfPath) as String;

              // IgnoreCase lets lowercase prefixes and hex digits match; when there is no match,
              // VID or PID stays null.
              Match vidMatch = Regex.Match(instanceId, _VidPattern, RegexOptions.IgnoreCase);
              Match pidMatch = Regex.Match(instanceId, _PidPattern, RegexOptions.IgnoreCase);
              if (vidMatch.Success)
              {
                info.VID = vidMatch.Groups[1].Value;
              }
              if (pidMatch.Success)
              {
                info.PID = pidMatch.Groups[1].Value;
              }

              // If the pattern matches several times, the first group of the last match becomes
              // the port name.
              MatchCollection portNameMatch = Regex.Matches(info?.Name ?? _SerialPortName, _SerialPortNamePattern);
              if (portNameMatch.Count > 0)
              {
                info.PortName = portNameMatch.Cast<Match>().Last().Groups[1].Value;
              }

              // This fallback runs after port parsing, so PortName is taken from the friendly name
              // and not from the instance id.
              if(info.Name == null)
              {
                info.Name = instanceId;
              }

              result.Add(info);
              i++;
              deviceInfo = _SetupDi.GetDeviceInfo(handle, i);
            }
          }
          finally
          {
            // Runs even if a property read throws, so the device list handle is released either
            // way.
            _SetupDi.DestroyDeviceInfoList(handle);
          }
        }
      }
      // Empty when the class name yields no GUIDs or no devices.
      return result;
    }
  }
}
