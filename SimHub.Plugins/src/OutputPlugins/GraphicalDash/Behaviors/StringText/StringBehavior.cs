/*
 * Base for text behaviors that supply only the text. It claims text control but neither text nor
 * background colour, and it offers no editor control. It routes the default and active text to two
 * abstract methods, GetDefaultValue and GetValue, which subclasses fill in.
 */
using System.Windows.Controls;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.StringText;

public abstract class StringBehavior : TextBehaviorBase<StringTextBehaviorSettings>
{
    public override bool ControlsBackgroundColor()
    {
        return false;
    }

    public override bool ControlsText()
    {
        return true;
    }

    public override bool ControlsTextColor()
    {
        return false;
    }

    public override void DefaultSettingsCreated(StringTextBehaviorSettings settings)
    {
    }

    [JsonIgnore]
    public override Control EditControl => null;

    public override string GetDefaultText()
    {
        return this.GetDefaultValue();
    }

    public abstract string GetDefaultValue();
    public abstract string GetValue(GameData data);

    public override string GetActiveText(GameData data)
    {
        return this.GetValue(data);
    }
}
