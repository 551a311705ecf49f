/*
 * Lays out LED capture rectangles around the edges of a screen as fractions of its width and
 * height, then numbers them in the order a physical strip runs. AreaBuilderProfile holds the
 * counts, sizes and margins as percentages, plus the start side, direction and offset. Each
 * profile property change hands a rebuild to a debounce dispatcher, which later runs ComputeAreas.
 * ComputeAreas builds five edge segments, orders and possibly reverses them, rotates them by the
 * offset and refills Areas while holding the lock from AreaContainerBase. AreaContainerBase turns
 * the fractional rectangles into pixel positions when SetFinalSize receives a new target size.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SimHub.Plugins.SimuLight.Models
{
    /// <summary>
    /// Keeps Areas in step with AreaBuilderProfile; ComputeAreas runs only from the two debounced
    /// callbacks, never inline from a setter.
    /// </summary>
    public class AreaBuilder : AreaContainerBase
    {
        /// <summary>
        /// Get-only and created once, so the PropertyChanged subscription made in the constructor
        /// stays attached to this same instance.
        /// </summary>
        public AreaBuilderProfile AreaBuilderProfile { get; } = new AreaBuilderProfile();


        /// <summary>
        /// Shared by the profile subscription and the deserialization hook, so both paths request
        /// the rebuild through one dispatcher with the same 50 interval.
        /// </summary>
        TaltaZa.WPF.DebounceDispatcher debounceTimer = new TaltaZa.WPF.DebounceDispatcher();
        /// <summary>
        /// Derived data, excluded from JSON and rebuilt from the profile; ComputeAreas clears and
        /// refills it inside a single DoBulk call.
        /// </summary>
        [JsonIgnore]
        public BulkObservableCollection<CaptureArea> Areas { get;  } = new BulkObservableCollection<CaptureArea>();

        public AreaBuilder()
        {
            AreaBuilderProfile.PropertyChanged += AreaBuilderProfile_PropertyChanged;
        }

        /// <summary>
        /// Areas is not stored, so after deserialization this schedules ComputeAreas to rebuild the
        /// areas from the loaded profile values.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            debounceTimer.Debounce(50,
                (o) => { ComputeAreas(); }
            );
        }

        /// <summary>
        /// Every profile notification requests the same deferred rebuild, including the extra
        /// TotalLeds notification that the count setters raise.
        /// </summary>
        private void AreaBuilderProfile_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            debounceTimer.Debounce(50,
                (o) => { ComputeAreas(); }
            );
        }

        /// <summary>
        /// Rebuild order: reset the pixel size, clear, build the five segments in strip order,
        /// rotate by StartOffset, then renumber from 1. With Top 48, Bottom 48, Side 20,
        /// anticlockwise and start Right, this yields 136 areas: 20 right, 48 top, 20 left, 24
        /// bottom-left and 24 bottom-right.
        /// </summary>
        private void ComputeAreas()
        {
            lock(GetLockObject()) { 
                Areas.DoBulk(() =>
                {
                    // Passing Size.Empty records an empty LastSize, so the next SetFinalSize call
                    // with the real size differs from it and computes pixel positions for the new
                    // areas instead of being skipped as unchanged.
                    SetFinalSize(System.Drawing.Size.Empty);
                    Areas.Clear();
                    List<CaptureArea> result = new List<CaptureArea>();

                    // Index meaning used by the switch below: 0 right, 1 top, 2 left, 3
                    // bottom-left, 4 bottom-right. Unreversed, each builder emits its areas
                    // anticlockwise: right side bottom to top, top right to left, left side top to
                    // bottom, and both bottom halves left to right.
                    List<Func<List<CaptureArea>>> buildActions = new List<Func<List<CaptureArea>>>();
                    buildActions.Add(() => BuildRight());
                    buildActions.Add(() => BuildTop());
                    buildActions.Add(() => BuildLeft());
                    buildActions.Add(() => BuildBottomLeft());
                    buildActions.Add(() => BuildBottomRight());

                    // Inverse actions if clockwise
                    if (AreaBuilderProfile.SpreadingDirection == SpreadingDirection.Clockwise)
                    {
                        // Reverses the order inside each segment; the clockwise cases below also
                        // walk the segments by descending index, so both the run within a segment
                        // and the segment sequence flip.
                        ReverseActions(buildActions);
                    }

                    // Invoke actions
                    Action<int> addFromActionIdx = (int idx) =>
                    {
                        result.AddRange(buildActions[idx]());
                    };

                    // Each case starts at the StartSide segment and wraps around the five indexes.
                    // A StartSide or direction not listed here adds nothing, which leaves result
                    // empty.
                    switch (AreaBuilderProfile.SpreadingDirection)
                    {
                        // Example, start Right clockwise: right side top to bottom, bottom-right
                        // right to left, bottom-left right to left, left side bottom to top, then
                        // top left to right.
                        case SpreadingDirection.Clockwise:
                            switch (AreaBuilderProfile.StartSide)
                            {
                                case AreaKind.Right:
                                    addFromActionIdx(0);
                                    addFromActionIdx(4);
                                    addFromActionIdx(3);
                                    addFromActionIdx(2);
                                    addFromActionIdx(1);
                                    break;
                                case AreaKind.Top:
                                    addFromActionIdx(1);
                                    addFromActionIdx(0);
                                    addFromActionIdx(4);
                                    addFromActionIdx(3);
                                    addFromActionIdx(2);
                                    break;
                                case AreaKind.Left:
                                    addFromActionIdx(2);
                                    addFromActionIdx(1);
                                    addFromActionIdx(0);
                                    addFromActionIdx(4);
                                    addFromActionIdx(3);
                                    break;
                                case AreaKind.BottomLeft:
                                    addFromActionIdx(3);
                                    addFromActionIdx(2);
                                    addFromActionIdx(1);
                                    addFromActionIdx(0);
                                    addFromActionIdx(4);
                                    break;
                                case AreaKind.BottomRight:
                                    addFromActionIdx(4);
                                    addFromActionIdx(3);
                                    addFromActionIdx(2);
                                    addFromActionIdx(1);
                                    addFromActionIdx(0);
                                    break;
                            }
                            break;
                        case SpreadingDirection.AntiClockwise:
                            switch (AreaBuilderProfile.StartSide)
                            {
                                case AreaKind.Right:
                                    addFromActionIdx(0);
                                    addFromActionIdx(1);
                                    addFromActionIdx(2);
                                    addFromActionIdx(3);
                                    addFromActionIdx(4);
                                    break;
                                case AreaKind.Top:
                                    addFromActionIdx(1);
                                    addFromActionIdx(2);
                                    addFromActionIdx(3);
                                    addFromActionIdx(4);
                                    addFromActionIdx(0);
                                    break;
                                case AreaKind.Left:
                                    addFromActionIdx(2);
                                    addFromActionIdx(3);
                                    addFromActionIdx(4);
                                    addFromActionIdx(0);
                                    addFromActionIdx(1);
                                    break;
                                case AreaKind.BottomLeft:
                                    addFromActionIdx(3);
                                    addFromActionIdx(4);
                                    addFromActionIdx(0);
                                    addFromActionIdx(1);
                                    addFromActionIdx(2);
                                    break;
                                case AreaKind.BottomRight:
                                    addFromActionIdx(4);
                                    addFromActionIdx(0);
                                    addFromActionIdx(1);
                                    addFromActionIdx(2);
                                    addFromActionIdx(3);
                                    break;
                            }
                            break;
                    }

                    // When a case matched, result holds TotalLeds areas, because the two bottom
                    // halves add up to BottomLeds. The modulo keeps the rotation within one lap:
                    // with 136 LEDs and StartOffset 140 the offset becomes 4, so the first four
                    // areas move to the end and the old fifth area becomes number 1. An offset of
                    // zero or below keeps the order as built.
                    List<CaptureArea> rotated = null;
                    // Apply offset
                    if (AreaBuilderProfile.StartOffset > 0)
                    {
                        rotated = result.Skip(AreaBuilderProfile.StartOffset % AreaBuilderProfile.TotalLeds).Concat(
                                    result.Take(AreaBuilderProfile.StartOffset % AreaBuilderProfile.TotalLeds)).ToList();
                    }
                    else
                    {
                        rotated = result;
                    }

                    // Numbers and titles follow the rotated order and start at 1, so the first
                    // area after rotation is number 1.
                    for (int i = 0; i < rotated.Count; i++)
                    {
                        rotated[i].Number = i + 1;
                        rotated[i].Title = (i + 1).ToString();
                    }
                    Areas.AddRange(rotated);
                });
            }
        }
        /// <summary>
        /// Reverse wrap delegate to output list in an other order
        /// </summary>
        /// <param name="buildActions"></param>
        private static void ReverseActions(List<Func<List<CaptureArea>>> buildActions)
        {
            for (int i = 0; i < buildActions.Count; i++)
            {
                // Copied into a local declared inside the loop, so each wrapper calls the builder
                // it replaced. The reversal runs only when the wrapper is invoked.
                Func<List<CaptureArea>> actionBuilder = buildActions[i];
                buildActions[i] = new Func<List<CaptureArea>>(() =>
                {
                    var result = actionBuilder();
                    result.Reverse();
                    return result;
                });
            }
        }


        /// <summary>
        /// Left half of the bottom strip: the first BottomLeds/2 areas, placed left to right from
        /// the side margin. Each width is the space left after both side margins and the stand,
        /// divided by the full BottomLeds count, so both halves share one LED width.
        /// </summary>
        private List<CaptureArea> BuildBottomLeft()
        {
            double totalWidth = 1d - (2 * AreaBuilderProfile.SideLedsMargin / 100d);
            double leftMargin = AreaBuilderProfile.SideLedsMargin / 100d;

            List<CaptureArea> result = new List<CaptureArea>();
            // Integer division rounds down, so an odd count puts the extra LED in the right half;
            // 49 gives 24 left and 25 right.
            int midBottomLeft = AreaBuilderProfile.BottomLeds / 2;

            // remove stand
            totalWidth -= AreaBuilderProfile.StandWidth / 100d; 
             
            for (double i = 0; i < midBottomLeft; i++)
            {
                // Top puts the strip against the bottom edge; with height 5 and margin 0 it is 1 -
                // 0.05 = 0.95.
                result.Add(new CaptureArea()
                {
                    Width = totalWidth / AreaBuilderProfile.BottomLeds,
                    Height = AreaBuilderProfile.TopBottomLedsHeight / 100,
                    Left = leftMargin + (i) * (totalWidth / AreaBuilderProfile.BottomLeds),
                    Top = 1 - (AreaBuilderProfile.TopBottomLedsHeight / 100d) - (AreaBuilderProfile.TopBottomLedsMargin / 100d),
                    AreaKind = AreaKind.Bottom
                });
            }
            ExpandTopBottom(result);
            return result;
        }

        /// <summary>
        /// Right half: indexes continue from BottomLeds/2 to BottomLeds - 1, and each Left is
        /// shifted by the stand width. Example: with margin 0, StandWidth 10 and BottomLeds 48, the
        /// width is 0.9/48 = 0.01875. The left half ends at 24 × 0.01875 = 0.45 and the right half
        /// starts at 0.45 + 0.1 = 0.55, so the span from 0.45 to 0.55 stays uncovered.
        /// </summary>
        private List<CaptureArea> BuildBottomRight()
        {
            double totalWidth = 1d - (2 * AreaBuilderProfile.SideLedsMargin / 100d);
            double leftMargin = AreaBuilderProfile.SideLedsMargin / 100d;

            List<CaptureArea> result = new List<CaptureArea>();
            int midBottomLeft = AreaBuilderProfile.BottomLeds / 2;

            // remove stand
            totalWidth -= AreaBuilderProfile.StandWidth / 100d;

            for (double i = midBottomLeft; i < AreaBuilderProfile.BottomLeds; i++)
            {
                result.Add(new CaptureArea()
                {
                    Width = totalWidth / AreaBuilderProfile.BottomLeds,
                    Height = AreaBuilderProfile.TopBottomLedsHeight / 100,
                    Left = leftMargin + (i) * (totalWidth / AreaBuilderProfile.BottomLeds) + (AreaBuilderProfile.StandWidth / 100d),
                    Top = 1 - (AreaBuilderProfile.TopBottomLedsHeight / 100d) - (AreaBuilderProfile.TopBottomLedsMargin / 100d),
                    AreaKind = AreaKind.Bottom
                });
            }
            ExpandTopBottom(result);
            return result;
        }

        /// <summary>
        /// Scales each width by TopBottomAreaSize percent about its centre, then clamps the area
        /// into the 0..1 range; at exactly 100 nothing changes. Example: width 0.02 at Left 0.5
        /// with size 200 becomes width 0.04 at Left 0.49.
        /// </summary>
        private void ExpandTopBottom(List<CaptureArea> result)
        {
            if (AreaBuilderProfile.TopBottomAreaSize != 100)
            {
                foreach (CaptureArea c in result)
                {
                    double newWidth = c.Width * AreaBuilderProfile.TopBottomAreaSize / 100d;
                    c.Left -= ((newWidth - c.Width) / 2d);
                    c.Width = newWidth;
                    // An area pushed past the left edge is shortened by the overflow before Left
                    // is pinned to 0, so its right edge stays put; past the right edge only the
                    // width is trimmed.
                    if(c.Left < 0)
                    {
                        c.Width += c.Left;
                        c.Left = 0;
                    }
                    if(c.Left + c.Width > 1)
                    {
                        c.Width = 1 - c.Left;
                    }
                }
            }
        }

        /// <summary>
        /// Vertical counterpart of ExpandTopBottom: scales Height by SideAreaSize percent about the
        /// centre, then clamps Top and Height into 0..1.
        /// </summary>
        private void ExpandSide(List<CaptureArea> result)
        {
            if (AreaBuilderProfile.SideAreaSize != 100)
            {
                foreach (CaptureArea c in result)
                {
                    double newHeight = c.Height * AreaBuilderProfile.SideAreaSize / 100d;
                    c.Top -= ((newHeight - c.Height) / 2);
                    c.Height = newHeight;
                    if (c.Top < 0)
                    {
                        c.Height += c.Top;
                        c.Top = 0;
                    }
                    if (c.Top + c.Height > 1)
                    {
                        c.Height = 1 - c.Top;
                    }
                }
            }
        }

        /// <summary>
        /// Left side strip at SideLedsMargin from the left edge, ordered top to bottom. It spans
        /// the full height between the top and bottom margins, so its end areas overlap the corners
        /// covered by the top and bottom strips. With SideLeds 0 the list is empty.
        /// </summary>
        private List<CaptureArea> BuildLeft()
        {
            double totalHeight = 1d - (2 * AreaBuilderProfile.TopBottomLedsMargin / 100d);
            double topMargin = AreaBuilderProfile.TopBottomLedsMargin / 100d;

            List<CaptureArea> result = new List<CaptureArea>();
            for (double i = 0; i < AreaBuilderProfile.SideLeds; i++)
            {
                result.Add(new CaptureArea()
                {
                    Width = AreaBuilderProfile.SideLedsWidth / 100d,
                    Height = totalHeight / AreaBuilderProfile.SideLeds,
                    Left = 0d + AreaBuilderProfile.SideLedsMargin / 100d,
                    Top = topMargin + (totalHeight / AreaBuilderProfile.SideLeds) * i,
                    AreaKind = AreaKind.Left
                });
            }
            ExpandSide(result);
            return result;
        }

        /// <summary>
        /// Top strip, ordered right to left: area i ends i widths short of the right end of the
        /// usable width, so i = 0 is the rightmost.
        /// </summary>
        private List<CaptureArea> BuildTop()
        {
            double totalWidth = 1d - (2 * AreaBuilderProfile.SideLedsMargin / 100d);
            double leftMargin = AreaBuilderProfile.SideLedsMargin / 100d;

            List<CaptureArea> result = new List<CaptureArea>();
            for (double i = 0; i < AreaBuilderProfile.TopLeds; i++)
            {
                result.Add(new CaptureArea()
                {
                    Width = totalWidth / AreaBuilderProfile.TopLeds,
                    Height = AreaBuilderProfile.TopBottomLedsHeight / 100d,
                    Left = (leftMargin + totalWidth) - ((i + 1) * (totalWidth / AreaBuilderProfile.TopLeds)),
                    Top = AreaBuilderProfile.TopBottomLedsMargin / 100d,
                    AreaKind = AreaKind.Top
                });
            }

            ExpandTopBottom(result);
            return result;
        }

        /// <summary>
        /// Right side strip, ordered bottom to top: the bottom of area 0 sits at 1 minus the
        /// top/bottom margin, and Left places the strip's right edge SideLedsMargin from the
        /// screen's right edge.
        /// </summary>
        private List<CaptureArea> BuildRight()
        {
            double totalHeight = 1d - (2 * AreaBuilderProfile.TopBottomLedsMargin / 100d);
            double topMargin = AreaBuilderProfile.TopBottomLedsMargin / 100d;

            List<CaptureArea> result = new List<CaptureArea>();
            for (double i = 0; i < AreaBuilderProfile.SideLeds; i++)
            {
                result.Add(new CaptureArea()
                {
                    Width = AreaBuilderProfile.SideLedsWidth / 100d,
                    Height = totalHeight / AreaBuilderProfile.SideLeds,
                    Left = (1d - ( AreaBuilderProfile.SideLedsWidth / 100d)) - AreaBuilderProfile.SideLedsMargin/100d,
                    Top = totalHeight - ((totalHeight / AreaBuilderProfile.SideLeds) * (i+1)) + topMargin,
                    AreaKind = AreaKind.Right
                });
            }
            ExpandSide(result);
            return result;
        }

        /// <summary>
        /// Returns the live collection rather than a copy, so callers see later rebuilds;
        /// ComputeAreas holds GetLockObject while changing it.
        /// </summary>
        public override IEnumerable<CaptureArea> GetAreas() => Areas;
    }


    /// <summary>
    /// Settings read by AreaBuilder. Sizes, margins and stand width are percentages of the screen,
    /// divided by 100 when building. The area sizes are percentages of each computed LED size.
    /// Every setter ignores an unchanged value and otherwise raises PropertyChanged.
    /// </summary>
    public class AreaBuilderProfile : System.ComponentModel.INotifyPropertyChanged
    {
        int _topLeds = 48;
        public int TopLeds
        {
            get => _topLeds;
            set
            {
                if (_topLeds == value) return;

                _topLeds = value;
                // Count changes also notify TotalLeds, because it is computed from the three
                // counts and has no setter of its own.
                OnPropertyChanged(nameof(TotalLeds));
                OnPropertyChanged(nameof(TopLeds));
            }
        }

        private double _standWidth = 0d;
        public double StandWidth
        {
            get => _standWidth;
            set
            {
                if (_standWidth == value) return;

                _standWidth = value;
                OnPropertyChanged(nameof(StandWidth));
            }
        }

        int _bottomLeds = 48;
        public int BottomLeds
        {
            get => _bottomLeds;
            set
            {
                if (_bottomLeds == value) return;

                _bottomLeds = value;
                OnPropertyChanged(nameof(TotalLeds));
                OnPropertyChanged(nameof(BottomLeds));
            }
        }


        int _sideLeds = 20;
        public int SideLeds
        {
            get => _sideLeds;
            set
            {
                if (_sideLeds == value) return;

                _sideLeds = value;
                OnPropertyChanged(nameof(TotalLeds));
                OnPropertyChanged(nameof(SideLeds));
            }
        }

        /// <summary>
        /// Both sides plus the top and bottom strips; the defaults give 20 × 2 + 48 + 48 = 136.
        /// ComputeAreas uses this value as the modulus for StartOffset.
        /// </summary>
        public int TotalLeds => (SideLeds * 2) + BottomLeds + TopLeds;

        double _sideLedsWidth = 5d;
        public double SideLedsWidth
        {
            get => _sideLedsWidth;
            set
            {
                if (_sideLedsWidth == value) return;

                _sideLedsWidth = value;
                OnPropertyChanged(nameof(SideLedsWidth));
            }
        }

        double _sideLedsMargin = 0d;
        public double SideLedsMargin
        {
            get => _sideLedsMargin;
            set
            {
                if (_sideLedsMargin == value) return;

                _sideLedsMargin = value;
                OnPropertyChanged(nameof(SideLedsMargin));
            }
        }

        double _topBottomLedsMargin = 0d;
        public double TopBottomLedsMargin
        {
            get => _topBottomLedsMargin;
            set
            {
                if (_topBottomLedsMargin == value) return;

                _topBottomLedsMargin = value;
                OnPropertyChanged(nameof(TopBottomLedsMargin));
            }
        }

        double _topBottomLedsHeight = 5d;
        public double TopBottomLedsHeight
        {
            get => _topBottomLedsHeight;
            set
            {
                if (_topBottomLedsHeight == value) return;

                _topBottomLedsHeight = value;
                OnPropertyChanged(nameof(TopBottomLedsHeight));
            }
        }

        double _topBottomAreaSize = 100;
        public double TopBottomAreaSize
        {
            get => _topBottomAreaSize;
            set
            {
                if (_topBottomAreaSize == value) return;

                _topBottomAreaSize = value;
                OnPropertyChanged(nameof(TopBottomAreaSize));
            }
        }

        double _sideAreaSize = 100;
        public double SideAreaSize
        {
            get => _sideAreaSize;
            set
            {
                if (_sideAreaSize == value) return;

                _sideAreaSize = value;
                OnPropertyChanged(nameof(SideAreaSize));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        SpreadingDirection _spreadingDirection;
        public SpreadingDirection SpreadingDirection
        {
            get => _spreadingDirection;
            set
            {
                if (_spreadingDirection == value) return;

                _spreadingDirection = value;
                OnPropertyChanged(nameof(SpreadingDirection));
            }
        }

        AreaKind _startSide;
        public AreaKind StartSide
        {
            get => _startSide;
            set
            {
                if (_startSide == value) return;

                _startSide = value;
                OnPropertyChanged(nameof(StartSide));
            }
        }

        /// <summary>
        /// Number of positions the finished sequence is rotated by; only values above zero take
        /// effect, and they are taken modulo TotalLeds.
        /// </summary>
        int _startOffset = 0;
        public int StartOffset
        {
            get => _startOffset;
            set
            {
                if (_startOffset == value) return;

                _startOffset = value;
                OnPropertyChanged(nameof(StartOffset));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Base for area containers: a lock object for changes to the area list, and a cached target
    /// size so pixel positions are recomputed only when the size changes.
    /// </summary>
    public abstract class AreaContainerBase : IAreaContainer
    {
        public abstract IEnumerable<CaptureArea> GetAreas();

        [JsonIgnore]
        private System.Drawing.Size LastSize { get; set; }

        protected AreaContainerBase()
        {
            
        }

        object locko = new object();
        public virtual object GetLockObject() => locko;

        /// <summary>
        /// Recomputes pixel positions only when s differs from the last size, so the same size
        /// twice in a row does nothing.
        /// </summary>
        public void SetFinalSize(System.Drawing.Size s)
        {
            if (LastSize != s)
            {
                ComputeAreasCoordinates(s);
                LastSize = s;
            }
        }

        /// <summary>
        /// Builds a rectangle at the origin with the target size and lets each area compute its
        /// pixel position from it, over whatever GetAreas returns at that moment.
        /// </summary>
        private void ComputeAreasCoordinates(System.Drawing.Size s)
        {
            var rect = new System.Drawing.Rectangle(0, 0, s.Width, s.Height);
            foreach (CaptureArea area in GetAreas())
            {
                area.ComputeActualPosition(rect);
            }
        }
    }
}
