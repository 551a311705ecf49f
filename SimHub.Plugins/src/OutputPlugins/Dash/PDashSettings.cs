/*
 * Extends DashSettings with a custom protocol expression and a screen rotation. Both setters raise
 * PropertyChanged only when the value really changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ACToolsUtilities;
using ACToolsUtilities.UI;
using Newtonsoft.Json;
using SerialDash;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

namespace SimHub.Plugins.OutputPlugins.Dash;

public class PDashSettings : DashSettings
{
    ExpressionValue _CustomProtocol = new();
    private Rotation _Rotation;

    public ExpressionValue CustomProtocol
    {
        get => _CustomProtocol; set
        {
            // The static object.Equals is used, so two null values count as equal and otherwise
            // the value type's own Equals decides.
            if (Equals(_CustomProtocol, value))
            {
                return;
            }

            _CustomProtocol = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(CustomProtocol)));
        }
    }

    /// <summary>
    /// Newtonsoft.Json calls ShouldSerialize methods by convention, so the protocol is left out of
    /// the saved JSON when its expression is null, empty or whitespace.
    /// </summary>
    public bool ShouldSerializeCustomProtocol()
    {
        return !string.IsNullOrWhiteSpace(CustomProtocol?.Expression);
    }

    public Rotation Rotation
    {
        get => _Rotation; set
        {
            if (_Rotation == value)
            {
                return;
            }

            _Rotation = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Rotation)));
        }
    }

    /// <summary>
    /// The list of rotation choices comes from RotationHelper and is never written to JSON.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<KeyValuePair<Rotation, string>> Rotations => RotationHelper.Rotations;

    public PDashSettings()
    {
    }
}
