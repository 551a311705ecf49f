using System.Collections.ObjectModel;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public partial class Dashboard
    {
        /// <summary>
        /// The colours this dashboard gives to car classes, over the game's own.
        /// </summary>
        public ObservableCollection<CarClassDescription> CarClassColorsOverrides { get; set; } = new ObservableCollection<CarClassDescription>();

        /// <summary>
        /// The editor warns when the dashboard's scripts rely on shared (non isolated) javascript.
        /// </summary>
        public bool UseStrictJSIsolationWarning { get; set; } = true;

        /// <summary>
        /// Drops the items' references to this dashboard when the editor closes it.
        /// </summary>
        public void Clean()
        {
            foreach (var screen in Screens)
                screen.Clean();
        }
    }
}
