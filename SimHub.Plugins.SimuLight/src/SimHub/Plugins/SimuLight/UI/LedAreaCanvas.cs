/*
 * Lays out capture areas as LedArea controls on a canvas and lets the user drag or resize them
 * with the mouse. Each CaptureArea stores its Left, Top, Width and Height as fractions of the
 * canvas, and SetSizeAndPosition turns them into pixels whenever the canvas or an area changes
 * size. UpdateItems rebuilds every child when LedAreas, FocusedAreas or CanMove change, and
 * focused areas get mouse handlers when CanMove is on. A press records the area, a JSON clone of
 * its geometry and the start point in shared fields. Moves write new fractions, optionally snapped
 * to PlacementGrid, and ResetMoveAndResize clears that state on release.
 */
namespace SimHub.Plugins.SimuLight.UI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using SimHub.Plugins.SimuLight.Models;

    using TaltaZa;

    public class LedAreaCanvas : Canvas
    {
        /// <summary>
        /// Changing CanMove rebuilds the children, so focused areas gain or lose their corner
        /// handle and mouse handlers.
        /// </summary>
        public static readonly DependencyProperty CanMoveProperty =
            DependencyProperty.Register(nameof(CanMove), typeof(bool), typeof(LedAreaCanvas), new PropertyMetadata(false, CanMove_Changed));

        /// <summary>
        /// Areas to show at full opacity and make editable; null means every entry in LedAreas
        /// counts as focused.
        /// </summary>
        public static readonly DependencyProperty FocusedAreasProperty =
            DependencyProperty.Register(nameof(FocusedAreas), typeof(IEnumerable<CaptureArea>), typeof(LedAreaCanvas), new PropertyMetadata(null, focusedAreaChanged));

        /// <summary>
        /// Source of the areas to draw; when it is an ObservableCollection, adds and removes also
        /// rebuild the children.
        /// </summary>
        public static readonly DependencyProperty LedAreasProperty =
            DependencyProperty.Register(
                nameof(LedAreas),
                typeof(IEnumerable<CaptureArea>),
                typeof(LedAreaCanvas),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, LedAreas_Changed, coerce));

        /// <summary>
        /// Optional grid; when Active, moved and resized edges snap to its column and row lines,
        /// and its MouseDown flag is raised during drags.
        /// </summary>
        public static readonly DependencyProperty PlacementGridProperty =
            DependencyProperty.Register(nameof(PlacementGrid), typeof(PlacementGrid), typeof(LedAreaCanvas), new PropertyMetadata(null));

        /// <summary>
        /// Area being dragged; null when no move is in progress.
        /// </summary>
        private LedArea movedArea;

        /// <summary>
        /// Snapshot of the area's geometry at the press, so every move is computed from the start
        /// rather than adding up small steps.
        /// </summary>
        private CaptureArea orignalArea;

        private LedArea resizedArea;

        /// <summary>
        /// Pointer position in canvas pixels at the press.
        /// </summary>
        private Point startingPos;

        public LedAreaCanvas()
        {
            // it seems you need a background to catch mouse events
            this.SizeChanged += (s, e) => this.SetSizeAndPositions();
            this.Background = new SolidColorBrush(Colors.Transparent);
        }

        public bool CanMove
        {
            get => (bool)this.GetValue(CanMoveProperty);
            set => this.SetValue(CanMoveProperty, value);
        }

        public IEnumerable<CaptureArea> FocusedAreas
        {
            get => (IEnumerable<CaptureArea>)this.GetValue(FocusedAreasProperty);
            set => this.SetValue(FocusedAreasProperty, value);
        }

        public IEnumerable<CaptureArea> LedAreas
        {
            get => (IEnumerable<CaptureArea>)this.GetValue(LedAreasProperty);
            set => this.SetValue(LedAreasProperty, value);
        }

        public PlacementGrid PlacementGrid
        {
            get => (PlacementGrid)this.GetValue(PlacementGridProperty);
            set => this.SetValue(PlacementGridProperty, value);
        }

        /// <summary>
        /// Relays out one area when its CaptureArea reports a size change, except the area being
        /// moved or resized, because the mouse-move handler already positions that one.
        /// </summary>
        internal void Area_SizeChanged(object sender, EventArgs e)
        {
            var control = this.Children.OfType<LedArea>().FirstOrDefault(i => i.CaptureArea == sender);
            if (control != null && control.CaptureArea != this.movedArea?.CaptureArea && control.CaptureArea != this.resizedArea?.CaptureArea)
            {
                SetSizeAndPosition(control);
            }
        }

        private static void CanMove_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) => (d as LedAreaCanvas).UpdateItems();

        /// <summary>
        /// Passes the value through unchanged.
        /// </summary>
        private static object coerce(DependencyObject d, object baseValue) => baseValue;

        private static void focusedAreaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => (d as LedAreaCanvas).UpdateItems();

        /// <summary>
        /// Moves the SizeChanged and CollectionChanged subscriptions from the old value to the new
        /// one; the rebuild runs only for a non-null new value.
        /// </summary>
        private static void LedAreas_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var area = d as LedAreaCanvas;
            if (e.OldValue is IEnumerable<CaptureArea> old)
            {
                foreach (var item in old)
                {
                    item.SizeChanged -= area.Area_SizeChanged;
                }
            }

            if (e.OldValue is ObservableCollection<CaptureArea> oldCollection)
            {
                oldCollection.CollectionChanged -= area.LedAreaCanvas_CollectionChanged;
            }

            if (e.NewValue is ObservableCollection<CaptureArea> newCollection)
            {
                newCollection.CollectionChanged += area.LedAreaCanvas_CollectionChanged;
            }

            if (e.NewValue is IEnumerable<CaptureArea> current)
            {
                foreach (var item in current)
                {
                    item.SizeChanged += area.Area_SizeChanged;
                }

                area.UpdateItems();
            }
        }

        /// <summary>
        /// Editable areas get handlers on their box and corner, while the others ignore hits and
        /// get a translucent dark background.
        /// </summary>
        private void CreateArea(CaptureArea i, bool canMove, double opacity)
        {
            var item = new LedArea { CaptureArea = i, ShowCorner = canMove, Opacity = opacity };
            if (canMove)
            {
                item.Box.MouseDown += this.LedArea_MouseDown;
                item.Box.MouseUp += this.LedArea_MouseUp;
                item.Corner.MouseDown += this.LedAreaCorner_MouseDown;
                item.Corner.MouseUp += this.LedAreaCanvas_PreviewMouseUp;
                item.Corner.MouseMove += this.LedArea_MouseMove;
                item.Box.MouseMove += this.LedArea_MouseMove;
                // Canvas-level handlers are removed before being added, so they stay attached once
                // however many editable areas are created; they keep a drag going after
                // CaptureMouse routes input to the canvas.
                this.MouseUp -= this.LedAreaCanvas_PreviewMouseUp;
                this.MouseUp += this.LedAreaCanvas_PreviewMouseUp;
                this.MouseMove -= this.LedArea_MouseMove;
                this.MouseMove += this.LedArea_MouseMove;
            }
            else
            {
                item.IsHitTestVisible = false;
                item.DefaultBackGround = new SolidColorBrush(Color.FromArgb(96, 0, 0, 0));
            }

            this.SetSizeAndPosition(item);
            this.Children.Add(item);
        }

        /// <summary>
        /// Starts a move unless a corner resize is already under way, then captures the mouse so
        /// later moves and the release reach the canvas even outside the box.
        /// </summary>
        private void LedArea_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.resizedArea is null)
            {
                this.movedArea = (sender as DependencyObject).FindVisualParent<LedArea>();
                this.movedArea.CaptureArea.IsMouseDown = true;
                this.orignalArea = this.movedArea.CaptureArea.JsonClone();
                this.startingPos = e.GetPosition(this);
                if (this.PlacementGrid != null)
                {
                    this.PlacementGrid.MouseDown = true;
                }
            }

            this.CaptureMouse();
        }

        /// <summary>
        /// Applies the pointer offset from startingPos to the snapshot, turned into fractions by
        /// dividing by the canvas size.
        /// </summary>
        private void LedArea_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.movedArea != null)
            {
                var position = e.GetPosition(this);
                // Top stays within 0 to 1 - Height so the box cannot leave the canvas; e.g. Top
                // 0.2, Height 0.3 and a 140px drag on a 400px canvas give 0.2 + 0.35 = 0.55, under
                // the 0.7 limit.
                this.movedArea.CaptureArea.Top = Math.Max(0, Math.Min(1 - this.orignalArea.Height, this.orignalArea.Top + ((position.Y - this.startingPos.Y) / this.ActualHeight)));
                this.movedArea.CaptureArea.Left = Math.Max(0, Math.Min(1 - this.orignalArea.Width, this.orignalArea.Left + ((position.X - this.startingPos.X) / this.ActualWidth)));
                // Snaps the top-left corner to the nearest grid line; with 10 rows, Top 0.57
                // becomes round(5.7) * 0.1 = 0.6.
                if (this.PlacementGrid?.Active == true)
                {
                    var columnWidth = 1d / this.PlacementGrid.Columns;
                    var rowHeight = 1d / this.PlacementGrid.Rows;

                    this.movedArea.CaptureArea.Top = Math.Round(this.movedArea.CaptureArea.Top / rowHeight, 0) * rowHeight;

                    this.movedArea.CaptureArea.Left = Math.Round(this.movedArea.CaptureArea.Left / columnWidth, 0) * columnWidth;
                }

                this.SetSizeAndPosition(this.movedArea);
                if (this.PlacementGrid != null)
                {
                    this.PlacementGrid.MouseDown = true;
                }
            }

            // Resizing keeps Left and Top and grows Width and Height from the snapshot, never
            // below 0.02 of the canvas.
            if (this.resizedArea != null)
            {
                var position = e.GetPosition(this);

                this.resizedArea.CaptureArea.Width = Math.Max(0.02, this.orignalArea.Width + ((position.X - this.startingPos.X) / this.ActualWidth));
                this.resizedArea.CaptureArea.Height = Math.Max(0.02, this.orignalArea.Height + ((position.Y - this.startingPos.Y) / this.ActualHeight));

                // Snaps the right and bottom edges rather than the size; with 20 columns, Left
                // 0.25 and Width 0.41 give round(0.66 / 0.05) = 13, so Width becomes 0.65 - 0.25 =
                // 0.4.
                if (this.PlacementGrid?.Active == true)
                {
                    var columnWidth = 1d / this.PlacementGrid.Columns;
                    var rowHeight = 1d / this.PlacementGrid.Rows;
                    this.resizedArea.CaptureArea.Width = Math.Max(0.02, (Math.Round((this.resizedArea.CaptureArea.Left + this.resizedArea.CaptureArea.Width) / columnWidth, 0) * columnWidth) - this.resizedArea.CaptureArea.Left);
                    this.resizedArea.CaptureArea.Height = Math.Max(0.02, (Math.Round((this.resizedArea.CaptureArea.Height + this.resizedArea.CaptureArea.Top) / rowHeight, 0) * rowHeight) - this.resizedArea.CaptureArea.Top);
                }

                this.SetSizeAndPosition(this.resizedArea);
                if (this.PlacementGrid != null)
                {
                    this.PlacementGrid.MouseDown = true;
                }
            }
        }

        private void LedArea_MouseUp(object sender, MouseButtonEventArgs e) => this.ResetMoveAndResize();

        /// <summary>
        /// Removing before adding keeps items already present from being subscribed twice; the
        /// children are then rebuilt.
        /// </summary>
        private void LedAreaCanvas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.LedAreas != null)
            {
                // avoid to use Linq Select here.
                foreach (var item in this.LedAreas)
                {
                    item.SizeChanged -= this.Area_SizeChanged;
                    item.SizeChanged += this.Area_SizeChanged;
                }
            }

            this.UpdateItems();
        }

        private void LedAreaCanvas_PreviewMouseUp(object sender, MouseButtonEventArgs e) => this.ResetMoveAndResize();

        /// <summary>
        /// Starts a resize from the corner handle, recording the same snapshot and start point a
        /// move uses.
        /// </summary>
        private void LedAreaCorner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.resizedArea = (sender as DependencyObject).FindVisualParent<LedArea>();
            this.resizedArea.CaptureArea.IsMouseDown = true;
            this.orignalArea = this.resizedArea.CaptureArea.JsonClone();
            this.startingPos = e.GetPosition(this);
        }

        private void LedAreaCorner_MouseUp(object sender, MouseButtonEventArgs e) => this.ResetMoveAndResize();

        /// <summary>
        /// Ends any move or resize: clears IsMouseDown on the area, empties both fields, lowers the
        /// grid flag and releases capture.
        /// </summary>
        private void ResetMoveAndResize()
        {
            if (this.resizedArea != null)
            {
                this.resizedArea.CaptureArea.IsMouseDown = false;
            }

            this.resizedArea = null;
            if (this.movedArea != null)
            {
                this.movedArea.CaptureArea.IsMouseDown = false;
            }

            this.movedArea = null;
            if (this.PlacementGrid != null)
            {
                this.PlacementGrid.MouseDown = false;
            }

            this.ReleaseMouseCapture();
        }

        /// <summary>
        /// A Width of 0.25 on an 800px-wide canvas gives a 200px box.
        /// </summary>
        private void SetSizeAndPosition(LedArea ledArea)
        {
            ledArea.Width = this.ActualWidth * ledArea.CaptureArea.Width;
            ledArea.Height = this.ActualHeight * ledArea.CaptureArea.Height;
            SetTop(ledArea, this.ActualHeight * ledArea.CaptureArea.Top);
            SetLeft(ledArea, this.ActualWidth * ledArea.CaptureArea.Left);
        }

        private void SetSizeAndPositions()
        {
            if (this.LedAreas != null)
            {
                foreach (var item in this.Children.OfType<LedArea>())
                {
                    this.SetSizeAndPosition(item);
                }
            }
        }

        /// <summary>
        /// Unfocused areas are added first, faded to 0.3 and not clickable, and focused areas last
        /// so they are drawn above them; Contains relies on CaptureArea equality.
        /// </summary>
        private void UpdateItems()
        {
            this.Children.Clear();
            // The empty list keeps the lookups below from failing when both FocusedAreas and
            // LedAreas are null.
            var focused = (this.FocusedAreas ?? this.LedAreas ?? new List<CaptureArea>()).ToList();
            if (this.LedAreas != null)
            {
                foreach (var i in this.LedAreas)
                {
                    if (!focused.Contains(i))
                    {
                        this.CreateArea(i, false, 0.3);
                    }
                }

                foreach (var i in this.LedAreas)
                {
                    if (focused.Contains(i))
                    {
                        this.CreateArea(i, this.CanMove, 1);
                    }
                }
            }
        }
    }
}
