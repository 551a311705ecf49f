/*
 * Defines an arc gauge item and a few static helpers that write images as PNG files into a local
 * temp folder. Each gauge setter stores a value only when it differs from the stored one. It then
 * raises redraw notices for itself and for the computed properties that depend on it. ValueSweep,
 * BackgroundStartAngle, BackgroundSweep and CompleteCircleSweep are worked out from the stored
 * fields on every read rather than cached. GetCurrentValueAngle gives the angle of the value arc,
 * and both background properties reuse it, so the value arc and the background arc together span
 * the oriented sweep. SetMinimum, SetMaximum and SetValue forward to the same setters, so driving
 * the gauge from outside goes through the same notices as editing it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using SimHub.Plugins.OutputPlugins.EditorControls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// An arc gauge that maps Value between SweepMinValue and SweepMaxValue onto an arc of
    /// SweepAngle degrees starting at SweepStartAngle. The rest of the sweep is drawn as
    /// background, and optionally the rest of the full circle is drawn as well. A behaviour (042)
    /// can drive its range and value instead.
    /// </summary>
    [DesignerIcon("/SimHub.Plugins;component/Resources/comp_circulargauge.png")]
	public class ArcGaugeItem : DrawableItem, IWeb, IGaugeItem
    {
        /// <summary>
        /// The properties whose change needs the item drawn again (each named as the property).
        /// </summary>
        private enum DrawnProperties { ArcThickness, BackgroundStartAngle, BackgroundSweep, CompleteCircleColor, CompleteCircleEnabled, CompleteCircleImage, CompleteCircleImageSource, CompleteCircleSweep, SweepAngle, SweepAngleCounterClockWise, SweepBackgroundColor, SweepBackgroundImage, SweepBackgroundImageSource, SweepColor, SweepImage, SweepImageSource, SweepMaxValue, SweepMinValue, SweepRangeSteps, SweepStartAngle, UseEllipse, Value, ValueSweep }


        #region Drawn properties

        private double _ArcThickness = 40d;

        private bool _UseEllipse = false;

        private double _SweepMinValue = 0d;

        private double _SweepMaxValue = 100d;

        private double _Value = 50d;

        private double _SweepStartAngle = -90d;

        private double _SweepAngle = 180d;

        private bool _SweepAngleCounterClockWise = false;

        /// <summary>
        /// 0 means a continuous sweep. A positive count splits the sweep into that many equal
        /// steps, and the value arc drops to whole steps (see GetCurrentValueAngle). Negative
        /// counts are reset to 0 by OnSweepStepsChanged.
        /// </summary>
        private double _SweepRangeSteps = 0;

        private Color _SweepBackgroundColor = Colors.DarkGray;

        private string _SweepBackgroundImage;

        private Color _SweepColor = Colors.Red;

        private string _SweepImage;

        private Color _CompleteCircleColor = Colors.LightBlue;

        private bool _CompleteCircleEnabled = false;

        private string _CompleteCircleImage;

        #endregion

        #region NOT Drawn properties

        [JsonIgnore]
        [Browsable(false)]
        public override bool ShowRefreshWarn => false;

        public override void SetDesignerDefaults()
        {
            Width = 400d;
            Height = 400d;
        }

        #endregion

        #region Bindable properties

        public override string ComponentTypeName => "Arc gauge";

        [Category("Arc gauge")]
        public double ArcThickness
        {
            get { return _ArcThickness; }
            set
            {
                if (_ArcThickness != value)
                {
                    _ArcThickness = value;
                    NotifyRedrawNeeded(DrawnProperties.ArcThickness);
                }
            }
        }

        [Category("Arc gauge")]
        public bool UseEllipse
        {
            get { return _UseEllipse; }
            set
            {
                if (_UseEllipse != value)
                {
                    _UseEllipse = value;
                    NotifyRedrawNeeded(DrawnProperties.UseEllipse);
                }
            }
        }
        /// <summary>
        /// Runs from the SweepRangeSteps setter after the new value is stored. Assigning through
        /// the property re-enters the setter only when the value was negative. The clamped 0 then
        /// needs no further change, so the recursion stops after one level.
        /// </summary>
        private void OnSweepStepsChanged()
        {
            SweepRangeSteps = Math.Max(0, SweepRangeSteps);
        }

        /// <summary>
        /// Returns no payload on any call. Its only effect is a one-time change notice for the two
        /// computed sweeps: it fires on the first call and is then suppressed by webInit, so
        /// listeners get a notice for them even if no setter has run yet.
        /// </summary>
        public object GetWebData(object previous, bool visible)
        {
            if (!webInit)
            {
                InvokePropertyChangedEx("ValueSweep");
                InvokePropertyChangedEx("CompleteCircleSweep");
                webInit = true;
            }
            return null;
        }

        /// <summary>
        /// No Web data coming in from the dash to handle
        /// </summary>
        /// <param name="data">Unused param</param>
        public void IncomingData(string data)
        {
        }
        /// <summary>
        /// False until GetWebData first runs; nothing in this class sets it back.
        /// </summary>
        private bool webInit;

        [Category("Arc gauge - Value")]
        public double SweepMinValue
        {
            get { return _SweepMinValue; }
            set
            {
                if (_SweepMinValue != value)
                {
                    _SweepMinValue = value;
                    // Min, max and value all change the value arc, and with it both the start and
                    // the length of the background arc that follows it.
                    NotifyRedrawNeeded(DrawnProperties.ValueSweep);
                    NotifyRedrawNeeded(DrawnProperties.BackgroundStartAngle);
                    NotifyRedrawNeeded(DrawnProperties.BackgroundSweep);
                    NotifyRedrawNeeded(DrawnProperties.SweepMinValue);
                }
            }
        }

        [Category("Arc gauge - Value")]
        public double SweepMaxValue
        {
            get { return _SweepMaxValue; }
            set
            {
                if (_SweepMaxValue != value)
                {
                    _SweepMaxValue = value;
                    NotifyRedrawNeeded(DrawnProperties.ValueSweep);
                    NotifyRedrawNeeded(DrawnProperties.BackgroundStartAngle);
                    NotifyRedrawNeeded(DrawnProperties.BackgroundSweep);
                    NotifyRedrawNeeded(DrawnProperties.SweepMaxValue);
                }
            }
        }

        [Category("Arc gauge - Value")]
        public double Value
        {
            get { return _Value; }
            set
            {
                if (_Value != value)
                {
                    _Value = value;
                    NotifyRedrawNeeded(DrawnProperties.ValueSweep);
                    NotifyRedrawNeeded(DrawnProperties.BackgroundStartAngle);
                    NotifyRedrawNeeded(DrawnProperties.BackgroundSweep);
                    NotifyRedrawNeeded(DrawnProperties.Value);
                }
            }
        }

        [Category("Arc gauge - Sweep range")]
        public double SweepStartAngle
        {
            get { return _SweepStartAngle; }
            set
            {
                if (_SweepStartAngle != value)
                {
                    _SweepStartAngle = value;
                    // The start angle moves where the background begins but not its length, so
                    // BackgroundSweep is not notified here.
                    NotifyRedrawNeeded(DrawnProperties.ValueSweep);
                    NotifyRedrawNeeded(DrawnProperties.BackgroundStartAngle);
                    NotifyRedrawNeeded(DrawnProperties.SweepStartAngle);
                }
            }
        }

        [Category("Arc gauge - Sweep range")]
        public double SweepAngle
        {
            get { return _SweepAngle; }
            set
            {
                if (_SweepAngle != value)
                {
                    _SweepAngle = value;
                    NotifyRedrawNeeded(DrawnProperties.ValueSweep);
                    NotifyRedrawNeeded(DrawnProperties.BackgroundStartAngle);
                    NotifyRedrawNeeded(DrawnProperties.CompleteCircleSweep);
                    NotifyRedrawNeeded(DrawnProperties.BackgroundSweep);
                    // Clamps to 0..360 after the notices above. Setting 400 re-enters this setter
                    // with 360, which runs the notices again and finds nothing left to clamp. The
                    // outer call then finishes with its own SweepAngle notice.
                    OnSweepAngleChanged();
                    NotifyRedrawNeeded(DrawnProperties.SweepAngle);
                }
            }
        }

        [Category("Arc gauge - Sweep range")]
        public bool SweepAngleCounterClockWise
        {
            get { return _SweepAngleCounterClockWise; }
            set
            {
                if (_SweepAngleCounterClockWise != value)
                {
                    _SweepAngleCounterClockWise = value;
                    NotifyRedrawNeeded(DrawnProperties.ValueSweep);
                    NotifyRedrawNeeded(DrawnProperties.BackgroundStartAngle);
                    NotifyRedrawNeeded(DrawnProperties.CompleteCircleSweep);
                    NotifyRedrawNeeded(DrawnProperties.BackgroundSweep);
                    NotifyRedrawNeeded(DrawnProperties.SweepAngleCounterClockWise);
                }
            }
        }

        [Category("Arc gauge - Sweep range")]
        public double SweepRangeSteps
        {
            get { return _SweepRangeSteps; }
            set
            {
                if (_SweepRangeSteps != value)
                {
                    _SweepRangeSteps = value;
                    NotifyRedrawNeeded(DrawnProperties.ValueSweep);
                    NotifyRedrawNeeded(DrawnProperties.BackgroundStartAngle);
                    NotifyRedrawNeeded(DrawnProperties.BackgroundSweep);
                    OnSweepStepsChanged();
                    NotifyRedrawNeeded(DrawnProperties.SweepRangeSteps);
                }
            }
        }

        /// <summary>
        /// Turns the unsigned sweep into a signed one: 180 stays 180 clockwise and becomes -180
        /// counter-clockwise. The value and background arcs take their lengths from this.
        /// </summary>
        private double GetOrientedSweep()
            => SweepAngle * (SweepAngleCounterClockWise ? -1 : 1);

        private void OnSweepAngleChanged()
        {
            SweepAngle = Math.Min(360, Math.Max(0, SweepAngle));
        }

        [Category("Arc gauge - Sweep style")]
        public Color SweepBackgroundColor
        {
            get { return _SweepBackgroundColor; }
            set
            {
                // Color is a struct, so this compares the colour values, not references.
                if (!Color.Equals(_SweepBackgroundColor, value))
                {
                    _SweepBackgroundColor = value;
                    NotifyRedrawNeeded(DrawnProperties.SweepBackgroundColor);
                }
            }
        }

        [Category("Arc gauge - Sweep style")]
        [Editor(typeof(ImageEditor), typeof(ImageEditor))]
        public string SweepBackgroundImage
        {
            get { return _SweepBackgroundImage; }
            set
            {
                if (!string.Equals(_SweepBackgroundImage, value, StringComparison.Ordinal))
                {
                    _SweepBackgroundImage = value;
                    NotifyRedrawNeeded(DrawnProperties.SweepBackgroundImageSource);
                    NotifyRedrawNeeded(DrawnProperties.SweepBackgroundImage);
                }
            }
        }

        [Category("Arc gauge - Sweep style")]
        public Color SweepColor
        {
            get { return _SweepColor; }
            set
            {
                if (!Color.Equals(_SweepColor, value))
                {
                    _SweepColor = value;
                    NotifyRedrawNeeded(DrawnProperties.SweepColor);
                }
            }
        }

        [Category("Arc gauge - Sweep style")]
        [Editor(typeof(ImageEditor), typeof(ImageEditor))]
        public string SweepImage
        {
            get { return _SweepImage; }
            set
            {
                if (!string.Equals(_SweepImage, value, StringComparison.Ordinal))
                {
                    _SweepImage = value;
                    NotifyRedrawNeeded(DrawnProperties.SweepImageSource);
                    NotifyRedrawNeeded(DrawnProperties.SweepBackgroundImageSource);
                    NotifyRedrawNeeded(DrawnProperties.CompleteCircleImageSource);
                    NotifyRedrawNeeded(DrawnProperties.SweepImage);
                }
            }
        }

        [Category("Arc gauge - Complete circle style")]
        public bool CompleteCircleEnabled
        {
            get { return _CompleteCircleEnabled; }
            set
            {
                if (_CompleteCircleEnabled != value)
                {
                    _CompleteCircleEnabled = value;
                    NotifyRedrawNeeded(DrawnProperties.CompleteCircleSweep);
                    NotifyRedrawNeeded(DrawnProperties.CompleteCircleEnabled);
                }
            }
        }

        [Category("Arc gauge - Complete circle style")]
        public Color CompleteCircleColor
        {
            get { return _CompleteCircleColor; }
            set
            {
                if (!Color.Equals(_CompleteCircleColor, value))
                {
                    _CompleteCircleColor = value;
                    NotifyRedrawNeeded(DrawnProperties.CompleteCircleColor);
                }
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public double CompleteCircleSweep
        {
            // The arc that closes the circle beyond the sweep, signed opposite to the sweep
            // direction. A clockwise sweep of 180 gives -180, and the same sweep counter-clockwise
            // gives +180. A full 360 sweep gives 0, and a disabled circle gives 0 whatever the
            // sweep.
            get
            {
                if (!CompleteCircleEnabled)
                    return 0;
                return (SweepAngle - 360) * (SweepAngleCounterClockWise ? -1 : 1);
            }
        }

        [Category("Arc gauge - Complete circle style")]
        [Editor(typeof(ImageEditor), typeof(ImageEditor))]
        public string CompleteCircleImage
        {
            get { return _CompleteCircleImage; }
            set
            {
                if (!string.Equals(_CompleteCircleImage, value, StringComparison.Ordinal))
                {
                    _CompleteCircleImage = value;
                    NotifyRedrawNeeded(DrawnProperties.CompleteCircleImageSource);
                    NotifyRedrawNeeded(DrawnProperties.CompleteCircleImage);
                }
            }
        }
        #endregion

        #region Bindable properties for web

        /// <summary>
        /// Resolved through the GetImage extension on each read, and null when GetImage returns
        /// null.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        [WebIgnore]
        public ImageSource SweepImageSource => this.GetImage(SweepImage)?.Image;

        [Browsable(false)]
        [JsonIgnore]
        [WebIgnore]
        public ImageSource SweepBackgroundImageSource => this.GetImage(SweepBackgroundImage)?.Image;

        [Browsable(false)]
        [JsonIgnore]
        [WebIgnore]
        public ImageSource CompleteCircleImageSource => this.GetImage(CompleteCircleImage)?.Image;

        #endregion

        #region Bindable properties for web UNSAVED

        [Browsable(false)]
        public double ValueSweep => GetCurrentValueAngle();

        /// <summary>
        /// The background starts where the value arc ends: with start -90 and a value arc of 90 it
        /// begins at 0.
        /// </summary>
        [Browsable(false)]
        [WebIgnore]
        public double BackgroundStartAngle => SweepStartAngle + ValueSweep;

        /// <summary>
        /// The part of the oriented sweep left after the value arc, so it has the same sign as the
        /// sweep: 180 - 90 = 90 clockwise, or -180 - (-90) = -90 counter-clockwise.
        /// </summary>
        [WebIgnore]
        [Browsable(false)]
        public double BackgroundSweep => GetOrientedSweep() - GetCurrentValueAngle();
        #endregion

        #region Display methods

        /// <summary>
        /// Returns the signed angle of the value arc. A zero-width value range or a sweep of 0 or
        /// less returns 0 early, which also keeps Map from getting an empty range and keeps the
        /// step size below from being zero.
        /// </summary>
        private double GetCurrentValueAngle()
        {
            if (SweepMinValue - SweepMaxValue == 0 || SweepAngle <= 0)
                return 0;
            var val = Value;
            // The mapped angle is divided by the step size (oriented sweep / steps), truncated
            // toward zero and multiplied back, so it drops to the last whole step in either
            // direction. If Map puts the value at 108 of 180 with 4 steps, 108/45 = 2.4 truncates
            // to 2 and the arc is 90. Counter-clockwise, -108/-45 also gives 2, so the arc is -90.
            if (SweepRangeSteps > 0)
                return Math.Truncate(val.Map(SweepMinValue, SweepMaxValue, 0, GetOrientedSweep(), true) /
                                     (GetOrientedSweep() / SweepRangeSteps)) *
                       (GetOrientedSweep() / SweepRangeSteps);
            return val.Map(SweepMinValue, SweepMaxValue, 0, GetOrientedSweep(), true);
        }

        #endregion

        /// <summary>
        /// These drive the gauge from outside; each goes through its property setter, so the
        /// equality check and the redraw notices still apply.
        /// </summary>
        public void SetMaximum(double maximum) => SweepMaxValue = maximum;

        public void SetMinimum(double minimum) => SweepMinValue = minimum;

        public void SetValue(double value) => Value = value;
    }

    /// <summary>
    /// Write images into a "temp" folder relative to the current working directory and return a
    /// "/maptemp/" path built from the file name without its .png extension.
    /// </summary>
    public static class DashImageHelpers
    {
        /// <summary>
        /// FileMode.Create replaces any existing file at filePath, and the image is written as a
        /// single-frame PNG.
        /// </summary>
        public static void SaveImageToFile(string filePath, BitmapSource image)
        {
            using (var fileStream = new FileStream(filePath, FileMode.Create))
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(fileStream);
            }
        }

        public static string SaveWebImage(ImageSource img)
        {
            // A new GUID per call gives each image its own file. The returned path drops the
            // extension, so temp/abc.png becomes /maptemp/abc.
            var fileName = Guid.NewGuid() + ".png";
            // The cast throws if img is not a BitmapSource.
            SaveImageToFile("temp/" + fileName, (BitmapSource)img);
            return "/maptemp/" + Path.GetFileNameWithoutExtension(fileName);
        }

        public static string SaveWebImage(byte[] img, string role = null)
        {
            if (img == null)
                return null;
            // A null array returns null without writing. A non-blank role is added after an
            // underscore, so role map gives <guid>_map.png and /maptemp/<guid>_map, while a blank
            // role adds nothing.
            string fileName = !string.IsNullOrWhiteSpace(role)
                ? Guid.NewGuid().ToString() + "_" + role + ".png"
                : Guid.NewGuid().ToString() + ".png";
            File.WriteAllBytes("temp/" + fileName, img);
            return "/maptemp/" + Path.GetFileNameWithoutExtension(fileName);
        }
    }
}
