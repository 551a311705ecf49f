/*
 * Hosts a colour editor for a DefaultColorManager and keeps a row of LED models inside it coloured
 * from the latest LedResult. Setting DefaultColorManager or LedResult runs UpdatePreview. The
 * first run that has a manager builds the models and the editor once, and publishes the editor as
 * PreviewContent. Each later run recolours those same models from LedResult, or paints them black
 * when there is none. A LedResult set before the manager is applied in the same call that builds
 * the models.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour LedsPreviewDefaultColorManagerAdapter.xaml
    /// </summary>
    public partial class DefaultColorManagerAdapter : UserControl
    {
        /// <summary>
        /// Changing the manager reruns UpdatePreview, but once PreviewContent is set, the editor
        /// and models are not rebuilt for a new manager.
        /// </summary>
        public static readonly DependencyProperty DefaultColorManagerProperty = DependencyProperty.Register(
            nameof(DefaultColorManager), typeof(DefaultColorManager), typeof(DefaultColorManagerAdapter),
            new PropertyMetadata(null, changed));

        public static readonly DependencyProperty LedResultProperty = DependencyProperty.Register(
            nameof(LedResult), typeof(LedResult), typeof(DefaultColorManagerAdapter),
            new PropertyMetadata(null, changed));

        /// <summary>
        /// Has no change callback, so assigning it does not run UpdatePreview; any non-null value
        /// skips the build step.
        /// </summary>
        public static readonly DependencyProperty PreviewContentProperty = DependencyProperty.Register(
            nameof(PreviewContent), typeof(object), typeof(DefaultColorManagerAdapter),
            new PropertyMetadata(null, null));

        /// <summary>
        /// Holds one model per entry of DefaultColors. It is passed to the editor through
        /// SetContext and recoloured in place by UpdatePreview.
        /// </summary>
        private ObservableCollection<DefaultLedModel> colors;

        public DefaultColorManagerAdapter()
        {
            InitializeComponent();
        }

        public DefaultColorManager DefaultColorManager
        {
            get => (DefaultColorManager)GetValue(DefaultColorManagerProperty);
            set => SetValue(DefaultColorManagerProperty, value);
        }

        public LedResult LedResult
        {
            get => (LedResult)GetValue(LedResultProperty);
            set => SetValue(LedResultProperty, value);
        }

        private static void changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DefaultColorManagerAdapter).UpdatePreview();
        }

        private void UpdatePreview()
        {
            if (DefaultColorManager != null && PreviewContent == null)
            {
                // Models start black with their text shown, and their count matches DefaultColors.
                colors = new ObservableCollection<DefaultLedModel>(DefaultColorManager.DefaultColors.Select(i =>
                    new DefaultLedModel()
                    {
                        Color = System.Windows.Media.Colors.Black,
                        ShowText = true
                    }));

                foreach (var i in colors)
                {
                    // Removing the handler before adding it keeps at most one subscription per
                    // model.
                    i.Onclick -= Color_Onclick;
                    i.Onclick += Color_Onclick;
                    i.MaxZoomFactor = 9999;
                }

                var uiElement = DefaultColorManager.CreateControlEditor();

                uiElement.HorizontalAlignment = HorizontalAlignment.Stretch;
                uiElement.VerticalAlignment = VerticalAlignment.Stretch;

                (uiElement as IDefaultColorsEditor).SetContext(colors.ToList(), DefaultColorManager.DefaultColors);

                PreviewContent = uiElement;
            }

            // r is filled with colors.Count black entries before res is merged in, so the loop
            // reads an entry for each model index.
            if (colors is not null && LedResult is { } res)
            {
                var r = new LedResult(TaltaZa.HSLPreference.Default);
                r.Fill(colors.Count, System.Drawing.Color.Black);
                r.Merge(res);
                for (var i = 0; i < colors.Count; i++)
                {
                    colors[i].Color = r[i].ToMediaColor();
                }

                return;
            }

            if (colors is not null)
            {
                for (var i = 0; i < colors.Count; i++)
                {
                    colors[i].Color = System.Windows.Media.Colors.Black;
                }
            }
        }

        private void Color_Onclick(object sender, DefaultLedModel e)
        {
        }

        public object PreviewContent
        {
            get => GetValue(PreviewContentProperty);
            set => SetValue(PreviewContentProperty, value);
        }
    }
}
