/*
 * A templated WPF control that edits one LED color as a System.Drawing.Color, plus a factory that
 * wires it to a settings object through data bindings. For hands back either this control or the
 * restricted-palette TM1638 editor, so callers have one entry point for both kinds of device. The
 * Color and Visible properties are the binding targets, and the control's look comes from the
 * default style found through the static constructor's style-key override.
 */
using MahApps.Metro.IconPacks;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using TaltaZa.Extensions;
using Xceed.Wpf.Toolkit;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.LedBehaviourEditors
{
    public class LedColorEditorRGB : Control
    {

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(LedColorEditorRGB), new PropertyMetadata("Color"));
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(LedColorEditorRGB), new PropertyMetadata(true));
        /// <summary>
        /// Color binds two-way and pushes every change to the source at once, so a binding built
        /// without a mode or trigger, as in For, writes edits straight back; Transparent is the
        /// value when nothing is bound.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(System.Drawing.Color), typeof(LedColorEditorRGB),
            new FrameworkPropertyMetadata { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, DefaultValue = System.Drawing.Color.Transparent });

        public static Control For<T>(string label, T source, bool IsRestrictedColorSet,
            Expression<Func<T, object>> valueSource, Expression<Func<T, object>> visibleSource = null) where T : class
        {
            // To make our lives easier. We allow client code to call this method for both RGB or TM1638 (RGB driver)
            // By returning the expected value of the right UI control.
            if (IsRestrictedColorSet)
                return LedColorEditorTM1638.For<T>(label, source, valueSource, visibleSource);

            var colorPicker = new LedColorEditorRGB
            {
                Label = label,
            };

            // The path is the string GetMemberName returns for the lambda, and the source is the
            // given object itself, so the binding does not depend on the control's DataContext.
            Binding valueBinding = new Binding(valueSource.GetMemberName());
            valueBinding.Source = source;
            colorPicker.SetBinding(LedColorEditorRGB.ColorProperty, valueBinding);

            // Without a visibility expression, Visible keeps its default of true.
            if (visibleSource != null)
            {
                Binding visibleBinding = new Binding(visibleSource.GetMemberName());
                visibleBinding.Source = source;
                colorPicker.SetBinding(LedColorEditorRGB.VisibleProperty, visibleBinding);
            }

            return colorPicker;
        }

        static LedColorEditorRGB()
        {
            // Points the default style key at this type so that the theme style keyed by
            // LedColorEditorRGB supplies the template; without it the control would fall back to
            // the plain Control style, which has no template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LedColorEditorRGB), new FrameworkPropertyMetadata(typeof(LedColorEditorRGB)));
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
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
