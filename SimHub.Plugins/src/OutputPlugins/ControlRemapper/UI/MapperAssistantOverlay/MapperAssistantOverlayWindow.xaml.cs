/*
 * Code-behind for the mapper assistant overlay, a transparent, topmost window that should not take
 * focus. The constructor creates the no-activate and fake-mouse helpers, restores the last
 * deferred-press choice and attaches placement persistence. Loaded subscribes to the remapper
 * worker's UI update event and turns on no-activate mode. Unloaded removes that subscription.
 * Closed saves the deferred-press choice so the next overlay starts with it.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.UI;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using TaltaZa.WPF.WindowPlacementStore;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI.MapperAssistantOverlay
{
    public partial class MapperAssistantOverlayWindow : SHMetroWindow, INoActivate
    {

        /// <summary>
        /// Defaults to false, but the constructor overwrites it with the value saved when the
        /// previous overlay closed.
        /// </summary>
        public static readonly DependencyProperty UseDeferredPressProperty = DependencyProperty.Register(nameof(UseDeferredPress), typeof(bool), typeof(MapperAssistantOverlayWindow),
            new PropertyMetadata(false));
        public bool UseDeferredPress
        {
            get { return (bool)GetValue(UseDeferredPressProperty); }
            set { SetValue(UseDeferredPressProperty, value); }
        }

        public static readonly DependencyProperty FakeMouseCursorPositionProperty = DependencyProperty.Register(nameof(FakeMouseCursorPosition), typeof(FakeMouseCursorPosition), typeof(MapperAssistantOverlayWindow),
            new PropertyMetadata(null));
        public FakeMouseCursorPosition FakeMouseCursorPosition
        {
            get { return (FakeMouseCursorPosition)GetValue(FakeMouseCursorPositionProperty); }
            set { SetValue(FakeMouseCursorPositionProperty, value); }
        }

        public static readonly DependencyProperty ControlMapperPluginSettingsProperty = DependencyProperty.Register(nameof(ControlMapperPluginSettings), typeof(ControlMapperPluginSettings), typeof(MapperAssistantOverlayWindow),
            new PropertyMetadata(null));
        public ControlMapperPluginSettings ControlMapperPluginSettings
        {
            get { return (ControlMapperPluginSettings)GetValue(ControlMapperPluginSettingsProperty); }
            set { SetValue(ControlMapperPluginSettingsProperty, value); }
        }


        /// <summary>
        /// GWL_EXSTYLE selects the extended-style slot for GetWindowLong and SetWindowLong, and
        /// WS_EX_NOACTIVATE is the bit NoActivateHelper toggles there.
        /// </summary>
        internal class Native
        {
            public const int GWL_EXSTYLE = -20;
            public const int WS_EX_NOACTIVATE = 0x8000000;

            [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
            public static extern nint SetWindowLong(nint hWnd, int nIndex, int dwNewLong);
            [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
            public static extern int GetWindowLong(nint hWnd, int nIndex);
        }

        public NoActivateHelper NoActivateHelperInstance { get; }
        public FakeMouse FakeMouse
        {
            get;
        }

        /// <summary>
        /// Static, so the value is shared by all instances and survives from one overlay to the
        /// next.
        /// </summary>
        static bool lastDeferredState = false;

        public MapperAssistantOverlayWindow()
        {
            // Both helpers are created before InitializeComponent, so XAML bindings to them find
            // values already set.
            NoActivateHelperInstance = new(this);
            FakeMouse = new FakeMouse(this);
            FakeMouseCursorPosition = FakeMouse?.FakeMouseCursorPosition;

            InitializeComponent();

            // Attaches placement persistence so the window's position is restored and saved
            // through JSON.
            var placementPersister = new JsonPlacementPersister();
            placementPersister.Attach(this);


            // WPF only allows transparency to be set before the window is shown, so this must stay
            // in the constructor.
            AllowsTransparency = true;

            this.ShowActivated = false;

            // In order to ALMOST always display on top, otherwise in other window manager can be hidden BEHIND. And keep other dialogs above!
            this.SourceInitialized += (s, e) =>
            {
                // Almost works (in primary display), BUT may half-fail if left/above screen
                (s as System.Windows.Window).Topmost = true;
                (s as System.Windows.Window).Topmost = false;
                (s as System.Windows.Window).Topmost = true;
            };

            ShowTopMostButton = false;
            UseDeferredPress = lastDeferredState;

#pragma warning disable WPF1013
            // Handlers are attached here and detached only in Unloaded, so the subscription
            // follows the visual lifetime rather than the object's.
            Loaded += MapperAssistantOverlayWindow_Loaded;
            Unloaded += MapperAssistantOverlayWindow_UnLoaded;
            Closed += MapperAssistantOverlayWindow_Closed;
#pragma warning restore WPF1013
        }

        private void MapperAssistantOverlayWindow_UnLoaded(object sender, RoutedEventArgs e)
        {
            // Without this unsubscribe, the worker's event would keep a reference to the closed
            // overlay.
            PluginManager.GetInstance().GetPlugin<ControlMapperPlugin>().remapperWorker.OnUpdateUI -= RemapperWorker_OnUpdateUI;
        }

        private void RemapperWorker_OnUpdateUI(object? sender, EventArgs e)
        {
        }

        private void MapperAssistantOverlayWindow_Closed(object sender, EventArgs e)
        {
            // Saves the current choice before the window goes away so the constructor of the next
            // overlay can restore it.
            lastDeferredState = UseDeferredPress;
        }


        private void MapperAssistantOverlayWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps exactly one subscription if Loaded fires more than
            // once.
            PluginManager.GetInstance().GetPlugin<ControlMapperPlugin>().remapperWorker.OnUpdateUI -= RemapperWorker_OnUpdateUI;
            PluginManager.GetInstance().GetPlugin<ControlMapperPlugin>().remapperWorker.OnUpdateUI += RemapperWorker_OnUpdateUI;

            // Applied here rather than in the constructor because the helper only sets the style
            // once the window is loaded.
            NoActivateHelperInstance.SetNoActivateMode(true);
            (sender as Window).Topmost = true;
        }

        private async void editRoles(object sender, RoutedEventArgs e)
        {
            // async void is required for an event handler; an exception thrown by EditTargetRoles
            // is not caught here.
            await ControlMapperPluginSettings.EditTargetRoles(this);
        }

        private void cancel(object sender, RoutedEventArgs e)
        {
            viewui.CancelRole();

        }
    }
}
