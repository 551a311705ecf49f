using System;
using System.Windows;
using SimHub.Plugins;

namespace SimHubWPF
{
    /// <summary>
    /// The program: marks this process as running, sets the offline browser factory, then the start
    /// (PluginManager with the toast notices, the game list, the plugins) and the main window over it.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            IgnoreMarker.Create();
            COfflineWebBrowserFactory.Factory = fps =>
            {
                CefInitializer.Init();
                return new CefSharpOfflineWebBrowser(fps);
            };

            var start = new ProgramStart(new SHToastManager());
            start.LoadGames();
            start.LoadPlugins();
            MainWindow = new MainWindow(start);
            MainWindow.Show();
        }
    }
}
