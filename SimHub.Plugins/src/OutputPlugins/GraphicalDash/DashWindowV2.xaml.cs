using AirspaceSolution;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Windows;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Windows.Controls;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Windows.Renderers;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Windows.Resizer;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Logique d'interaction pour DashWindowV2.xaml
    /// </summary>
    public partial class DashWindowV2 : DashWindowCore
    {
        #region DependencyProperties

        /// <summary>
        /// The Dependency Property to allow bindings on CanResize
        /// </summary>
        public static readonly DependencyProperty CanResizeProperty = DependencyProperty.Register("CanResize", typeof(bool), typeof(DashWindowV2), new PropertyMetadata(true));

        /// <summary>
        /// The Dependency Property to allow bindings on Controller
        /// </summary>
        public static readonly DependencyProperty ControllerProperty = DependencyProperty.Register("Controller", typeof(DashWindowController), typeof(DashWindowV2), new PropertyMetadata(null));

        /// <summary>
        /// The Dependency Property to allow bindings on CurrentModel
        /// </summary>
        public static readonly DependencyProperty CurrentModelProperty = DependencyProperty.Register("CurrentModel", typeof(EditorModel), typeof(DashWindowV2), new PropertyMetadata(null));


        /// <summary>
        /// The Dependency Property to allow bindings on GlobalDashWindowSettings
        /// </summary>
        public static readonly DependencyProperty GlobalDashWindowSettingsProperty = DependencyProperty.Register("GlobalDashWindowSettings", typeof(GlobalDashWindowSettings), typeof(DashWindowV2), new PropertyMetadata(null));

        /// <summary>
        /// The Dependency Property to allow bindings on IsOverlay
        /// </summary>
        public static readonly DependencyProperty IsOverlayProperty = DependencyProperty.Register("IsOverlay", typeof(bool), typeof(DashWindowV2), new PropertyMetadata(false, (d, e) => ((DashWindowV2)d).UpdateOverlayProperties()));

        /// <summary>
        /// The Dependency Property to allow bindings on ShowOverlayPlacementLayer
        /// </summary>
        public static readonly DependencyProperty ShowOverlayPlacementLayerProperty = DependencyProperty.Register("ShowOverlayPlacementLayer", typeof(bool), typeof(DashWindowV2), new PropertyMetadata(false, (d, e) => ((DashWindowV2)d).UpdateOverlayProperties()));

        /// <summary>
        /// The Dependency Property to allow bindings on ShowTopMostButton
        /// </summary>
        public static readonly DependencyProperty ShowTopMostButtonProperty = DependencyProperty.Register("ShowTopMostButton", typeof(bool), typeof(DashWindowV2), new PropertyMetadata(true));

        #endregion DependencyProperties

        /// <summary>
        /// This overload only builds the XAML tree; it sets no model, renderer or owner, so members
        /// that read CurrentModel or Renderer must not run on an instance made this way.
        /// </summary>
        public DashWindowV2(RenderMode renderMode)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="renderMode">The render mode to use</param>
        /// <param name="model">The Editor model</param>
        /// <param name="positionSettings">The window position settings</param>
        /// <param name="owner">The owner of the window. Will cause close on owner close if present, Null if isn't an child window</param>
        /// <param name="isOverlay">true if the window is an overlay</param>
        /// <param name="showTopMostButton">true to show the topmost button</param>
        /// <param name="existing">An existing renderer to reuse, if any</param>
        public DashWindowV2(RenderMode renderMode, EditorModel model, WindowPositionSettings positionSettings, Window owner, bool isOverlay, bool showTopMostButton, IDashRenderer existing = null) : base(positionSettings, (int?)model?.Dashboard?.BaseWidth, (int?)model?.Dashboard?.BaseHeight)
        {
            // Named parts such as resizeControl, titleBar and RendererPanel exist only after this
            // call, and every later step uses them.
            InitializeComponent();
            Owner = owner;
            CurrentModel = model;
            // RenderMode is set before InitControls so UpdateAirspaceFix there sees the requested
            // mode; LoadRenderer sets it again.
            this.RenderMode = renderMode;
            IsOverlay = isOverlay;

            // A window that allows transparency is forced topmost.
            if (AllowsTransparency)
                Topmost = true;

            ShowTopMostButton = showTopMostButton;

            // Initializes all controls
            InitControls();

            // This runs after InitControls, so the title bar handlers are already wired when the
            // renderer appears. With no model passed, it renders CurrentModel and takes its title
            // from it.
            LoadRenderer(renderMode, existing);

            if (isOverlay)
            {
                // Overlays stay out of the taskbar in both normal and full-screen state and cannot
                // be resized by the window frame.
                ShowInTaskbarNormal = false;
                ShowInTaskbar = false;
                this.ResizeMode = ResizeMode.NoResize;
            }
        }

        /// <summary>
        /// Occurs when the user requested the settings from the Title bar
        /// </summary>
        public event EventHandler ShowSettingsClicked;

        /// <summary>
        /// Occurs when the user stop edition from the Title bar
        /// </summary>
        public event EventHandler StopLayoutEditionClicked;

        /// <summary>
        /// Gets a value indicating whether this instance can resize.
        /// </summary>
        /// <value><c>true</c> if this instance can resize; otherwise, <c>false</c>.</value>
        public bool CanResize
        {
            get { return (bool)GetValue(CanResizeProperty); }
            protected set { SetValue(CanResizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the controller.
        /// </summary>
        /// <value>The controller.</value>
        public DashWindowController Controller
        {
            get { return (DashWindowController)GetValue(ControllerProperty); }
            set { SetValue(ControllerProperty, value); }
        }

        /// <summary>
        /// Gets or sets the current editor model.
        /// </summary>
        /// <value>The current model.</value>
        public EditorModel CurrentModel
        {
            get { return (EditorModel)GetValue(CurrentModelProperty); }
            private set { SetValue(CurrentModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Global Dash Windows settings
        /// </summary>
        /// <value>
        /// The global dash window settings.
        /// </value>
        public GlobalDashWindowSettings GlobalDashWindowSettings
        {
            get { return (GlobalDashWindowSettings)GetValue(GlobalDashWindowSettingsProperty); }
            set { SetValue(GlobalDashWindowSettingsProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is overlay.
        /// </summary>
        /// <value><c>true</c> if this instance is overlay; otherwise, <c>false</c>.</value>
        public bool IsOverlay
        {
            get { return (bool)GetValue(IsOverlayProperty); }
            set { SetValue(IsOverlayProperty, value); }
        }

        /// <summary>
        /// Gets or sets the renderer (or HTML Browser).
        /// </summary>
        /// <value>The renderer.</value>
        public IDashRenderer Renderer { get; private set; }

        /// <summary>
        /// Gets or sets the render mode (WPF or HTML).
        /// </summary>
        /// <value>The renderer.</value>
        public RenderMode RenderMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to show the overlay placement layer.
        /// </summary>
        /// <value>
        /// <c>true</c> if you want to show the overlay placement layer; otherwise, <c>false</c>.
        /// </value>
        public bool ShowOverlayPlacementLayer
        {
            get { return (bool)GetValue(ShowOverlayPlacementLayerProperty); }
            set { SetValue(ShowOverlayPlacementLayerProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to allow the window to be in topmost (permanent un-overlap)
        /// </summary>
        /// <value>
        ///   <c>true</c> if allowing topmost; otherwise, <c>false</c>.
        /// </value>
        public bool ShowTopMostButton
        {
            get { return (bool)GetValue(ShowTopMostButtonProperty); }
            set { SetValue(ShowTopMostButtonProperty, value); }
        }

        /// <summary>
        /// Handles when Window receive a new message.
        /// </summary>
        /// <param name="e">The <see cref="PluginMessageEventArgs"/> instance containing the event data.</param>
        public void MessageChanged(PluginMessageEventArgs e)
        {
            MessageOverlay.MessageChanged(e);
        }

        /// <summary>
        /// Occurs when the window enter or left full-screen;
        /// </summary>
        public override void OnFullScreenChanged()
        {
            if (!IsFullScreen)
            {
                // On leaving full screen, the height is changed so the window matches the
                // dashboard's base aspect ratio again.
                resizeControl.AdjustRatio(ResizerControl.RatioAdjustDirection.Height);
            }
        }

        /// <summary>
        /// Occurss before the windows enter or left full-screen
        /// </summary>
        /// <param name="newState">if set to <c>true</c> entering full-screen mode.</param>
        public override void OnFullScreenChanging(bool newState)
        {
            // Full screen hides the resizer, the on-top button and the title, so nothing
            // interactive stays visible over the dashboard.
            if (newState)
            {
                // making sure we properly switch to non interactible mode
                resizeControl.Visibility = Visibility.Hidden;
                titleBar.ShowOnTopButton = false;
                titleBar.ShowTransparencyButton = CurrentModel.HasTransparency;
                titleBar.ShowTitle = false;
            }
            else
            {
                resizeControl.Visibility = Visibility.Visible;
                titleBar.ShowOnTopButton = ShowTopMostButton;
                titleBar.ShowTransparencyButton = CurrentModel.HasTransparency;
                // Outside full screen the title shows only for opaque windows, matching
                // InitControls.
                titleBar.ShowTitle = !AllowsTransparency;
            }
        }

        public override void OnInitialPlacementDone()
        {
            Renderer.InitialPlacementDone();
        }

        /// <summary>
        /// LoadRenderer runs only when the mode actually changes; asking for the current mode just
        /// repeats InitialPlacementDone on the current renderer.
        /// </summary>
        public void SetRenderingEngine(RenderMode newRenderMode)
        {
            // Allow HTML Dash Reload
            if (newRenderMode == RenderMode.HTMLWebView2 && this.RenderMode != RenderMode.HTMLWebView2)
            {
                // Force Visibility so it show up
                this.UpdateLayout();
                // The current renderer is passed to RendererHelper; if a different one comes back,
                // LoadRenderer disposes the old one.
                LoadRenderer(RenderMode.HTMLWebView2, Renderer);
            }

            if (newRenderMode == RenderMode.WPF && this.RenderMode != RenderMode.WPF)
            {
                // Force Visibility so it show up
                this.UpdateLayout();
                LoadRenderer(RenderMode.WPF, Renderer);
            }

            Renderer.InitialPlacementDone();
        }

        /// <summary>
        /// Switch between full-screen and normal window
        /// </summary>
        public void SwitchMaximize()
        {
            IsFullScreen = !IsFullScreen;
        }

        /// <summary>
        /// Switch between transparency or not for the window
        /// </summary>
        public void SwitchTransparency()
        {
            Controller.SetTransparency(!AllowsTransparency);
        }

        public void TriggerAction(DashActions dashActions)
        {
            Renderer?.TriggerAction(dashActions);
        }

        /// <summary>
        /// Changes the current model.
        /// </summary>
        /// <param name="model">The model.</param>
        public void UpdateCurrentModel(EditorModel model)
        {
            // Dispatcher.Invoke marshals to the UI thread and blocks the caller until the reload
            // is done.
            Dispatcher.Invoke(() =>
            {
                this.CurrentModel = model;

                resizeControl?.AdjustRatio(ResizerControl.RatioAdjustDirection.Height);

                // force is true so the renderer reloads even when the new model resembles the one
                // it already shows, and the render mode comes from the new model's parameters.
                LoadRenderer(model.DashParameters.GetRenderMode(), Renderer, model, true);

                Renderer?.InitialPlacementDone();
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            // The renderer is disposed only while it is still hosted in this window; a renderer
            // that has moved to another window is left alone.
            if (System.Windows.Window.GetWindow(Renderer as UIElement) == this)
            {
                // make sure graphs are disposed
                Renderer.Dispose();
            }

            base.OnClosed(e);
        }

        // Initialize Controls behavior
        private void InitControls()
        {
            #region ResizeControl

            // The ratio is width over height, for example 800 by 480 gives about 1.667. With no
            // model it returns null. A BaseHeight of zero yields infinity or NaN, not an
            // exception.
            resizeControl.TargetRatio = () => CurrentModel == null ? null : (double?)CurrentModel.Dashboard.BaseWidth / (double)CurrentModel.Dashboard.BaseHeight;

            #endregion ResizeControl

            #region TitleBar

            titleBar.ToggleMaximize += (s, e) => SwitchMaximize();
            titleBar.ShowDevTools += (s, e) => Renderer?.OpenDevToolsWindow();

            // The on-top button shows only for opaque windows. A transparent window is already
            // topmost from the constructor.
            titleBar.ShowOnTopButton = !AllowsTransparency && ShowTopMostButton;
            titleBar.ShowMaximize = !IsOverlay;
            titleBar.ShowTitle = !AllowsTransparency;
            titleBar.SwitchTransparency += (s, e) => SwitchTransparency();
            // This reads CurrentModel, so the model must be set before InitControls runs.
            titleBar.ShowTransparencyButton = CurrentModel.HasTransparency;
            titleBar.StopLayoutEdition += (s, e) => StopLayoutEditionClicked?.Invoke(this, e);
            titleBar.CommandClicked += (s, c) => TriggerAction(c);
            titleBar.ShowSettings += (s, e) => ShowSettingsClicked?.Invoke(this, e);

            #endregion TitleBar

            UpdateBackground();
            // At this point only the mode is known and no renderer is loaded; LoadRenderer applies
            // this again.
            UpdateAirspaceFix(this.RenderMode);
        }

        private void UpdateBackground()
        {
            if (!AllowsTransparency)
            {
                this.Background = new SolidColorBrush(Colors.Black);
            }
            else
            {
                // An alpha of 1 out of 255 looks transparent but still takes hit tests, whereas a
                // fully transparent background would let clicks pass through.
                this.Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0)); // Alpha of one to pretend to be transparent, allowing hit test (and autoHide if enabled)
            }
        }

        /// <summary>
        /// Loads the renderer.
        /// </summary>
        /// <param name="renderMode">The required render mode.</param>
        /// <param name="existing">An existing renderer to reuse, if any.</param>
        /// <param name="model">The model to display, or null for the current model.</param>
        /// <param name="force">if set to <c>true</c> [force].</param>
        private void LoadRenderer(RenderMode renderMode, IDashRenderer existing, EditorModel model = null, bool force = false)
        {
            // The panel stays hidden while the content is swapped, then shows again at the end, so
            // a half-loaded renderer is never displayed.
            RendererPanel.Visibility = Visibility.Hidden;
            this.Renderer = RendererHelper.GetRenderer(renderMode, existing);
            var previousRenderer = RendererPanel.Content as IDashRenderer;
            RendererPanel.Content = this.Renderer;
            this.RenderMode = renderMode;

            // The previous renderer is disposed only if it is a different instance; reusing the
            // same one must keep it alive.
            if (previousRenderer != this.Renderer)
            {
                previousRenderer?.Dispose();
            }

            this.Renderer.SetCurrentModel(model ?? this.CurrentModel, force);

            SetTitle(model);
            UpdateAirspaceFix(renderMode);
            RendererPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sets the title of the window with the model display title + renderer mode
        /// </summary>
        private void SetTitle(EditorModel model = null)
        {
            // Example: a DisplayTitle of "GT3" gives "GT3 (WPF Renderer)"; every mode other than
            // WPF is labelled HTML.
            Title = $"{(model ?? CurrentModel).DisplayTitle}{(this.RenderMode == RenderMode.WPF ? " (WPF Renderer)" : " (HTML Renderer)")}";
        }

        private void UpdateAirspaceFix(RenderMode renderMode)
        {
            // The airspace fix is on for every non-WPF renderer and for transparent windows; only
            // an opaque WPF window runs without it.
            airspaceControl.EnableAirSpaceFix = renderMode != RenderMode.WPF || AllowsTransparency;
        }

        private void UpdateOverlayProperties()
        {
            // An overlay can be resized only while its placement layer is shown; a normal window
            // can always be resized.
            CanResize = !IsOverlay || ShowOverlayPlacementLayer;
            UpdateBackground();
        }
    }
}
