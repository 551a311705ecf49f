/*
 * A dialog for editing a list of default LED colors. It wraps each color in a DefaultLedModel,
 * hands the models to an editor control built by a supplied factory, and raises
 * DefaultColorsChanged when any model changes. Reset puts every model back to its default color.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using PropertyChanged;
using System.ComponentModel;

using SimHub.Plugins.UI;
using SimHub.Plugins.Styles;
using System.Security.Policy;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public partial class DefaultColorsEditor : SHDialogContentBase
    {
        public event EventHandler DefaultColorsChanged;
        public ObservableCollection<DefaultLedModel> Colors { get; set; }

        public Color[] Defaultcolors { get; }

        public override string Title => "Default colors";

        public DefaultColorsEditor()
        {
            ShowApply = true;
        }

        private Control editor;

        public DefaultColorsEditor(Color[] defaultcolors, Color[] colors, Func<Control> controlFactory)
        {
            ShowOk = true;
            ShowCancel = true;
            ShowReset = true;

            // There is one model per default color, so the count comes from defaultcolors and
            // colors only overrides values. For example, with 3 defaults and a 2-entry colors
            // array, slots 1 and 2 take the given colors and slot 3 becomes black; with colors
            // null, all slots keep their defaults.
            Colors = new ObservableCollection<DefaultLedModel>(defaultcolors.Select(i => new DefaultLedModel() { Color = i.ToMediaColor() }));
            Defaultcolors = defaultcolors;

            for (var i = 0; i < Colors.Count; i++)
            {
                // Index counts from 1, not 0.
                Colors[i].Index = i + 1;
                if (colors != null)
                {
                    Colors[i].Color = colors.Length > i ? colors[i].ToMediaColor() : System.Windows.Media.Colors.Black;
                }

                (Colors[i] as INotifyPropertyChanged).PropertyChanged += (s, e) =>
                {
                    DefaultColorsChanged?.Invoke(this, new EventArgs());
                };
            }

            InitializeComponent();

            editor = controlFactory.Invoke();
            editor.HorizontalAlignment = HorizontalAlignment.Stretch;
            editor.VerticalAlignment = VerticalAlignment.Stretch;
            mainGrd.Children.Add(editor);

            (editor as IDefaultColorsEditor).SetContext(Colors.ToList(), defaultcolors);

            CopyToClipboard.Visibility = Visibility.Collapsed;

        }

        public override void Reset()
        {
            for (var i = 0; i < Colors.Count; i++)
            { 
                Colors[i].Color = Defaultcolors[i].ToMediaColor(); 
            }
        }

        private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Writes each color as a FromArgb expression from its red, green and blue parts,
            // leaving out alpha, with the entries joined by a comma and CRLF.
            var ss = Colors.Select(i => $"System.Drawing.Color.FromArgb({i.Color.R}, {i.Color.G}, {i.Color.B})");
            System.Windows.Clipboard.SetText(string.Join(",\r\n", ss));
        }
    }

    [AddINotifyPropertyChangedInterface]
    public class DefaultLedModel
    {
        public virtual System.Windows.Media.Color Color { get; set; }
        public virtual int Index { get; set; }
        public bool ShowText { get; set; } = true;
        public event EventHandler<DefaultLedModel> Onclick;
        public bool HasOnclick => Onclick != null;
        public void InvokeOnClick() => Onclick?.Invoke(this, this);
        public double MaxZoomFactor { get; set; } = 2;
    }
}
