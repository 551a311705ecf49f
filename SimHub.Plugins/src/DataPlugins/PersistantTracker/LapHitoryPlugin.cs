/*
 * A statistics plugin whose only work is supplying its settings UI, since DataUpdate, Init and End
 * are empty. GetWPFSettingsControl gives no control for custom games or for the graphical-dash
 * game family. Otherwise it returns a DeferredLoadingControl whose factory builds a Laphistory
 * view, with a HistoryModel over the database manager of the first registered
 * PersistantTrackerPlugin as its DataContext.
 */
#region References

using GameReaderCommon;

using log4net;
using log4net.Core;

using System.Linq;

using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
#endregion

namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    [PluginDescription("Shows lap history and statistics.")]
    [PluginAuthor("SimHub")]
    [PluginName("Statistics")]
    [AutoEnablebyDefaultPlugin]
    [CertifiedPlugin]
    public class LapHitoryPlugin : PluginBase, IDataPlugin, IMainMenu, IWPFSettingsV2, ILimitedUIWidth
    {
        #region Properties

        public string LeftMenuTitle
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The new modifier hides the base member rather than overriding it. A caller holding a
        /// PluginBase reference therefore does not see -1 through this property.
        /// </summary>
        public new int Priority
        {
            get
            {
                return -1;
            }
        }

        public new string IconName
        {
            get
            {
                return "ChartLine";
            }
        }

        public new System.Windows.Media.ImageSource PictureIcon
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region Plugin methods

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {

        }
        public override void End(PluginManager pluginManager)
        {
        }
        public System.Windows.Controls.Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            // Returning null means no settings control is shown for custom games.
            if (pluginManager.GameManager.IsCustomGame)
            {
                return null;
            }
            if (pluginManager.GameManager.GetGameFamily() == GameFamily.GraphicalDash)
            {
                return null;
            }

            // The view and its model are built inside a lambda handed to DeferredLoadingControl
            // rather than here, so they are created only when that lambda is invoked.
            return new TaltaZa.WPF.DeferredLoadingControl(() => {
                // First() throws InvalidOperationException if no PersistantTrackerPlugin is
                // returned.
                var plugin = pluginManager.GetPlugins<PersistantTrackerPlugin>().First();
                var control = new Laphistory() { DataContext = new HistoryModel(plugin.DBManager) };
                return control;
            });
        }

        public override void Init(PluginManager pluginManager)
        {
        }

        #endregion
    }
}
