/*
 * Abstract base for light devices with shared defaults: its own color correction settings,
 * brightness 100, white supported but unused, and disconnected. Subclasses supply AllAreas and
 * Dispose, and TypeName reports the concrete runtime class name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SimHub.Plugins.SettingsBuilderModule;
using Simhub.Plugins.SimuLight.Core.Colors;

namespace Simhub.Plugins.SimuLight.Models;

public abstract class LightDeviceBase : ILightDevice, IAbstractSerialize, IDisposable, INotifyPropertyChanged
{
    public ColorCorrectionSettings ColorCorrectionSettings { get; } = new ColorCorrectionSettings();

    public abstract void Dispose();

    public double RelativeBrightness { get; set; } = 100;

    public bool SupportsWhite { get; protected set; } = true;

    public bool UseWhite { get; set; } = false;

    public abstract IEnumerable<CaptureArea> AllAreas { get; }

    public virtual string Name { get; set; }

    public virtual string Description { get; set; }

    public string TypeName => GetType().Name;

    public bool IsConnected { get; set; } = false;
}
