/*
 * Supplies SimHub motion and feedback data from a flight simulator through a helper process. The
 * constructor kills any running SimHubFS process, opens a FlightSimulatorReader on UDP port 25646
 * and launches the helper, whose console output is logged; Exit stops the helper and disposes the
 * reader. Each sample is the reader's latest FSTelemetry. The GD_ overrides convert its feet,
 * knots and radians into meters, km/h and degrees, and flip the sign on some axes. GD_FeedbackData
 * compares the new and old samples to count ground contacts and to derive suspension velocity from
 * the landing-gear animation, while the camera state decides whether the sim counts as running,
 * paused or on track.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GSIReader.Condor;
using log4net;
using Newtonsoft.Json;
using static SimHub.Logging;
using SimHubFS.DataDefinition;
using System;
using System.CodeDom;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using TaltaZa.Extensions;

namespace GSIReader.FlightSimulator
{
  public class FlightSimulatorManager : SimpleGameManagerBase<FSTelemetry, FlightSimulatorReader>
  {
    /// <summary>
    /// Running total of ground contacts, carried between GD_FeedbackData calls and reset to 0
    /// whenever a sample does not qualify.
    /// </summary>
    private int lastContactscount;
    /// <summary>
    /// Last camera value seen by IsRunning; used only to log changes.
    /// </summary>
    private int lastCameraState;

    /// <summary>
    /// Virtual, so a derived manager can launch a different helper executable.
    /// </summary>
    public virtual string TelemetryEnablerPath => "_Addons\\GamePlugins\\FlightSimulator\\SimHubFS.exe";

    /// <summary>
    /// True airspeed times 1.852, the knots to km/h factor; GD_GroundSpeedKmH uses the same value.
    /// </summary>
    protected override double GD_SpeedKmh() => data.GameNewData.Raw.FSStatus.AirSpeedTrue * 1.852;

    public Process TelemetryApp { get; }

    /// <summary>
    /// Body accelerations are scaled by 0.3048 (feet to meters); sway and surge are negated, heave
    /// is not.
    /// </summary>
    protected override double? GD_AccelerationSway() => -this.NewData.Raw.FSStatus.AccelerationBodyX * .3048;
    protected override double? GD_AccelerationSurge() => -this.NewData.Raw.FSStatus.AccelerationBodyZ * .3048;
    protected override double? GD_AccelerationHeave() => this.NewData.Raw.FSStatus.AccelerationBodyY * .3048;

    /// <summary>
    /// Flat approximation around latitude 0, longitude 0: latitude scales straight to meters, while
    /// longitude is shrunk by the cosine of the latitude. Example: at latitude 60, cos is 0.5, so
    /// one degree of longitude gives 55,660 m east, while one degree of latitude gives 111,320 m
    /// north.
    /// </summary>
    static double[] ComputeVectorFromOrigin(double latitude, double longitude)
    {
      double latConversionFactor = 111320 * Math.Cos(DegreesToRadians(latitude));
      double x = longitude * latConversionFactor; // Convert longitude to meters
      double z = latitude * 111320; // Convert latitude to meters, north is away from origin on Z axis
      return new[] { x, z };
    }

    static double DegreesToRadians(double degrees)
    {
      return degrees * Math.PI / 180;
    }

    /// <summary>
    /// Returns east, altitude in meters and north as x, y and z.
    /// </summary>
    protected override double[] GD_CarCoordinates()
    {
      var latLong = ComputeVectorFromOrigin(this.NewData.Raw.FSStatus.PlaneLatitude, this.NewData.Raw.FSStatus.PlaneLongitude);
      return new[]
      {
        latLong[0],
        ConvertFeetToMeters(this.NewData.Raw.FSStatus.PlaneAltitude),
        latLong[1]
      };
    }

    private static double ConvertFeetToMeters(double feet)
    {
      return feet * 0.3048; // 1 foot = 0.3048 meters
    }

    protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
    {
      return new FeedbackCapabilities()
      {
        Brake = true,
        Gear = false,
        GearGrinding = false,
        RPM = true,
        WheelsRumble = false,
        Speed = true,
        SuspensionVelocity = true,
        WheelsSlip = false,
        WheelsRPS = false,
        WheelsSpeed = false,
        Yaw = true,
        Pitch = true,
        Roll = true,
        Sway = true,
        Surge = true,
        Heave = true,
        LocalVelocity = true,
        PitchChangeVelocity = true,
        RollChangeVelocity = true,
        YawChangeVelocity = true,
        FlightGroundContactsCount = true,
        FlightIsOnGround = true,
        UseGimbleLockSanitizer = true
      };
    }

    protected override double GD_Rpms() => GetRPMs(data.GameNewData.Raw.FSStatus);

    /// <summary>
    /// Averages the RPM of the first NumberOfEngines engines, at most four because the array holds
    /// four entries, with 0 passed as the default for an empty set. Example: a twin at 2000 and
    /// 2200 RPM gives 2100.
    /// </summary>
    private double GetRPMs(FSStatus fSStatus)
    {
      return new[] {
        fSStatus.GeneralEngRPM1,
        fSStatus.GeneralEngRPM2,
        fSStatus.GeneralEngRPM3,
        fSStatus.GeneralEngRPM4
      }.Take((int)fSStatus.NumberOfEngines)
      .AverageOrDefault(i => i, 0);
    }

    protected override double GD_MaxRpm() => data.GameNewData.Raw.FSStatus.MaxRatedEngineRPM;

    /// <summary>
    /// Body rotation rates map X to pitch, Y to yaw and negated Z to roll.
    /// </summary>
    protected override double? GD_PitchChangeVelocity() => this.NewData.Raw.FSStatus.RotationVelocityBodyX;
    protected override double? GD_RollChangeVelocity() => -this.NewData.Raw.FSStatus.RotationVelocityBodyZ;
    protected override double? GD_YawChangeVelocity() => this.NewData.Raw.FSStatus.RotationVelocityBodyY;

    protected override double? GD_GroundSpeedKmH() => data.GameNewData.Raw.FSStatus.AirSpeedTrue * 1.852;

    protected override FeedbackData GD_FeedbackData()
    {
      // Feedback that compares samples only runs when the game is running, the speed is above 1
      // km/h and a previous sample exists, since OldData is dereferenced below.
      var run = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
      var data2 = new FeedbackData { DefaultMaxSpeed = 200 };
      // Velocity is passed as body Z, body X and negated body Y, in that order.
      data2.LocalVelocity = new LocalVelocity((double)this.NewData.Raw.FSStatus.VelocityBodyZ, (double)this.NewData.Raw.FSStatus.VelocityBodyX, -(double)this.NewData.Raw.FSStatus.VelocityBodyY);
      // On the ground if the airframe or gear 1, 2 or 3 report contact.
      data2.FlightIsOnGround = data.GameNewData.Raw.FSStatus.IsOnGround || data.GameNewData.Raw.FSStatus.IsOnGround || data.GameNewData.Raw.FSStatus.GearIsOnGround1 || data.GameNewData.Raw.FSStatus.GearIsOnGround2 || data.GameNewData.Raw.FSStatus.GearIsOnGround3;

      if (run)
      {
        // On track only while the camera is not 30 (LoadScreen in the enum), the camera has not
        // changed since the last sample, and the simulation start marker is unchanged.
        data2.OnTrack = this.NewData.Raw.FSStatus.CameraState != 30 &&
          this.NewData.Raw.FSStatus.CameraState == this.OldData.Raw.FSStatus.CameraState &&
          this.NewData.Raw.GlobalState.SimStartAt == this.OldData.Raw.GlobalState.SimStartAt;

        float[] newGearAnimations =
          new[]
          {
            this.NewData.Raw.FSStatus.GearAnimationPosition,
            this.NewData.Raw.FSStatus.GearAnimationPosition1,
            this.NewData.Raw.FSStatus.GearAnimationPosition2
          };

        float[] oldGearAnimations =
          new[]
          {
            this.OldData.Raw.FSStatus.GearAnimationPosition,
            this.OldData.Raw.FSStatus.GearAnimationPosition1,
            this.OldData.Raw.FSStatus.GearAnimationPosition2
          };

        // Seconds between the two packets; used as the divisor for suspension speed.
        var timeDelta = (this.NewData.Raw.PacketTime - this.OldData.Raw.PacketTime).TotalSeconds;

        // Each of the five ground flags that went from false to true adds one to the running
        // total. Example: a total of 4, with the main flag and gear 1 touching down in this
        // sample, gives 6.
        data2.FlightGroundContactsCount = this.lastContactscount;

        data2.FlightGroundContactsCount += (data.GameNewData.Raw.FSStatus.IsOnGround && !data.GameOldData.Raw.FSStatus.IsOnGround ? 1 : 0);

        data2.FlightGroundContactsCount += (data.GameNewData.Raw.FSStatus.GearIsOnGround && !data.GameOldData.Raw.FSStatus.GearIsOnGround ? 1 : 0);

        data2.FlightGroundContactsCount += (data.GameNewData.Raw.FSStatus.GearIsOnGround1 && !data.GameOldData.Raw.FSStatus.GearIsOnGround1 ? 1 : 0);

        data2.FlightGroundContactsCount += (data.GameNewData.Raw.FSStatus.GearIsOnGround2 && !data.GameOldData.Raw.FSStatus.GearIsOnGround2 ? 1 : 0);

        data2.FlightGroundContactsCount += (data.GameNewData.Raw.FSStatus.GearIsOnGround3 && !data.GameOldData.Raw.FSStatus.GearIsOnGround3 ? 1 : 0);

        this.lastContactscount = data2.FlightGroundContactsCount;

        // Skips suspension output when packets share a timestamp or arrive out of order, which
        // avoids a zero or negative divisor.
        if (timeDelta > 0)
        {
          // Change in gear animation position, divided by 100, per second. Example: 50 to 60 over
          // 0.1 s gives 0.1 / 0.1 = 1.0.
          var veloFromSuspension1 = ((newGearAnimations[0] - oldGearAnimations[0]) / 100) / timeDelta;
          var veloFromSuspension2 = ((newGearAnimations[1] - oldGearAnimations[1]) / 100) / timeDelta;
          var veloFromSuspension3 = ((newGearAnimations[2] - oldGearAnimations[2]) / 100) / timeDelta;

          // Slots 0 and 2 average gear 0 with gear 1, and slots 1 and 3 average gear 0 with gear
          // 2; the same four values go into both arrays.
          data2.SuspensionVelocityMs[0] = (veloFromSuspension1 + veloFromSuspension2) / 2;
          data2.SuspensionVelocityMs[1] = (veloFromSuspension1 + veloFromSuspension3) / 2;
          data2.SuspensionVelocityMs[2] = (veloFromSuspension1 + veloFromSuspension2) / 2;
          data2.SuspensionVelocityMs[3] = (veloFromSuspension1 + veloFromSuspension3) / 2;


          data2.SuspensionVelocity[0] = (veloFromSuspension1 + veloFromSuspension2) / 2;
          data2.SuspensionVelocity[1] = (veloFromSuspension1 + veloFromSuspension3) / 2;
          data2.SuspensionVelocity[2] = (veloFromSuspension1 + veloFromSuspension2) / 2;
          data2.SuspensionVelocity[3] = (veloFromSuspension1 + veloFromSuspension3) / 2;
        }
      }
      else
      {
        // Any sample that does not qualify restarts the contact count at 0.
        this.lastContactscount = 0;
      }


      return data2;
    }

    protected override string GD_CarModel()
    {
      return this.NewData.Raw.FSStatus.Title;
    }
    public FlightSimulatorManager()
    {
      try
      {
        // Existing SimHubFS processes are killed first; a failure here is logged and start-up
        // continues.
        foreach (var previousInstance in Process.GetProcessesByName("SimHubFS"))
        {
          using (previousInstance)
            // Kill instance
            previousInstance.Kill();
        }
      }
      catch (Exception e)
      {
        Current.Error("Can't stop existing flight simulator telemetry plugin : " + e.ToString());
      }
      try
      {

        this.datareader = new FlightSimulatorReader(25646);

        // Output and error streams are redirected and read asynchronously into the log;
        // EnableRaisingEvents must be set for Exited to fire.
        var pExe = new ProcessStartInfo() { FileName = TelemetryEnablerPath, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true };
        var p = new Process() { StartInfo = pExe };
        p.OutputDataReceived += this.OutputHandler;
        p.ErrorDataReceived += this.OutputHandler;

        p.Exited += new EventHandler(this.Proc_Exited);
        p.EnableRaisingEvents = true;
        p.Start();
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        TelemetryApp = p;
      }
      catch (Exception e)
      {
        Current.Error("Can't stop existing flight simulator telemetry plugin : " + e.ToString());
      }
    }

    /// <summary>
    /// Fires whenever the helper ends, unless Exit has unsubscribed it first.
    /// </summary>
    private void Proc_Exited(object sender, EventArgs e)
    {
      Current.Error("Flight Simulator Telemetry acquisition process unexpectedly exited (Did you enable Simconnect option during SimHub installation ?)");
    }

    private void OutputHandler(object sender, DataReceivedEventArgs e)
    {
      if (!String.IsNullOrEmpty(e.Data))
      {
        Current.Info($"Flight Sim Game Telemetry : " + e.Data);
      }
    }

    /// <summary>
    /// Numeric camera codes as reported in FSStatus.CameraState; 1, 18, 20 and the other gaps have
    /// no name.
    /// </summary>
    public enum CameraState
    {
      Cockpit = 2,
      ExternalOrChase = 3,
      Drone = 4,
      FixedOnPlane = 5,
      Environment = 6,
      SixDoF = 7,
      Gameplay = 8,
      Showcase = 9,
      DroneAircraft = 10,
      Waiting = 11,
      WorldMap = 12,
      HangarRTC = 13,
      HangarCustom = 14,
      MenuRTC = 15,
      InGameRTC = 16,
      Replay = 17,
      DroneTopDown = 19,
      Hangar = 21,
      Ground = 24,
      FollowTrafficAircraft = 25,
      Walkaround = 26,
      Photo = 27,
      TransitionToInFlightMenu = 29,
      LoadScreen = 30,
      PreloadScreen = 31,
      Home = 32,
      FreeLook = 33,
      InFlightMenu = 35,
      HomeScreen = 36,
    }

    public override void Exit()
    {
      try
      {
        // Unsubscribing before Kill keeps a deliberate stop from logging the unexpected-exit
        // error; the reader is disposed even if stopping the helper fails.
        if (this.TelemetryApp?.HasExited == false)
        {
          this.TelemetryApp.Exited -= new EventHandler(this.Proc_Exited);
          this.TelemetryApp?.Kill();
        }
      }
      catch (Exception e)
      {
        Current.Error("Can't stop flight simulator telemetry plugin : " + e.ToString());
      }
      this.datareader?.Dispose();
    }

    protected override void PreParseData()
    {
    }

    /// <summary>
    /// Pitch and bank are converted from radians to degrees and negated; heading is passed through
    /// without conversion.
    /// </summary>
    protected override double GD_OrientationPitch() => -GameReaderCommon.GeometryUtilities.RadianToDegree(data.GameNewData.Raw.FSStatus.PlanePitchDegrees);

    protected override double GD_OrientationRoll() => -GameReaderCommon.GeometryUtilities.RadianToDegree(data.GameNewData.Raw.FSStatus.PlaneBankDegrees);

    protected override double GD_OrientationYaw() => data.GameNewData.Raw.FSStatus.PlaneHeadingDegreesTrue;

    public override FSTelemetry GetDataSample() => new FSTelemetry() { };


    public override bool IsGameInRace() => true;

    protected override FSTelemetry GetNewRawData()
    {
      return this.datareader.LatestData;
    }

    protected override bool IsGameInMenus()
    {
      return false;
    }

    protected override bool IsGamePaused()
    {
      // Paused when the sim's global pause flag is set, or when the camera is in the in-flight
      // menu or its transition.
      return this.NewData.Raw.GlobalState.IsPaused || IsPaused(this.datareader.LatestData.FSStatus.CameraState);
    }

    protected override bool IsGameRunning()
    {
      // Running needs both an active reader and a camera state that IsRunning accepts.
      return this.datareader.IsRunning && this.IsRunning(this.datareader.LatestData.FSStatus.CameraState);
    }

    /// <summary>
    /// Casting any int to the enum succeeds, so unnamed codes reach the default branch and count as
    /// running; 0 and the listed menu, map, photo, walkaround and free-look cameras do not. The
    /// finally block logs and stores each changed camera value before the method returns.
    /// </summary>
    bool IsRunning(int cameraState)
    {
      CameraState currentCamera;
      try
      {
        currentCamera = (CameraState)cameraState;
        switch (currentCamera)
        {
          case 0:
          case CameraState.Waiting:
          case CameraState.WorldMap:
          case CameraState.MenuRTC:
          case CameraState.Walkaround:
          case CameraState.Photo:
          case CameraState.Home:
          case CameraState.FreeLook:
          case CameraState.HomeScreen:
            return false;
          default:
            return true;
        }

      }
      finally
      {
        if (this.lastCameraState != cameraState)
        {
          Current.Info($"FS Camera state changed to {(CameraState)cameraState}");
        }

        this.lastCameraState = cameraState;
      }
    }

    /// <summary>
    /// Only TransitionToInFlightMenu and InFlightMenu count as paused.
    /// </summary>
    bool IsPaused(int cameraState)
    {
      CameraState currentCamera = (CameraState)cameraState;
      if (currentCamera == CameraState.TransitionToInFlightMenu || currentCamera == CameraState.InFlightMenu)
      {
        return true;
      }
      return false;
    }

  }
}
