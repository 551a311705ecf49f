/*
 * Maps an input in the 0–1 range through a user-edited curve whose control points are X/Y pairs in
 * percent: LoadInterpolator fits a linear or natural cubic spline to them, and GetOutput evaluates
 * it at input × 100. The first GetOutput call builds the spline, subscribes to collection changes
 * and attaches each point's Filter. From then on, point edits, additions, removals and
 * CurveFitting changes rebuild both the spline and the response curve.
 */
using CurveFitting = SimHub.Plugins.GenericResponseFilters.CurveFitting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using MathNet.Numerics.Interpolation;
using Newtonsoft.Json;
using OxyPlot;
using PropertyChanged;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Filters {
    [Serializable]
    [AddINotifyPropertyChangedInterface]
    public class SplineFilter : FilterBase {
        private ObservableCollection<ControlPoint> _controlPoints;
        private CurveFitting _curveFitting;
        private SplineResponseCurve _ResponseCurveEditor;
        private bool initDone;
        private IInterpolation scaler;

        public ObservableCollection<ControlPoint> ControlPoints {
            get { return _controlPoints; }
            set { _controlPoints = value; }
        }

        public CurveFitting CurveFitting {
            get { return _curveFitting; }
            set { _curveFitting = value; }
        }

        public void OnCurveFittingChanged() {
            LoadInterpolator();
        }

        public override void SetDefaults() {
            if (ControlPoints == null) {
                ControlPoints = new ObservableCollection<ControlPoint>();
                // MathNet's Interpolate methods sort points by X, so this list need not be in X
                // order; each point gets Filter so that moving it rebuilds the spline.
                ControlPoints.Add(new ControlPoint(5.0, 88) {
                    Filter = this
                });
                ControlPoints.Add(new ControlPoint(18, 92) {
                    Filter = this
                });
                ControlPoints.Add(new ControlPoint(38, 0) {
                    Filter = this
                });
                ControlPoints.Add(new ControlPoint(93.0, 43) {
                    Filter = this
                });
                ControlPoints.Add(new ControlPoint(100, 58) {
                    Filter = this
                });
                ControlPoints.Add(new ControlPoint(86.0, 0) {
                    Filter = this
                });
            }
        }

        [JsonIgnore]
        public ObservableCollection<ControlPoint> ControlPointsEx {
            get {
                // Filling in defaults on read keeps LoadInterpolator and GetOutput from ever
                // meeting a null collection.
                SetDefaults();
                return ControlPoints;
            }
        }

        [JsonIgnore]
        public IEnumerable<DataPoint> DataPoints {
            get { return ControlPoints.Select(i => new DataPoint(i.X, i.Y)); }
        }

        public override System.Windows.Controls.UserControl ResponseCurveEditor => _ResponseCurveEditor
            ?? (_ResponseCurveEditor = new SplineResponseCurve(this) { DataContext = this });

        public override double GetOutput(double input, bool simulation = false) {
            if (!initDone) {
                // initDone is only set after this call, so passing true would let
                // UpdateResponseCurve call GetOutput and re-enter this block without end.
                LoadInterpolator(false);
                initDone = true;
                ControlPointsEx.CollectionChanged += (s, e) => {
                    LoadInterpolator();
                    UpdateResponseCurve();
                };
                // Points restored from JSON have no Filter, so they are attached here to make
                // their coordinate edits reach this filter.
                foreach (var i in ControlPoints) {
                    i.Filter = this;
                }
            }

            // Inputs below 5% are treated as off: 0.04 gives 0, while 0.5 is looked up at X 50.
            if (input < 0.05) {
                return 0;
            }

            // No interpolator yet (fewer than two points ever loaded) also gives 0.
            if (scaler == null) {
                return 0;
            }

            // Control point X values are percents; with Linear fitting and the default points,
            // input 0.18 gives X 18 and output 92.
            return scaler.Interpolate(input * 100.0);
        }

        public void LoadInterpolator(bool updateCurve = true) {
            // With fewer than two points the previous interpolator is kept, or stays null if none
            // was ever built.
            if (ControlPointsEx.Count > 1) {
                if (CurveFitting == CurveFitting.Linear) {
                    scaler = LinearSpline.Interpolate(ControlPointsEx.Select(i => i.X),
                        ControlPointsEx.Select(i => i.Y));
                }
                else {
                    // A natural cubic spline needs distinct X values, so for each X only the first
                    // point in collection order is kept.
                    IEnumerable<ControlPoint> validControlPoints = ControlPointsEx
                        .GroupBy(i => i.X).Select(i => i.First());
                    scaler = CubicSpline.InterpolateNatural(validControlPoints.Select(i => i.X),
                        validControlPoints.Select(i => i.Y));
                }

                if (updateCurve) {
                    UpdateResponseCurve();
                }
            }
        }

        protected override System.Windows.Controls.UserControl GetEditControl() {
            return new UI.Filters.SplineFilter() {
                DataContext = this
            };
        }
    }
}
