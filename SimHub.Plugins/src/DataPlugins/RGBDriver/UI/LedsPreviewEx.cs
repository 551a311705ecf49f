/*
 * Keeps a LedPreviewModel list of LedModel entries in step with a LedResult so LEDs can be
 * previewed. Changing ForcedLedcount, LedResult or LedSplit runs one shared callback. That
 * callback works out how many LEDs to show, grows the list (and shrinks it only when
 * InstantPreviewResize is set), sets Columns, and copies each LED's color only when its ARGB value
 * differs. LedSplit is expanded into a per-LED group list whose odd groups get a bottom margin,
 * and a change of split rebuilds the whole list. The remaining properties are stored without any
 * callback here.
 */
using SimHub.Plugins.DataPlugins.RGBDriver;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TaltaZa.Extensions;

using MediaColor = System.Windows.Media.Color;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    public class LedsPreviewEx : Control
    {
        /// <summary>
        /// The callback writes this on every run, so a value set from outside holds only until the
        /// next change of the three watched properties.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(int), typeof(LedsPreviewEx), new PropertyMetadata(0));
        public static readonly DependencyProperty DefaultLedBackgroundProperty = DependencyProperty.Register("DefaultLedBackground", typeof(Brush), typeof(LedsPreviewEx), new PropertyMetadata(Brushes.Transparent));
        /// <summary>
        /// The default of -1 means no forced count. Any value above zero overrides the count taken
        /// from LedResult.
        /// </summary>
        public static readonly DependencyProperty ForcedLedcountProperty = DependencyProperty.Register("ForcedLedcount", typeof(int), typeof(LedsPreviewEx), new PropertyMetadata(-1, changedCallBack));
        public static readonly DependencyProperty InstantPreviewResizeProperty = DependencyProperty.Register("InstantPreviewResize", typeof(bool), typeof(LedsPreviewEx), new PropertyMetadata(false));
        public static readonly DependencyProperty LedBorderThicknessProperty = DependencyProperty.Register("LedBorderThickness", typeof(int), typeof(LedsPreviewEx), new PropertyMetadata(2));
        public static readonly DependencyProperty LedCornerRadiusProperty = DependencyProperty.Register("LedCornerRadius", typeof(int), typeof(LedsPreviewEx), new PropertyMetadata(4));
        public static readonly DependencyProperty LedResultProperty = DependencyProperty.Register("LedResult", typeof(LedResult), typeof(LedsPreviewEx), new PropertyMetadata(new LedResult(TaltaZa.HSLPreference.Default), changedCallBack));
        public static readonly DependencyProperty LedSizeProperty = DependencyProperty.Register("LedSize", typeof(int), typeof(LedsPreviewEx), new PropertyMetadata(16));
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(LedPreviewModel), typeof(LedsPreviewEx), new PropertyMetadata(null));
        public static readonly DependencyProperty LedSplitProperty = DependencyProperty.Register("LedSplit", typeof(LedSplit), typeof(LedsPreviewEx), new PropertyMetadata(null, changedCallBack));
        public static readonly DependencyProperty ShowIndexLabelProperty = DependencyProperty.Register("ShowIndexLabel", typeof(bool), typeof(LedsPreviewEx), new PropertyMetadata(false));
        /// <summary>
        /// Points the default style key at this type, so WPF looks up a style keyed by
        /// LedsPreviewEx.
        /// </summary>
        static LedsPreviewEx()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LedsPreviewEx), new FrameworkPropertyMetadata(typeof(LedsPreviewEx)));
        }

        public LedsPreviewEx()
        {
            // Each instance gets its own model here because the Model property's registered
            // default is null, and the callback uses Model without a null check.
            Model = new LedPreviewModel();
        }
        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }
        public Brush DefaultLedBackground
        {
            get { return (Brush)GetValue(DefaultLedBackgroundProperty); }
            set { SetValue(DefaultLedBackgroundProperty, value); }
        }
        public int ForcedLedcount
        {
            get { return (int)GetValue(ForcedLedcountProperty); }
            set { SetValue(ForcedLedcountProperty, value); }
        }
        public bool InstantPreviewResize
        {
            get { return (bool)GetValue(InstantPreviewResizeProperty); }
            set { SetValue(InstantPreviewResizeProperty, value); }
        }
        public int LedBorderThickness
        {
            get { return (int)GetValue(LedBorderThicknessProperty); }
            set { SetValue(LedBorderThicknessProperty, value); }
        }
        public int LedCornerRadius
        {
            get { return (int)GetValue(LedCornerRadiusProperty); }
            set { SetValue(LedCornerRadiusProperty, value); }
        }
        public LedResult LedResult
        {
            get { return (LedResult)GetValue(LedResultProperty); }
            set { SetValue(LedResultProperty, value); }
        }
        public LedSplit LedSplit
        {
            get { return (LedSplit)GetValue(LedSplitProperty); }
            set { SetValue(LedSplitProperty, value); }
        }
        public bool ShowIndexLabel
        {
            get { return (bool)GetValue(ShowIndexLabelProperty); }
            set { SetValue(ShowIndexLabelProperty, value); }
        }
        public int LedSize
        {
            get { return (int)GetValue(LedSizeProperty); }
            set { SetValue(LedSizeProperty, value); }
        }
        public LedPreviewModel Model
        {
            get { return (LedPreviewModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Copies alpha, red, green and blue byte for byte into a WPF color.
        /// </summary>
        public static MediaColor ToWPFColor(System.Drawing.Color originalColor)
        {
            return MediaColor.FromArgb(originalColor.A, originalColor.R, originalColor.G, originalColor.B);
        }

        /// <summary>
        /// The split seen on the previous callback run. It is compared by reference to tell when
        /// the LED list must be rebuilt.
        /// </summary>
        private LedSplit lastLedSplit = null;
        private static void changedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LedsPreviewEx preview = d as LedsPreviewEx;
            var ledResult = preview.LedResult;
            var count = 0;
            // Example: a ForcedLedcount of 8 gives 8 LEDs whatever the result holds, while
            // otherwise a maximum LED index of 11 gives 12. With a forced count, a missing
            // LedResult is replaced by a new default one so the color loop still has a source.
            // Without a forced count, a null result ends the callback and leaves the model
            // untouched.
            if (preview.ForcedLedcount > 0)
            {
                count = preview.ForcedLedcount;
                ledResult = ledResult ?? new LedResult(TaltaZa.HSLPreference.Default);
            }
            else
            {
                if (ledResult == null)
                {
                    return;
                }
                count = ledResult.GetMaximumLedIndex() + 1;
            }

            List<int> subgroups = null;
            
            //when changing LedSplit, needs to redo the entire list
            if (preview.lastLedSplit != preview.LedSplit)
            {
                preview.Model.Leds.Clear();
                preview.lastLedSplit = preview.LedSplit;
            }
            
            // add missing leds
            while (preview.Model.Leds.Count < count)
            {
                // The group list is built at most once per run, and only when at least one LED has
                // to be added.
                subgroups = subgroups ?? GetGroups(preview.LedSplit);
                // The new LED's position is the list's current count, which picks its group and
                // therefore its margin.
                preview.Model.Leds.Add(new LedModel() { Margin = GetMargin(preview.Model.Leds.Count, subgroups) });
            }

            //if leds are not removed on the fly
            //we'll have a chance to see missing ones after resizing the preview
            if (preview.InstantPreviewResize)
            {
                while (preview.Model.Leds.Count > count)
                {
                    preview.Model.Leds.RemoveAt(preview.Model.Leds.Count - 1);
                }
            }
            //update columns, well the property is only updated for overwriting the default columns for the preview
            if (ledResult.Columns <= 0)
            {
                // A column count of zero or less in the result falls back to one column per LED in
                // the list.
                preview.Columns = preview.Model.Leds.Count;
            }
            else
            {
                preview.Columns = ledResult.Columns;
            }
            for (var i = 0; i < preview.Model.Leds.Count; i++)
            {
                var rgbColor = ledResult[i];
                var rgbColorInt = rgbColor.ToArgb();
                //the reason it compares the int color is for. 2 darkest color will display as black, 
                //without updating the dark color to another brighter color, the ui will not updates
                if (!rgbColorInt.Equals(preview.Model.Leds[i].OriginalColor.ToArgb()))
                {
                    // Index, OriginalColor and Color are written only when the ARGB value changes,
                    // so LEDs whose color is unchanged are left as they are.
                    preview.Model.Leds[i].Index = i;
                    preview.Model.Leds[i].OriginalColor = rgbColor;
                    preview.Model.Leds[i].Color = ToWPFColor(rgbColor);
                }
            }
        }
        /// <summary>
        /// Looks up the group at an LED's position and gives odd groups a 10-unit bottom margin.
        /// Example: splits {3, 2, 4} give groups 0,0,0,1,1,2,2,2,2, so LEDs 3 and 4 get the margin
        /// and the others get none.
        /// </summary>
        private static Thickness GetMargin(int count, List<int> groups)
        {
            //smol workarround to add extra space after the subgorup
            return groups.ItemAtIndexOrDefault(count) % 2 > 0 ? new Thickness(0, 0, 0, 10) : new Thickness(0);
        }
        /// <summary>
        /// Expands split sizes into one group number per LED: a size of 3 at position 0 adds three
        /// 0s, and a size of 2 at position 1 adds two 1s. A null split, or a GetSplits result that
        /// is not an int array, yields an empty list.
        /// </summary>
        private static List<int> GetGroups(LedSplit ledSplitInfo)
        {
            List<int> output = new List<int>();
            if (ledSplitInfo?.GetSplits() is int[] splitInfo)
            {
                for (var i = 0; i < splitInfo.Length; i++)
                {
                    for (var j = 0; j < splitInfo[i]; j++)
                    {
                        output.Add(i);
                    }
                }
            }
            return output;
        }
    }
}
