/*
 * Maps an input in the 0..1 range to an output through a natural cubic or linear spline drawn
 * through editable control points stored in percent (0..100). Any change to the point collection
 * reassigns each point's owner, recomputes the first, last and middle flags and the end-point
 * locks, marks the interpolator stale and raises a settings change. GetOutput rebuilds the
 * interpolator lazily when it is stale. Bulk edits run inside the import lock so the change
 * handler returns early. When the lock is released, the points are deduplicated, sorted, filled
 * with defaults if empty, and the handler runs once.
 */
using MathNet.Numerics.Interpolation;
using Newtonsoft.Json;
using OxyPlot;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.GenericResponseFilters
{
    public class SplineFilter : FilterBase
    {
        CurveFitting curveFitting;
        /// <summary>
        /// Interpolator built on X and Y divided by 100, so it works on the same 0..1 scale as
        /// GetOutput's input.
        /// </summary>
        IInterpolation scaler;
        /// <summary>
        /// First and last points of the ordered list from the last rebuild; GetOutput clamps its
        /// input to their X range.
        /// </summary>
        ControlPoint minX;
        ControlPoint maxX;
        /// <summary>
        /// Set by every point or fitting change and cleared only by LoadScaler.
        /// </summary>
        bool scalerObsolete = false;

        /// <summary>
        /// Runs while the import lock is still held, so the collection changes made here reach the
        /// handler while importing and it skips them.
        /// </summary>
        protected override void OnImportLockExiting()
        {
            DedupAndReorder();
            SetDefaults();
            scalerObsolete = true;
        }

        /// <summary>
        /// Runs once the lock is released: calling the handler directly applies the flags and locks
        /// that were skipped during the import.
        /// </summary>
        protected override void OnImportLockExited()
        {
            ControlPoints_CollectionChanged(null, null);
            scalerObsolete = true;
            RaiseSettingsChanged();
        }

        /// <summary>
        /// The spline filter can raise values above the range even if the inputs stay in the input range.
        /// </summary>
        [JsonIgnore]
        public virtual bool ExpectOnlyRaising { get => true; }

        protected override void Deserializing()
        {
            // Empties the constructor's default points so the deserialized points are not added
            // after them.
            ControlPoints.Clear();
        }

        protected override void Deserialized()
        {
            // Taking and releasing the lock at once runs the exiting and exited hooks, which
            // normalizes the points just read.
            using (GetImportLock()) { }
        }

        private void DedupAndReorder()
        {
            var points = ControlPoints.ToList();
            ControlPoints.Clear();
            // Keeps one point per X. OrderBy is stable, so among points sharing an X the earliest
            // in the list wins; points at X 0, 50 (Y 30), 50 (Y 10) and 100 keep the Y 30 one.
            var newPoints = points.OrderBy(i => i.X).GroupBy(i => i.X).OrderBy(i => i.Key).Select(i => i.First()).ToList();
            ControlPoints.AddAll(newPoints);
        }

        [JsonProperty]
        protected ObservableCollection<ControlPoint> ControlPoints { get; } = new ObservableCollection<ControlPoint>();
        public SplineFilter()
        {
            SetDefaults();

            ControlPoints.CollectionChanged += ControlPoints_CollectionChanged;
            ControlPoints_CollectionChanged(null, null);
        }

        void ControlPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Bulk edits would fire this for every Add, so it waits for the exited hook instead.
            if (IsDeserializing || Importing)
            {
                return;
            }

            foreach (var controlPoint in ControlPoints)
            {
                controlPoint.Filter = this;
            }

            var orderedList = ControlPoints.OrderBy(i => i.X).ToList();
            foreach (var controlPoint in orderedList)
            {
                // With a single point it is both first and last, so it is never a middle point and
                // cannot be deleted.
                controlPoint.IsFirst = controlPoint == orderedList.First();
                controlPoint.IsLast = controlPoint == orderedList.Last();
                controlPoint.IsMiddle = !controlPoint.IsFirst && !controlPoint.IsLast;
                controlPoint.CanDelete = !controlPoint.IsFirst && !controlPoint.IsLast;
            }

            if (orderedList.Count > 1)
            {
                // Unlocks every point except the ends about to be locked; with six points and both
                // ends locked, indices 1 to 4 are unlocked.
                for (int i = LockedFirstPointY is double ? 1 : 0; i < orderedList.Count - (LockedLastPointY is double ? 1 : 0); i++)
                {
                    orderedList[i].Locked = false;
                }

                if (LockedFirstPointY is double lockedFirstPointY)
                {
                    var first = orderedList.First();
                    // A locked first point is pinned to X 0 whatever X it had, and a locked last
                    // point to X 100.
                    first.X = 0;
                    first.Y = lockedFirstPointY;
                    first.Locked = true;
                }

                if (LockedLastPointY is double lockedLastPointY)
                {
                    var last = orderedList.Last();
                    last.X = 100;
                    last.Y = lockedLastPointY;
                    last.Locked = true;
                }
            }

            scalerObsolete = true;
            RaiseSettingsChanged();
        }

        public void SetControlPoints(params ControlPoint[] points)
        {
            using (GetImportLock())
            {
                ControlPoints.Clear();
                ControlPoints.AddAll(points);
            }
        }

        public CurveFitting CurveFitting
        {
            get => curveFitting;
            set
            {
                if (curveFitting == value)
                {
                    return;
                }

                curveFitting = value;
                OnCurveFittingChanged();
                OnPropertyChanged(nameof(CurveFitting));
            }
        }

        public void OnCurveFittingChanged()
        {
            scalerObsolete = true;
            // While importing, the exited hook raises the settings change instead.
            if (!Importing)
            {
                RaiseSettingsChanged();
            }
        }
        [JsonIgnore]
        public virtual int FixedPointsCount { get => -1; }

        public override void SetDefaults()
        {
            // Only fills an empty collection, so existing points are never replaced.
            if (ControlPoints.Count == 0)
            {
                if (FixedPointsCount > 1)
                {
                    for (int i = 0; i < FixedPointsCount; i++)
                    {
                        // Evenly spaced on Y = X; a count of 3 gives (0,0), (50,50) and (100,100).
                        ControlPoints.Add(new ControlPoint((double)i / (FixedPointsCount - 1) * 100, (double)i / (FixedPointsCount - 1) * 100));
                    }
                }
                else
                {
                    double minY = LockedFirstPointY ?? 0.0;
                    double maxY = LockedLastPointY ?? 100.0;
                    for (int i = 0; i < 6; i++)
                    {
                        // Six points at X 0, 20, ..., 100 with Y spread linearly from minY to
                        // maxY; with a locked first Y of 20 and no last lock, Y runs 20, 36, 52,
                        // 68, 84, 100.
                        ControlPoints.Add(new ControlPoint(i * 20, (maxY - minY) / 5 * i + minY));
                    }
                }

                if (LockedFirstPointY is double lockedFirstPointY)
                {
                    ControlPoints.First().X = 0;
                    ControlPoints.First().Y = lockedFirstPointY;
                    ControlPoints.First().Locked = true;
                }

                if (LockedLastPointY is double lockedLastPointY)
                {
                    ControlPoints.Last().X = 100;
                    ControlPoints.Last().Y = lockedLastPointY;
                    ControlPoints.Last().Locked = true;
                }
            }
        }

        [JsonIgnore]
        public virtual double? LockedFirstPointY { get => null; }

        [JsonIgnore]
        public virtual double? LockedLastPointY { get => null; }

        public ObservableCollection<ControlPoint> GetControlPoints()
        {
            return ControlPoints;
        }

        [JsonIgnore]
        public ObservableCollection<ControlPoint> ControlPointsEx => ControlPoints;
        [JsonIgnore]
        public IEnumerable<DataPoint> DataPoints => ControlPoints.Select(i => new DataPoint(i.X, i.Y));

        public void LoadScaler()
        {
            // Deduplicates by X again because the interpolators need distinct X values; with fewer
            // than two of them no new scaler is built.
            var orderedList = ControlPointsEx.OrderBy(i => i.X).GroupBy(i => i.X).Select(i => i.First()).ToList();
            if (orderedList.Count > 1)
            {
                if (this.CurveFitting == CurveFitting.Spline)
                {
                    scaler = CubicSpline.InterpolateNatural(orderedList.Select(i => i.X / 100), orderedList.Select(i => i.Y / 100));
                }
                else
                {
                    scaler = LinearSpline.Interpolate(orderedList.Select(i => i.X / 100), orderedList.Select(i => i.Y / 100));
                }

                minX = orderedList.First();
                maxX = orderedList.Last();
            }
            // Cleared even when no scaler was built, so GetOutput retries only while scaler is
            // still null.
            scalerObsolete = false;
        }

        /// <summary>
        /// The curve's value for an input in the 0..1 range, held to the X range of the first and
        /// last points; the scaler is rebuilt first when the points or the fitting changed.
        /// </summary>
        public override double GetOutput(double input)
        {
            if (scalerObsolete || scaler == null)
            {
                LoadScaler();
            }
            if (scaler == null)
            {
                // With no usable curve the input passes through unchanged.
                return input;
            }
            // Inputs beyond the end points are held at their X; with points spanning X 10 to 90,
            // an input of 0.95 is read at 0.9.
            return scaler.Interpolate(System.Math.Max(minX.X / 100, System.Math.Min(maxX.X / 100, input)));
        }

        internal void CopyFrom(SplineFilter editedFilter)
        {
            // Under the lock, the fitting change and the point replacement raise a single settings
            // change when the lock is released.
            using (GetImportLock())
            {
                this.CurveFitting = editedFilter.CurveFitting;
                ControlPoints.Clear();
                ControlPoints.AddAll(editedFilter.ControlPoints);
                DedupAndReorder();
                SetDefaults();
            }
        }

        internal void Reset()
        {
            using (GetImportLock())
            {
                ControlPoints.Clear();
                this.CurveFitting = CurveFitting.Spline;
                SetDefaults();
            }
        }

        internal void CopyToClipboard()
        {
            Clipboard.SetData(GetClipboardContentType(), this.ToJson(false));
        }

        public string GetClipboardContentType()
        {
            // Includes the runtime type name, so a paste only matches data copied from the same
            // filter type.
            return "SHSplineFilter" + this.GetType().FullName;
        }

        internal bool PasteFromClipboard()
        {
            if (Clipboard.GetData(GetClipboardContentType()) is string content)
            {
                // Deserializing runs the Deserialized hook, so the pasted points are already
                // normalized before CopyFrom copies them.
                var filter = JsonConvert.DeserializeObject<SplineFilter>(content);
                CopyFrom(filter);
                return true;
            }

            return false;
        }
    }
}
