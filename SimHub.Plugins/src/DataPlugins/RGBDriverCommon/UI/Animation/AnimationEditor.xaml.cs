/*
 * A pixel-grid editor for an LED animation whose DataContext is a Settings.Animation holding
 * frames of pixels. Mouse handlers on each pixel element paint, erase, pick a color or flood fill
 * according to the animation's DrawMode and PenColor. Each of these acts on the Pixel that is the
 * element's DataContext. Button handlers add, duplicate, delete, clear and mirror frames, and they
 * keep SelectedFrame pointing at a frame that is in the list. Import and export go through file
 * dialogs and the Animation's own Import, ImportLM and Export methods.
 */
using Microsoft.Win32;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.LedBehaviourEditors;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
// using SimHub.Plugins.DataPlugins.RGBDriverCommon.UI.ModeExplorer; -- no file declares this namespace, and nothing of it is used here
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TaltaZa;
using TaltaZa.Extensions;
using Frame = SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings.Frame;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.UI.Animation
{
    /// <summary>
    /// Logique d'interaction pour AnimationEditor.xaml
    /// </summary>
    public partial class AnimationEditor : UserControl
    {
        public AnimationEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Left drag applies the current draw mode; right drag always erases, whatever the mode;
        /// left wins when both buttons are held.
        /// </summary>
        void pixel_mousemove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DrawOnFrame(sender, e);
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                (sender as FrameworkElement).GetDataContext<Pixel>().Color = System.Drawing.Color.Transparent;
            }
        }

        /// <summary>
        /// Each mode reads the Animation from this control's DataContext and the target Pixel from
        /// the sender's, so the sender must be an element bound to a Pixel.
        /// </summary>
        private void DrawOnFrame(object sender, MouseEventArgs e)
        {
            switch (this.GetDataContext<Settings.Animation>().DrawMode)
            {
                case DrawMode.Pen:
                    (sender as FrameworkElement).GetDataContext<Pixel>().Color = this.GetDataContext<Settings.Animation>().PenColor;
                    break;
                case DrawMode.Eraser:
                    (sender as FrameworkElement).GetDataContext<Pixel>().Color = System.Drawing.Color.Transparent;
                    break;
                // Takes the pixel's color as the new pen color; the pixel itself is not changed.
                case DrawMode.ColorPicker:
                    this.GetDataContext<Settings.Animation>().PenColor = (sender as FrameworkElement).GetDataContext<Pixel>().Color;
                    break;
                case DrawMode.FloodFill:
                    // The fill is done by the selected frame, so the clicked pixel is expected to
                    // belong to SelectedFrame.
                    this.GetDataContext<Settings.Animation>().SelectedFrame.FloodFill(
                        (sender as FrameworkElement).GetDataContext<Pixel>(), 
                        this.GetDataContext<Settings.Animation>().PenColor);
                    break;
                case DrawMode.OneByOne:
                    // Palette for the dialog: every distinct color now used in the selected frame,
                    // gathered across the nested Colors collections.
                    var colors = this.GetDataContext<Settings.Animation>().SelectedFrame.Colors.Values
                        .SelectMany(i => i.Values.Select(j => j.Color)).Distinct();

                    var setcolor = (sender as FrameworkElement).GetDataContext<Pixel>();

                    var cd = new DefaultButtonColorDialog();
                    cd.SelectedColor = setcolor.Color.ToMediaColor();
                    // Distinct is applied again after conversion, since different
                    // System.Drawing.Color values, such as a named color and its unnamed ARGB
                    // twin, can map to the same media color.
                    cd.CustomPalette = colors.Select(i =>
                       {
                           return i.ToMediaColor();
                       }).Distinct().ToList();

                    // The pixel is changed only when the dialog closes with OK; cancelling leaves
                    // it as it was.
                    cd.ShowDialogWindow(this, () =>
                    {
                        if (cd.DialogResult == System.Windows.Forms.DialogResult.OK)
                            setcolor.Color = cd.SelectedColor.ToDrawingColor();
                    });

                    // Marks the event handled so the press that opened the dialog is not routed
                    // further.
                    e.Handled = true;
                    break;
            }
        }
        
        /// <summary>
        /// A press alone paints too, so a single click works without moving the mouse;
        /// MouseButtonEventArgs derives from MouseEventArgs, so it passes through unchanged.
        /// </summary>
        private void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            pixel_mousemove(sender, e);
        }

        private void addFrame_Click(object sender, RoutedEventArgs e)
        {
            Frame f = new Frame();

            var animation = this.GetDataContext<Settings.Animation>();
            animation.Frames.Add(f);
            // The new empty frame is appended at the end and becomes the selected one.
            animation.SelectedFrame = f;
        }

        private void DeleteEvent(object sender, RoutedEventArgs e)
        {
            var animation = this.GetDataContext<Settings.Animation>();
            // At least one frame must remain, so the last frame cannot be deleted.
            if (animation.Frames.Count > 1)
            {
                var frame = (sender as FrameworkElement).GetDataContext<Frame>();
                // The replacement selection is set before removing, so SelectedFrame never refers
                // to a frame that is no longer in the list.
                var next = animation.Frames.Closest(frame);
                animation.SelectedFrame = next;
                animation.Frames.Remove(frame);
            }
            else
            {
                MessageBox.Show("Animation requires at least one frame.", "Could not delete the frame", MessageBoxButton.OK,
                MessageBoxImage.Hand);
            }
        }

        private void DuplicateEvent(object sender, RoutedEventArgs e)
        {
            var clicked = (sender as FrameworkElement).GetDataContext<Frame>();
            var animation = this.GetDataContext<Settings.Animation>();
            var idx = animation.Frames.IndexOf(clicked);
            var clone = clicked.JsonClone();
            // The copy gets a fresh FrameId so it is not treated as the same frame as the
            // original.
            clone.FrameId = Guid.NewGuid();
            // Inserted right after the original, e.g. duplicating the frame at index 2 puts the
            // copy at index 3, and the copy becomes selected.
            animation.Frames.Insert(idx + 1, clone);
            this.GetDataContext<Settings.Animation>().SelectedFrame = clone;
        }

        private void ReplicateDuration(object sender, RoutedEventArgs e)
        {
            var source = (sender as FrameworkElement).GetDataContext<Frame>();
            var frames = this.GetDataContext<Settings.Animation>().Frames;
            // Copies the clicked frame's duration to every frame, itself included.
            foreach (var frame in frames)
            {
                frame.FrameDuration = source.FrameDuration;
            }
        }
        void openMode_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Button button = sender as Button;
            var menu = button.ContextMenu;
            // Opens the button's context menu on a normal click, placed relative to the button.
            menu.PlacementTarget = button;
            menu.IsOpen = true;
            e.Handled = true;
        }

        private void import_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // One filter entry offers both .ledanimation and .lm files.
            dialog.Filter = "led animation (*.ledanimation)|*.ledanimation;*.lm";

            if (dialog.ShowDialog() == true)
            {
                // Files ending in .lm, in any letter case, go through ImportLM outside the try;
                // all others go through Import, whose exceptions are caught with nothing shown.
                if(Path.GetExtension(dialog.FileName).Equals(".lm", StringComparison.OrdinalIgnoreCase))
                {
                    this.GetDataContext<Settings.Animation>().ImportLM(dialog.FileName);
                }
                else
                {
                    try
                    {
                        this.GetDataContext<Settings.Animation>().Import(dialog.FileName);                        
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// Export failures are reported to the user in a message box.
        /// </summary>
        private void export_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "led animation (*.ledanimation)|*.ledanimation";

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    this.GetDataContext<Settings.Animation>().Export(dialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Could not export the animation", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Clears only the frame the clicked element is bound to.
        /// </summary>
        void ClearEvent(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<Frame>().Clear();
        }

        void MirrorH(object sender, RoutedEventArgs e)
        {
            // A copy of the frame is taken before clearing, because the original is rewritten in
            // place and the loop must read the unmirrored pixels.
            var frame = (sender as FrameworkElement).GetDataContext<Frame>().JsonClone();
            var source = (sender as FrameworkElement).GetDataContext<Frame>();
            var animation = this.GetDataContext<Settings.Animation>();
            source?.Clear();
            for (int x = 0; x < animation.Columns; x++)
            {
                for (int y = 0; y < animation.Rows;y++)
                {
                    // Column x moves to Columns - 1 - x; with 5 columns, 0 goes to 4, 1 goes to 3,
                    // and the middle column 2 stays.
                    source.GetPixel(animation.Columns - 1 - x, y).Color = frame.GetPixel(x, y).Color;
                }
            }
        }

        void MirrorV(object sender, RoutedEventArgs e)
        {
            var frame = (sender as FrameworkElement).GetDataContext<Frame>().JsonClone();
            var source = (sender as FrameworkElement).GetDataContext<Frame>();
            var animation = this.GetDataContext<Settings.Animation>();
            source?.Clear();
            for (int x = 0; x < animation.Columns; x++)
            {
                for (int y = 0; y < animation.Rows; y++)
                {
                    // Row y moves to Rows - 1 - y; with 4 rows, rows 0 and 3 swap, and so do rows
                    // 1 and 2.
                    source.GetPixel(x,animation.Rows - 1 - y).Color = frame.GetPixel(x, y).Color;
                }
            }
        }
    }
}
