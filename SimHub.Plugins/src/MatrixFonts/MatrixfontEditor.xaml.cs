/*
 * A WPF window that edits the glyphs of the dot-matrix font held in its DataContext, with each
 * grid cell and menu item reaching its CharPixel or MatrixChar through its own DataContext. A
 * mouse-down toggles one cell and records the resulting state, and moving with the left button
 * held paints that state, marks the font modified and puts an asterisk on the title. Copy and
 * paste share the copiedChar field. Loading or creating a font replaces the DataContext, and
 * saving writes it to FileName or to a chosen path. Legacy fonts are imported gear by gear into
 * the current font.
 */
using TaltaZa;
using TaltaZa.Extensions;
using Microsoft.Win32;
using SimHub.Plugins.MatrixFonts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SimHub.Plugins.MatrixFonts
{
    public partial class MatrixfontEditor : MahApps.Metro.Controls.MetroWindow
    {
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // The base handler runs before the automation clients are removed.
            SimHub.Plugins.UI.Scaling.ScaledMetroWindow.RemoveAutomationClients(this);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Here the automation clients are removed before the base closing logic runs.
            SimHub.Plugins.UI.Scaling.ScaledMetroWindow.RemoveAutomationClients(this);
            base.OnClosing(e);
        }

        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            // Replaces the default window automation peer with FakeWindowsPeer.
            return new SimHub.Plugins.UI.FakeWindowsPeer(this);
        }

        public MatrixfontEditor()
        {
            InitializeComponent();
            // A new font with both kinds enabled and 8x8 gears.
            DataContext = new MatrixFont();
            Title = "Untitled font";
        }

        /// <summary>
        /// Stays null until a save or a successful load; while it is null, Save asks for a path as
        /// Save As does.
        /// </summary>
        public string FileName { get; private set; }
        /// <summary>
        /// Set by drag painting and cleared only by New font; saving and loading leave it as it is.
        /// </summary>
        public bool Modified { get; private set; }

        private void applyheight_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's DataContext is the MatrixChar of the template it sits in.
            var sourceChar = (sender as FrameworkElement).DataContext as MatrixChar;
            foreach (var c in (DataContext as MatrixFont).Characters)
            {
                // Fixed-size gear glyphs are skipped because their size is owned by the font.
                if (!c.IsFixedSize)
                {
                    // For example, with a source height of 7, every glyph that is not fixed size
                    // gets height 7, and fixed-size gears keep theirs.
                    c.Height = sourceChar.Height;
                }
            }
        }

        private void applywidth_Click(object sender, RoutedEventArgs e)
        {
            var sourceChar = (sender as FrameworkElement).DataContext as MatrixChar;
            foreach (var c in (DataContext as MatrixFont).Characters)
            {
                if (!c.IsFixedSize)
                {
                    c.Width = sourceChar.Width;
                }
            }
        }
        /// <summary>
        /// The state picked by the first click, which dragging then paints, so one stroke either
        /// sets or clears cells.
        /// </summary>
        bool newstate;
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The new state is the inverse of the clicked cell, so a first click on an unlit cell
            // lights it, and dragging then lights every cell it crosses while already lit cells
            // stay lit.
            newstate = !((sender as FrameworkElement).DataContext as CharPixel).Enabled;
            ((sender as FrameworkElement).DataContext as CharPixel).Enabled = newstate;
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {

                ((sender as FrameworkElement).DataContext as CharPixel).Enabled = newstate;
                // Only a drag marks the font modified; a single click or a shift does not.
                Modified = true;
                // Trim before appending so the title carries one asterisk at most.
                Title = Title.Trim(new char[] { '*' }) + "*";
            }
        }

        private void clear_Click(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement).DataContext as MatrixChar).Clear();
        }

        /// <summary>
        /// Filled by copy_Click and read by paste_Click; while it is null, paste does nothing.
        /// </summary>
        MatrixChar copiedChar;
        private void copy_Click(object sender, RoutedEventArgs e)
        {
            // Keeps a reference, not a copy, so edits to the source before pasting show up in the
            // paste.
            copiedChar = (sender as FrameworkElement).DataContext as MatrixChar;
        }

        /// <summary>
        /// Writes a legacy glyph into the gear glyph that GetGearChar returns for the gear number,
        /// row by row from the top, with row counting the legacy rows.
        /// </summary>
        private void copyToGear(int gear, SerialDash.MatrixChar value)
        {
            var chr = (DataContext as MatrixFont).GetGearChar(gear);
            int row = 0;
            foreach (var c in value.Rows)
            {
                for (int i = 0; i < value.CharWidth; i++)
                {
                    // Legacy rows can be shorter than CharWidth; missing columns become unlit.
                    chr.SetPixel(i, row, c.cols.Count > i ? c.cols[i] : false);
                }
                row++;
            }
        }

        private void ImportLegacyfont_Click(object sender, RoutedEventArgs e)
        {
            // Imports into the font already open rather than creating a new one, so glyphs that
            // the file does not name keep their pixels.
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Legacy Matrix font|*.matrixfont";
            if (ofd.ShowDialog() == true)
            {
                try
                {
                    // Any exception is swallowed by the empty catch, and gears written before it
                    // stay changed.
                    foreach (KeyValuePair<string, SerialDash.MatrixChar> c in SerialDash.DashFonts.GetFontFromFile(ofd.FileName))
                    {
                        // The legacy format stores gears under several keys; each is mapped to the
                        // gear number it stands for.
                        if (c.Key == "0" || c.Key == "N")
                        {
                            this.copyToGear(0, c.Value);
                        }
                        if (c.Key == "R" || c.Key == "-1")
                        {
                            this.copyToGear(-1, c.Value);
                        }
                        if (c.Key == "-2" || c.Key == "R2")
                        {
                            this.copyToGear(-2, c.Value);
                            // continue skips the integer parse, because "-2" would otherwise be
                            // copied again.
                            continue;
                        }
                        int index;
                        // Plain numbers such as "3" go to the gear of that number, and other
                        // non-numeric keys are ignored.
                        if (int.TryParse(c.Key, out index))
                        {
                            this.copyToGear(index, c.Value);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        private void Loadfont_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Matrix font V2|*.matrixfontv2";
            if (ofd.ShowDialog() == true)
            {
                LoadFromFile(ofd.FileName);
            }
        }

        public void LoadFromFile(string fileName)
        {

            try
            {
                // The new font is assigned only once the load has returned, so a failed load
                // leaves the current font, FileName and Title unchanged, and the error is
                // swallowed.
                var loadedfont = MatrixFont.LoadFromFile(fileName);
                // Replacing the DataContext rebinds the whole editor to the loaded font.
                DataContext = loadedfont;
                FileName = fileName;
                // The title becomes the bare file name, which drops any asterisk.
                this.Title = Path.GetFileName(fileName);
            }
            catch
            {
            }
        }

        private void Newfont_Click(object sender, RoutedEventArgs e)
        {
            // A fresh MatrixFont replaces the old one, and FileName is cleared so that the next
            // Save prompts for a path.
            DataContext = new MatrixFont();
            FileName = null;
            Modified = false;
            Title = "Untitled font";
        }

        private void paste_Click(object sender, RoutedEventArgs e)
        {
            var target = (sender as FrameworkElement).DataContext as MatrixChar;
            if (copiedChar != null)
            {
                // Fixed-size targets keep their size; only the pixels overlap and the rest of the
                // target is left as it was.
                if (!target.IsFixedSize)
                {
                    // Resizing the target first lets the copy loop below address every source cell
                    // in it.
                    target.Width = copiedChar.Width;
                    target.Height = copiedChar.Height;
                }


                // Copies Width by Height cells from the top-left corner. For example, a 5x7 source
                // pasted onto a fixed 8x8 gear writes only its top-left 5x7 block.
                for (int j = 0; j < copiedChar.Height; j++)
                {
                    for (int i = 0; i < copiedChar.Width; i++)
                    {
                        target.SetPixel(i, j, copiedChar.GetPixel(i, j).Enabled);
                    }
                }
            }

        }

        private void Saveasfont_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Matrix font V2|*.matrixfontv2";
            // If the dialog is cancelled, nothing changes.
            if (sfd.ShowDialog() == true)
            {
                try
                {
                    // Saved as gzip JSON, the format that LoadFromFile tries first.
                    DataContext.ToJsonGZipFile(sfd.FileName);
                    // FileName and Title change only after the write succeeds, so after a failure
                    // the font is still tied to its old path.
                    FileName = sfd.FileName;
                    this.Title = Path.GetFileName(sfd.FileName);
                    return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "The font could not be saved: " + ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
        }

        private void Savefont_Click(object sender, RoutedEventArgs e)
        {
            if (FileName != null)
            {
                // No try here, unlike Save As, so a write error reaches the caller.
                DataContext.ToJsonGZipFile(FileName);
                // Rewriting the title removes the asterisk that drag painting added.
                this.Title = Path.GetFileName(FileName);
            }
            else
            {

                // With no file yet, this branch behaves like Save As.
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "Matrix font V2|*.matrixfontv2";
                if (sfd.ShowDialog() == true)
                {
                    try
                    {
                        DataContext.ToJsonGZipFile(sfd.FileName);
                        FileName = sfd.FileName;
                        this.Title = Path.GetFileName(sfd.FileName);

                        return;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, "The font could not be saved: " + ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
            }
        }

        private void shiftDown(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement).DataContext as MatrixChar).ShiftDown();
        }
        private void shiftLeft(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement).DataContext as MatrixChar).ShiftLeft();
        }

        private void shiftRight(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement).DataContext as MatrixChar).ShiftRight();
        }

        private void shiftUp(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement).DataContext as MatrixChar).ShiftUp();
        }
    }
}
