using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using GameReaderCommon;

namespace SimHub.Plugins
{
    /// <summary>
    /// A plugin: created by the PluginManager, given the manager, then Init at start and End at exit.
    /// </summary>
    public interface IPlugin
    {
        PluginManager PluginManager { get; set; }

        void Init(PluginManager pluginManager);

        void End(PluginManager pluginManager);
    }

    /// <summary>
    /// A plugin that receives every game data update, in the manager's data loop.
    /// </summary>
    public interface IDataPlugin : IPlugin
    {
        void DataUpdate(PluginManager pluginManager, ref GameData data);
    }

    /// <summary>
    /// A data plugin whose update must run on each update, before the plugins that read its results.
    /// </summary>
    public interface IRTDataPlugin : IDataPlugin
    {
    }

    public interface IOutputPlugin : IPlugin
    {
    }

    /// <summary>
    /// A plugin that feeds inputs (buttons, axes) to the manager.
    /// </summary>
    public interface IInputPlugin : IPlugin
    {
    }

    /// <summary>
    /// A plugin that is part of the program and always started.
    /// </summary>
    public interface ICorePlugin : IPlugin
    {
    }

    /// <summary>
    /// A plugin started by another plugin, never by the manager's plugin list.
    /// </summary>
    public interface ISubPlugin : IPlugin
    {
    }

    /// <summary>
    /// A plugin with a settings screen.
    /// </summary>
    public interface IWPFSettings : IPlugin
    {
        Control GetWPFSettingsControl(PluginManager pluginManager);
    }

    /// <summary>
    /// A settings screen with its own title and icon in the left menu.
    /// </summary>
    public interface IWPFSettingsV2 : IWPFSettings
    {
        ImageSource PictureIcon { get; }

        string LeftMenuTitle { get; }
    }

    /// <summary>
    /// A settings screen shown without the title header.
    /// </summary>
    public interface IWPFSettingsNoTitle : IWPFSettings
    {
    }

    /// <summary>
    /// A settings screen shown in a group with the other grouped screens.
    /// </summary>
    public interface IWPFGroupedSettings : IWPFSettings
    {
    }

    /// <summary>
    /// A plugin that has its own entry in the main menu, ordered by Priority.
    /// </summary>
    public interface IMainMenu : IPlugin
    {
        int Priority { get; }
    }

    /// <summary>
    /// A plugin that keeps settings of its own; the manager has it write them when the program ends.
    /// </summary>
    public interface ISettingPlugin : IPlugin
    {
        void SaveSettings();
    }

    /// <summary>
    /// A plugin whose screen is width-limited in the main window.
    /// </summary>
    public interface ILimitedUIWidth
    {
    }

    /// <summary>
    /// A plugin whose screen control is kept and shown again rather than rebuilt.
    /// </summary>
    public interface IReusable
    {
    }

    /// <summary>
    /// A plugin whose End runs asynchronously at exit.
    /// </summary>
    public interface IAsyncEnd
    {
    }

    /// <summary>
    /// A plugin offering dynamic button actions that inputs can be bound to.
    /// </summary>
    public interface IDynamicActionPlugin : IPlugin
    {
        IEnumerable<DynamicButtonAction> GetDynamicButtonActions();
    }

    /// <summary>
    /// What an action runs when it starts, ends or is pressed.
    /// </summary>
    public interface IAction
    {
        string ActionName { get; }

        System.Action<PluginManager, string> ActionStart { get; }

        System.Action<PluginManager, string> ActionEnd { get; }

        System.Action<PluginManager, string> PressFallback { get; }
    }

    /// <summary>
    /// An input ("Plugin.Input") bound with a press type.
    /// </summary>
    public interface IInputMapping
    {
        string Trigger { get; set; }

        PressType PressType { get; set; }

        string TriggerPlugin { get; }

        string TriggerAction { get; }
    }

    public delegate void AttachedEventDelegate();

    public enum SettingscontrolTarget
    {
    }

    public enum SupportStatus
    {
        Supported,
    }
}
