/*
 * A user control that edits an LED color limited to a fixed palette. For binds Color, and
 * optionally Visible, to a settings object. When that object is a LedsContainerBase, For also
 * takes its RestrictedColorSet as the palette. CheckValue then snaps the bound color onto a
 * palette entry or forces Red, and it runs at the end of For and whenever Label changes. Without a
 * palette the color is left as it is.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.LedBehaviourEditors
{
    /// <summary>
    /// Logique d'interaction pour LedColorEditorTM1638.xaml
    /// </summary>
    public partial class LedColorEditorTM1638 : UserControl
    {
        /// <summary>
        /// Palette of allowed colors; null by default, which makes CheckValue do nothing.
        /// </summary>
        public static readonly DependencyProperty AvailableColorsProperty = DependencyProperty.Register(
            "AvailableColors", typeof(IEnumerable<System.Drawing.Color>), typeof(LedColorEditorTM1638), new PropertyMetadata(null));

        /// <summary>
        /// Only Label has a change callback, so CheckValue runs on Label changes but not on changes
        /// to Color or AvailableColors.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(LedColorEditorTM1638), new PropertyMetadata("Color", propertyChangedCallback));
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(LedColorEditorTM1638), new PropertyMetadata(true));
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(System.Drawing.Color), typeof(LedColorEditorTM1638),
             new FrameworkPropertyMetadata { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, DefaultValue = System.Drawing.Color.Transparent });


        public LedColorEditorTM1638()
        {
            InitializeComponent();
        }

        public IEnumerable<System.Drawing.Color> AvailableColors
        {
            get
            {
                return (IEnumerable<System.Drawing.Color>)GetValue(AvailableColorsProperty);
            }
            set
            {
                SetValue(AvailableColorsProperty, value);
            }
        }

        public static UserControl For<T>(string label, T source, 
            Expression<Func<T, object>> valueSource, Expression<Func<T, object>> visibleSource = null) where T : class
        {
            // Label is set here before any palette exists, so the callback's CheckValue returns
            // early; the explicit call after the bindings is what applies the palette.
            var colorPicker = new LedColorEditorTM1638()
            {
                Label = label,
            };

            // Other source types leave AvailableColors null, so no color is enforced for them.
            if (source is LedsContainerBase lecon)
            {
                colorPicker.AvailableColors = lecon.RestrictedColorSet;
            }

            Binding valueBinding = new Binding(valueSource.GetMemberName());
            valueBinding.Source = source;
            colorPicker.SetBinding(LedColorEditorTM1638.ColorProperty, valueBinding);

            if (visibleSource != null)
            {
                Binding visibleBinding = new Binding(visibleSource.GetMemberName());
                visibleBinding.Source = source;
                colorPicker.SetBinding(LedColorEditorTM1638.VisibleProperty, visibleBinding);
            }
            // Runs after the Color binding exists, so the value checked is the one read from the
            // source, and any correction flows back through the two-way binding.
            colorPicker.CheckValue();

            return colorPicker;
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        static void propertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var propEditor = d as LedColorEditorTM1638;
            propEditor.CheckValue();
        }

        public void CheckValue()
        {
            // Reuses the palette when it already is a List, so FindIndex is available; otherwise
            // it copies it into one.
            var rgbTable = AvailableColors as List<System.Drawing.Color> ?? AvailableColors?.ToList();
            if (rgbTable == null || rgbTable.Count == 0)
            {
                // Not a TM1638 theorically
                return;
            }
            var currentColor = Color;
            //enforce custom colors to Table color if possible
            var currentArgb = currentColor.ToArgb();
            // Matching is by ARGB value only: System.Drawing.Color equality also compares names,
            // so Color.FromArgb(255, 0, 0) and Color.Red match here but are not Equal.
            var curIndex = rgbTable.FindIndex(c => c.ToArgb() == currentArgb);
            if (curIndex >= 0)
            {
                var sysColor = rgbTable[curIndex];
                // Writes only when the stored color differs from the table entry, e.g. an unnamed
                // FromArgb red is replaced by the table's own instance; an exact match causes no
                // write.
                if (!sysColor.Equals(currentColor))
                {
                    // SetCurrentValue keeps the binding in place, and the two-way binding carries
                    // the corrected value back to the source.
                    SetCurrentValue(ColorProperty, sysColor);
                }
            }
            else //not found in table, set it to red
            {
                // Any color not in the palette becomes Red, including the default Transparent
                // unless the palette holds it.
                SetCurrentValue(ColorProperty, System.Drawing.Color.Red);
            }
        }

        public System.Drawing.Color Color
        {
            get { return (System.Drawing.Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }
    }
}
