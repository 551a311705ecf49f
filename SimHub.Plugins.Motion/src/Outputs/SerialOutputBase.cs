/*
 * Drives a motion controller over a serial port for any output whose settings carry a port name.
 * StartInternal disposes any earlier port, opens a new one with logging, RTS/DTR and a write
 * timeout, and runs the BeforeSerialOpen and AfterSerialOpen hooks around Open; only a fully
 * opened port is stored in SerialPort. Each UpdateInternal writes one fixed-length frame with a
 * value for every protocol axis, while KeepAliveInternal checks the port between updates. Incoming
 * controller bytes can be discarded through a handler serialized by a semaphore. Errors dispose
 * the port and go to ProcessCommunicationError, and StopInternal or CloseSerialPort flushes,
 * disposes and clears it.
 */
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Setup.Review;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using TaltaZa;
using TaltaZa.Serial;
using static SimHub.Plugins.Motion.Outputs.UI.SerialLoggingWindow;

namespace SimHub.Plugins.Motion.Outputs;

[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
public abstract class SerialOutputBase<TSettings> : MotionOutputBase<TSettings>
    where TSettings : OutputSettingsBase, ISerialPortSettings
{
    /// <summary>
    /// Null until StartInternal opens a port, and set back to null by CloseSerialPort.
    /// </summary>
    protected ISerialPort SerialPort;
    /// <summary>
    /// One permit, so at most one discard read runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Passed to SHSerialPort.CreatePort; subclasses can override it for a different line speed.
    /// </summary>
    protected virtual int BaudRate { get; } = 250000;

    protected void SubscribeDiscardData(ISerialPort serialPort)
    {
        // Removing the handler before adding it means repeated calls leave one subscription, not
        // several.
        serialPort.DataReceived -= Serial_DiscardDataReceived;
        serialPort.DataReceived += Serial_DiscardDataReceived;
    }

    protected void UnsubscribeDiscardData(ISerialPort serialPort)
    {
        serialPort.DataReceived -= Serial_DiscardDataReceived;
    }

    // Prevents accumulation of data received from the controller, which could affect timing of the communication loop.
    protected async void Serial_DiscardDataReceived(object sender, SHSerialDataReceivedEventArgs e)
    {
        // Ignores events raised by any object that is not an ISerialPort.
        if (!(sender is ISerialPort _serial))
            return;

        // Reads only what BytesToRead reports at this moment, into a buffer that is then thrown
        // away; any read error is swallowed.
        await _semaphore.WaitAsync();
        try
        {
            int bytes = 0;
            if (_serial.IsOpen)
            {
                if ((bytes = _serial.BytesToRead) > 0)
                {
                    byte[] buffer = new byte[bytes];
                    await _serial.ReadAsync(buffer, 0, buffer.Length);
                }
            }
        }
        catch
        {
        }
        finally
        {
            _semaphore.Release();
        }
    }

    public override void OnEvent(string message)
    {
        // Writes the event into the port's log only while a port exists.
        SerialPort?.LogExternalEvent("MotionEvent", message);
        return;
    }

    /// <summary>
    /// Sets the frame size: with the default 8 axes a frame is 8 * 2 + 4 = 20 bytes.
    /// </summary>
    protected virtual int ProtocolAxis => 8;
    private Debouncer debouncer = new(500);

    public override void CloseChildViews()
        => base.CloseChildViews();

    /// <summary>
    /// If SerialPort is null, the IsOpen access throws and the catch below handles it like a closed
    /// port.
    /// </summary>
    protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
    {
        try
        {
            if (!SerialPort.IsOpen)
            {
                SerialPort?.LogExternalEvent("MotionEvent", "Serial port was found closed during keep alive (Unplugged, USB failure).");
                throw new InvalidOperationException("Serial port is closed");
            }
            if (debouncer.Debounce())
            {
                // The empty write only runs when debouncer.Debounce() returns true; a failing port
                // shows up in the catch.
                SerialPort.Write(new byte[0], 0, 0);
            }
        }
        catch (Exception ex)
        {
            this.ProcessCommunicationError(ex);
            // The port is disposed after the error is processed, and any exception from Dispose is
            // swallowed.
            try { this.SerialPort?.Dispose(); } catch { }
        }
    }

    public override IEnumerable<string> GetReservedSerialPorts()
    {
        // Reports the configured port as reserved, or nothing when no port is set.
        if (!string.IsNullOrEmpty(Settings.SerialPort))
            yield return Settings.SerialPort;
    }

    protected override IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment)
    {
        if (string.IsNullOrEmpty(Settings.SerialPort))
            yield return $"Serial port not defined";
    }

    protected override void UpdateInternal(CompositeGeometryResult geometryResult, TSettings currentSettings)
    {
        try
        {
            // NOTE: `Serial_DiscardDataReceived()` may be concurrently discarding data at this point from other serial call back thread

            byte[] buffer = new byte[ProtocolAxis * 2 + 4];

            // Each frame starts with two 0xFF bytes.
            buffer[0] = 0xFF;
            buffer[1] = 0xFF;

            int tempCounter = 0;
            List<double> axisValuesForNaming = new List<double>();
            // Each axis takes two bytes, high byte first: for axis i the high byte goes to index 2
            // + 2i and the low byte to 3 + 2i, so a value of 0x1234 on axis 0 gives buffer[2] =
            // 0x12 and buffer[3] = 0x34.
            for (int i = 0; i < ProtocolAxis; i++)
            {
                var currentValue = GetAxisValue(geometryResult, i, currentSettings, true);
                axisValuesForNaming.Add(currentValue);
                var converted16Bit = currentValue.ConvertTo16Bits();
                buffer[1 + tempCounter * 2 + 2] = (byte)(converted16Bit & 0xFF);
                buffer[tempCounter * 2 + 2] = (byte)((converted16Bit >> 8) & 0xFF);
                tempCounter++;
            }

            // The frame ends with LF then CR in its last two bytes.
            buffer[buffer.Length - 2] = 0x0A; // LF
            buffer[buffer.Length - 1] = 0x0D; // CR

            // Labels the next write in the log as motion data before the frame is sent.
            SerialPort.MarkNextBinaryDataKind("motion data", 0x14);
            SerialPort.Write(buffer, 0, buffer.Length);
            SerialPort.LogSeparator();
        }
        catch (Exception ex)
        {
            // The exception is rethrown after cleanup, so the caller sees the failed update.
            this.SerialPort?.Dispose();
            this.ProcessCommunicationError(ex);
            throw;
        }
    }

    protected virtual void BeforeSerialOpen(ISerialPort serialPort)
    {

    }

    protected virtual void AfterSerialOpen(ISerialPort serialPort)
    {

    }

    protected override void StartInternal()
    {
        // Releases any port left from an earlier start before opening a new one.
        SerialPort?.Dispose();
        SerialPort = null;
        if (!string.IsNullOrEmpty(Settings.SerialPort))
        {
            try
            {
                // Remote ports are accepted without checking the local port list; local names are
                // matched ignoring case.
                if (SHSerialPortBase.IsRemotePort(Settings.SerialPort) ||
                    SerialPortDescriptionHelper.GetPortNames().Any(i => i.Equals(Settings.SerialPort, StringComparison.InvariantCultureIgnoreCase)))
                {
                    // Data logging is turned on only when the settings implement
                    // ILoggableSerialPortSettings with EnableDataLogging set.
                    var serialBase = SHSerialPort.CreatePort(Settings.SerialPort, BaudRate, ((object)Settings as ILoggableSerialPortSettings)?.EnableDataLogging ?? false);
                    var serial = serialBase.WithUsage("Motion " + this.GetType().Name).SetConnectPriority(ConnectPriority.Normal);

                    // Update Logging state on the Settings if they change externally
                    var logs = (object)Settings as ILoggableOutputSettings;
                    if (logs != null)
                    {
                        // Clears the logging file left from an earlier session; a
                        // LoggingSerialPort reports each new file here once writing starts.
                        logs.CurrentLoggingFile = null; // Reset State
                        if (serial is LoggingSerialPort lsp)
                            lsp.LogWriteStarted += (s, f) => { logs.CurrentLoggingFile = f; };
                    }

                    serial.FreePort();
                    serial.PreventFreeing();
                    // RTS, DTR and the 5000 ms write timeout are defaults set before
                    // BeforeSerialOpen, so a subclass hook can change them before Open.
                    serial.RtsEnable = true;
                    serial.DtrEnable = true;
                    serial.WriteTimeout = 5000;
                    this.BeforeSerialOpen(serial);
                    serial.Open();
                    // If the hook fails, the open port is disposed here because SerialPort has not
                    // been assigned yet.
                    try { this.AfterSerialOpen(serial); }
                    catch { serial.Dispose(); throw; }
                    // SerialPort is set only after Open and AfterSerialOpen have both succeeded.
                    SerialPort = serial;

                    LastErrorMessage = null;
                    ConnectionState = OutputConnectionState.Connected;
                }
                else
                {
                    LastErrorMessage = "Controller " + this.CompleteName + " serial port not found";
                    MotionLogging.Current.Error(LastErrorMessage);
                    ConnectionState = OutputConnectionState.NotFound;
                }
            }
            catch (Exception ex)
            {
                LastErrorMessage = "Could not connect to controller " + this.CompleteName + ": " + ex.Message;
                MotionLogging.Current.Error(LastErrorMessage);
                ConnectionState = OutputConnectionState.Failure;
                // A failure inside AfterSerialOpen has already disposed the opened port, which
                // SerialPort did not hold yet.
                CloseSerialPort();
            }
        }
        else
        {
            LastErrorMessage = "Controller " + this.CompleteName + " serial port not configured";
            MotionLogging.Current.Error(LastErrorMessage);
            ConnectionState = OutputConnectionState.Failure;
        }

        if (ConnectionState == OutputConnectionState.Connected)
        {
            MotionLogging.Current.Info($"Motion : Connected to motion controller " + CompleteName + " on port " + Settings.SerialPort);
        }
    }

    public override void StopInternal()
    {
        CloseSerialPort();
        ConnectionState = OutputConnectionState.Disconnected;
    }

    /// <summary>
    /// Flushing and disposing sit in separate try blocks so that a failed flush still lets the port
    /// be disposed.
    /// </summary>
    protected void CloseSerialPort()
    {
        try
        {
            if (SerialPort != null)
                MotionLogging.Current.Info($"Motion : Disconnecting from motion controller " + CompleteName + " on port " + Settings.SerialPort);

            if (SerialPort?.IsOpen ?? false)
            {
                SerialPort?.BaseStreamFlush();
                SerialPort?.DiscardOutBuffer();
                SerialPort?.DiscardInBuffer();
            }
        }
        catch (Exception ex)
        {
            MotionLogging.Current.Error(ex.ToString());
        }

        try
        {
            SerialPort?.Dispose();
        }
        catch (Exception ex)
        {
            MotionLogging.Current.Error(ex.ToString());
        }

        // The logging session is ended after Dispose, and the field is cleared so later calls see
        // no port.
        SerialPort?.TerminateLoggingSession();
        SerialPort = null;
    }
}
