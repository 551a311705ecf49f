/*
 * Turns MIDI control-change messages from the system's input devices into SimHub inputs. Init
 * subscribes to each device, starts listening and keeps the device in a list. End disposes those
 * devices and empties the list. Each controller gets an input named from the device name,
 * "_ControlChange_" and the control number. A value of 127 is a press and 0 is a release, and
 * every message also attaches an axis with the value scaled to 0–1.
 */
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Devices;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.InputPlugins.MIDI;
[PluginDescription("Use midi controllers as input."), PluginAuthor("SimHub"), PluginName("Midi Controllers Input")]
[CertifiedPlugin]
[NoAutoEnablePlugin]
public class MidiPlugin : IPlugin, IInputPlugin
{
    /// <summary>
    /// Holds only devices that started listening without throwing, so End disposes exactly those.
    /// </summary>
    private List<InputDevice> InputDevices { get; } = new List<InputDevice>();


    /// <summary>
    /// Gets or sets the plugin manager.
    /// </summary>
    /// <value>
    /// The plugin manager.
    /// </value>
    public PluginManager PluginManager { get; set; }


    /// <summary>
    /// Called when [eventreceived].
    /// </summary>
    private void OnEventReceived(object sender, MidiEventReceivedEventArgs e)
    {
        MidiEvent midiEvent = e.Event;
        // Any other event type, notes included, fails this cast and is ignored.
        var cce = midiEvent as ControlChangeEvent;
        if (cce != null)
        {
            // Values 1 to 126 give neither press nor release, only the axis update below.
            if (cce.ControlValue == 127)
            {
                this.PluginManager.TriggerInputPress((sender as InputDevice).Name + "_ControlChange_" + cce.ControlNumber.ToString(), typeof(PluginManager));
            }
            else if (cce.ControlValue == 0)
            {
                this.PluginManager.TriggerInputRelease((sender as InputDevice).Name + "_ControlChange_" + cce.ControlNumber.ToString(), typeof(PluginManager));
            }
            // The delegate captures this event, so the axis reads this message's value; for
            // example 64 gives 64 / 127.0 ≈ 0.504.
            this.PluginManager.AttachAxisDelegate((sender as InputDevice).Name + "_ControlChange_" + cce.ControlNumber.ToString(),() =>cce.ControlValue / 127.0,() => true, typeof(PluginManager), true);
        }
    }

    private void InputDevice_ErrorOccurred(object sender, ErrorOccurredEventArgs e)
    {
    }

    /// <summary>
    /// Ends the specified plugin manager.
    /// </summary>
    /// <param name="pluginManager">The plugin manager.</param>
    public void End(PluginManager pluginManager)
    {
        foreach (var device in InputDevices)
        {
            device.Dispose();
        }
        // Clearing after disposal means a later Init starts from an empty list.
        InputDevices.Clear();
    }

    /// <summary>
    /// Initializes the specified plugin manager.
    /// </summary>
    /// <param name="pluginManager">The plugin manager.</param>
    public void Init(PluginManager pluginManager)
    {
        foreach (var device in InputDevice.GetAll())
        {
            try
            {
                device.EventReceived += OnEventReceived;
                device.ErrorOccurred += InputDevice_ErrorOccurred;
                // Handlers are attached before listening starts, so no early message goes
                // unhandled.
                device.StartEventsListening();
                InputDevices.Add(device);
            }
            catch (Exception exc) 
            {
                // A device that throws is logged and left out of the list, and the loop moves on
                // to the next device.
                Logging.Current.Info($"Could not monitor midi device {device.Name} {exc}");
            }
        }

        
    }
}
