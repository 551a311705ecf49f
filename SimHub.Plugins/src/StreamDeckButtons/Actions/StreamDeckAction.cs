/*
 * Runs a Stream Deck button action on press and release, sending it to one of four SimHub targets
 * chosen by ActionMode. Each property setter raises PropertyChanged only when the value really
 * changes. Json.NET leaves out defaults, empty formulas and null names through the ShouldSerialize
 * methods and null handling. Start and Stop share the isStarted flag under a lock on the instance,
 * so Stop does nothing unless Start ran first.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.ControlRemapper;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.StreamDeckButtons.Models;

namespace SimHub.Plugins.StreamDeckButtons.Actions;

public class StreamDeckAction : INotifyPropertyChanged
{
    /// <summary>
    /// Kept out of JSON and set only by the constructor; Start reaches the NCalc engine through
    /// Owner.Owner.
    /// </summary>
    [JsonIgnore]
    public StreamDeckButtonState Owner { get; }

    public StreamDeckAction(StreamDeckButtonState owner)
    {
        Owner = owner;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private ActionMode _actionMode;
    public ActionMode ActionMode
    {
        get => _actionMode;
        set
        {
            if (_actionMode == value)
                return;

            _actionMode = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Json.NET finds this method by its name pattern, so the default mode is never written to
    /// saved JSON.
    /// </summary>
    public bool ShouldSerializeActionMode() => ActionMode != default;
    
    private string _simHubActionName;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string SimHubActionName
    {
        get => _simHubActionName;
        set
        {
            if (string.Equals(_simHubActionName, value, StringComparison.Ordinal))
                return;

            _simHubActionName = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts from an empty string rather than null, because ShouldSerializeSimHubActionFormula
    /// reads its Expression.
    /// </summary>
    private ExpressionValue _simHubActionFormula = "";

    public ExpressionValue SimHubActionFormula
    {
        get => _simHubActionFormula;
        set
        {
            // Uses object.Equals, so whether a set counts as a change depends on how
            // ExpressionValue defines equality.
            if (Equals(_simHubActionFormula, value))
                return;

            _simHubActionFormula = value;
            OnPropertyChanged();
        }
    }

    public bool ShouldSerializeSimHubActionFormula() => !string.IsNullOrWhiteSpace(SimHubActionFormula.Expression);

    private string _simHubInputName;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string SimHubInputName
    {
        get => _simHubInputName;
        set
        {
            if (string.Equals(_simHubInputName, value, StringComparison.Ordinal))
                return;

            _simHubInputName = value;
            OnPropertyChanged();
        }
    }

    private string _controlMapperRoleName;
    
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string ControlMapperRoleName
    {
        get => _controlMapperRoleName;
        set
        {
            if (string.Equals(_controlMapperRoleName, value, StringComparison.Ordinal))
                return;

            _controlMapperRoleName = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Records that Start ran, so Stop only releases something that was pressed.
    /// </summary>
    private bool isStarted = false;
    
    public void Start()
    {
        lock (this)
        {
            // Set before the mode is checked, so Stop still runs and clears the flag even when no
            // mode matches or the control mapper plugin is missing.
            isStarted = true;
            if (ActionMode == ActionMode.SimHubAction)
            {
                PluginManager.Instance.TriggerAction(SimHubActionName);
            }
            else if (ActionMode == ActionMode.SimHubInput)
            {
                PluginManager.Instance.TriggerInputPress(SimHubInputName, typeof(StreamDeckPlugin));
            }
            else if (ActionMode == ActionMode.SimHubActionComputed)
            {
                // The formula's result is the name of the action to trigger; if evaluation gives
                // no value, the empty string passed here is used instead.
                var actionResult = Owner.Owner.NCalcEngineBase.ParseValueOrDefault(SimHubActionFormula, "");
                PluginManager.Instance.TriggerAction(actionResult);
            }
            else if (ActionMode == ActionMode.ControlMapperRole)
            {
                ControlMapperPlugin plugin = PluginManager.Instance.GetPlugin<ControlMapperPlugin>();
                if (plugin == null)
                    return;
                
                // Stop passes the same "sd" source string, so the role it stops is the one started
                // here.
                plugin.StartRole(ControlMapperRoleName, "sd");
            }
        }
    }

    public void Stop()
    {
        lock (this)
        {
            if (!isStarted)
                return;

            switch (ActionMode)
            {
                // Actions fire once on press and have nothing to release.
                case ActionMode.SimHubAction:
                case ActionMode.SimHubActionComputed:
                    break;
                case ActionMode.SimHubInput:
                    PluginManager.Instance.TriggerInputRelease(SimHubInputName, typeof(StreamDeckPlugin));
                    break;
                case ActionMode.ControlMapperRole:
                    var plugin = PluginManager.Instance.GetPlugin<ControlMapperPlugin>();
                    plugin?.StopRole(ControlMapperRoleName, "sd");
                    break;
                default:
                    break;
            }

            // Cleared so a second Stop does not release the input or role again.
            isStarted = false;
        }
    }
}
