/*
 * Base model for every positioned element on a graphical dashboard. It stores position, size,
 * rotation, skew, opacity, blur, border, background and blink settings. Each setter raises change
 * notifications for the derived properties it affects, for example Left also raises CanvasLeft,
 * Right and Position. The constructor subscribes the item to its own PropertyChanged, so geometry
 * changes reach OnPositionChanged and the parent container, and every change is forwarded to the
 * screen. Per frame, UpdateBlinkingData combines Visible, the blink settings and TemporaryHidden
 * into VisibleEx, which only takes effect outside design and edit modes, while editor-time
 * background colour and name overrides keep the first value so they can be restored.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using System.Windows.Media;
using System.Windows;
using System.Windows.Ink;
using GameReaderCommon;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using System.Windows.Media.Effects;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.SubProperties.Shared.BorderSize;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.SubProperties.Shared;
using SimHub.Plugins.OutputPlugins.EditorControls;
using System.Linq.Expressions;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using log4net;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using static SimHub.Plugins.OutputPlugins.GraphicalDash.Models.DrawableItem;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    [CategoryOrder("Name", 0)]
    [CategoryOrder("General", 1)]
    [CategoryOrder("Border", 2)]
    [CategoryOrder("Effects", 3)]    
    public abstract class DrawableItem : GDashItemBindingBase
    {
        #region Attributes
        /// <summary>
        /// Stored size; the Height and Width getters may replace it with a size a subclass
        /// requests.
        /// </summary>
        private double _Height = 100D;
        private double _Width = 100D;
        private Color _BackgroundColor = Colors.Transparent;
        /// <summary>
        /// Runtime visibility computed by UpdateBlinkingData; it starts false, so outside design
        /// and edit modes the item stays hidden until the first frame update sets it.
        /// </summary>
        private bool visibleEx = false;
        private BorderStyle _BorderStyle = new BorderStyle();
        /// <summary>
        /// Colour saved by the first SetBackgroundColor call in edit mode; null means there is
        /// nothing to restore.
        /// </summary>
        private Color? _OriginalBackgroundColor;
        private double _Left = 10D;
        /// <summary>
        /// Held as a percentage with a default of 100; OpacityEx converts it to the 0–1 scale used
        /// for rendering.
        /// </summary>
        private double _Opacity = 100;
        private double _Rotation;
        private double _Top = 10D;
        private bool _Visible = true;
        private double _BlurRadius;
        /// <summary>
        /// Length in milliseconds of each on and each off phase of the blink, so a full cycle lasts
        /// twice this value.
        /// </summary>
        private double _BlinkDelay = 250;
        private bool _BlinkPhasisInverted;
        private bool _BlinkEnabled;
        private double _SkewAngleX;
        private double _SkewAngleY;
        private bool _TemporaryHidden;
        #endregion

        #region Base
        /// <summary>
        /// Subscribing to its own notifications routes every property change, including those
        /// raised by subclasses, through Changed_PropertyChanged.
        /// </summary>
        public DrawableItem() : base()
        {
            (this as INotifyPropertyChanged).PropertyChanged += Changed_PropertyChanged;
        }
        #endregion

        #region WebExtra

        /// <summary>
        /// Defaults to Left; subclasses may override it to report a different drawing origin, and
        /// the Left setter raises its notification.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        [WebIgnore]
        public virtual double CanvasLeft
        {
            get
            {
                return Left;
            }
        }


        [JsonIgnore]
        [Browsable(false)]
        [WebIgnore]
        public virtual double CanvasTop
        {
            get
            {
                return Top;
            }
        }

        [WebIgnore]
        [JsonIgnore]
        [Browsable(false)]
        public virtual double Right
        {
            get
            {
                return Left + Width;
            }
        }

        [JsonIgnore]
        [Browsable(false)]
        public virtual bool ShowCoordinates
        {
            get
            {
                return true;
            }
        }

        [WebIgnore]
        [JsonIgnore]
        [Browsable(false)]
        public virtual double Bottom
        {
            get
            {
                return Top + Height;
            }
        }

        [JsonIgnore]
        [Browsable(false)]
        [WebIgnore]
        public virtual string ExtraAdornerData
        {
            get
            {
                return null;
            }
        }

        [JsonIgnore]
        [Browsable(false)]
        public virtual string Icon
        {
            get 
            {
                // Reads the DesignerIcon attribute of the runtime type, so each subclass can
                // supply its own icon.
                var returnValue = GetType().GetCustomAttributes<DesignerIconAttribute>().FirstOrDefault()?.Icon;
                if (returnValue == null)
                {
                    // Retries the lookup with inherited attributes included before giving up.
                    returnValue = GetType().GetCustomAttributes<DesignerIconAttribute>(true).FirstOrDefault()?.Icon;
                }

                // The border icon is the fallback when no DesignerIcon attribute is found.
                returnValue ??= @"/SimHub.Plugins;component/Resources/comp_border.png";

                return returnValue;                
            }
        }
        #endregion

        #region Effects
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [Category("Effects")]
        public virtual double Rotation
        {
            get
            {
                return _Rotation;
            }
            set
            {
                if (_Rotation == value)
                {
                    return;
                }
                _Rotation = value;                
                // UseRotation is raised by name so that anything bound to it re-reads after the
                // angle changes.
                RaisePropertyChanged("UseRotation");                
                RaisePropertyChanged(nameof(Rotation));
            }
        }
        #endregion

        #region JsonIgnore
        [Browsable(false)]
        [JsonIgnore]
        public bool IsSelectedEx
        {
            get
            {
                return IsSelected;
            }
            set
            {
                if (IsSelectedEx == value)
                {
                    return;
                }
                IsSelected = value;                
                RaisePropertyChanged(nameof(IsSelectedEx));
            }
        }

        [JsonIgnore]
        [Browsable(false)]
        public virtual bool CanResize => true;
        #endregion

        /// <summary>
        /// Hook for subclasses, empty in the base. For Left and Top it runs twice per change: once
        /// directly in the setter and again when Changed_PropertyChanged sees the notification.
        /// </summary>
        public virtual void OnPositionChanged()
        {
        }

        /// <summary>
        /// Handles every PropertyChanged of this item. Position, size and visibility changes also
        /// run the position hook and notify the parent container.
        /// </summary>
        public void Changed_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Top):
                case nameof(Left):
                case nameof(Width):
                case nameof(Height):
                case nameof(Visible):
                    OnPositionChanged();
                    (ParentItem as ContainerItemBase)?.ChildPositionChanged(this);
                    break;
            }
            // Every property change, geometric or not, is passed to the screen when one is set.
            Screen?.NotifyChildChangedChanged(e);
        }

        /// <summary>
        /// Returns the axis-aligned box enclosing the item on the canvas, taking rotation about its
        /// centre into account.
        /// </summary>
        public virtual Rect GetBounds()
        {
            // Negative sizes are clamped to zero through the setters, so calling this can change
            // the item and raise Width and Height notifications.
            Width = Math.Max(Width, 0);
            Height = Math.Max(Height, 0);

            // Each corner is rotated about the centre. Example: a 100×100 item at (10,10) rotated
            // 45° has centre (60,60); corner (10,10) moves to about (60,-10.7), and the resulting
            // box spans about (-10.7,-10.7) to (130.7,130.7).
            if (Rotation != 0)
            {
                var p1 = Project(Left + (Width / 2), Top + (Height / 2), Left, Top, Rotation);
                var p2 = Project(Left + (Width / 2), Top + (Height / 2), Left + Width, Top, Rotation);
                var p3 = Project(Left + (Width / 2), Top + (Height / 2), Left, Top + Height, Rotation);
                var p4 = Project(Left + (Width / 2), Top + (Height / 2), Left + Width, Top + Height, Rotation);

                // A Rect built from two points spans them in either order; the two Union calls
                // then grow it to include the remaining corners.
                var bounds = new Rect(p1, p2);
                bounds.Union(p3);
                bounds.Union(p4);

                return bounds;
            }

            try { 
                return new Rect(Left, Top, Width, Height);
                } catch {
                    throw;
                }
        }

        /// <summary>
        /// Rotates (x, y) about (cx, cy) with the standard 2D rotation matrix. Because the WPF y
        /// axis points down, positive angles turn clockwise on screen.
        /// </summary>
        private static Point Project(double cx, double cy, double x, double y, double rotation)
        {
            // Converts degrees to radians, e.g. 90 becomes π/2.
            var angle = Math.PI * rotation / 180;

            var dx = (x - cx);
            var dy = (y - cy);

            var rx = (dx * Math.Cos(angle)) - (dy * Math.Sin(angle));
            var ry = (dx * Math.Sin(angle)) + (dy * Math.Cos(angle));

            x = rx + cx;
            y = ry + cy;

            return new Point(x, y);
        }

        /// <summary>
        /// Runs the action immediately on the calling thread; no dispatcher queue is involved.
        /// </summary>
        protected void Dispatch(Action a)
        {
            a.Invoke();
        }

        [Category("General")]
        public virtual Color BackgroundColor
        {
            get
            {
                return _BackgroundColor;
            }
            set
            {
                if (_BackgroundColor == value)
                {
                    return;
                }
                _BackgroundColor = value;
                RaisePropertyChanged(nameof(BackgroundColor));
            }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [Category("Effects")]
        public virtual double BlurRadius
        {
            get
            {
                return _BlurRadius;
            }
            set
            {
                if (_BlurRadius == value)
                {
                    return;
                }
                _BlurRadius = value;
                
                RaisePropertyChanged(nameof(EnableBlur));
                RaisePropertyChanged(nameof(BlurRadius));
            }
        }

        /// <summary>
        /// True only for a positive radius; the BlurRadius setter raises this so a blur effect
        /// turns on and off with the value.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public bool EnableBlur => BlurRadius > 0;
        
        [Category("General")]
        public virtual BorderStyle BorderStyle
        {
            get
            {
                return _BorderStyle;
            }
            set
            {
                if (Equals(_BorderStyle, value))
                {
                    return;
                }
                _BorderStyle = value;
                RaisePropertyChanged(nameof(BorderStyle));
            }
        }

        /// <summary>
        /// Newtonsoft calls this to decide whether to write BorderStyle. It is omitted when there
        /// are no borders, no corner radius, and the style reports neither a colour nor bindings to
        /// save.
        /// </summary>
        public bool ShouldSerializeBorderStyle()
        {
            if ((BorderStyle.AllBorders == 0) && (BorderStyle.AllCornerRadius == 0) && (!BorderStyle.ShouldSerializeBorderColor()) && (!BorderStyle.ShouldSerializeBindings()))
            {
                return false;
            }
            return true;
        }

        [PropertyOrder(4)]
        [Category("General")]
        public virtual double Height
        {
            get
            {
                // While serializing, the request is skipped so the stored size is saved. Otherwise
                // a positive request from a subclass wins and is cached into _Height without a
                // notification, so the last requested size remains once the request drops back to
                // -1.
                var requestedHeight = IsSerializing ? -1 : GetRequestedHeight();
                if (requestedHeight > 0)
                {
                    _Height = requestedHeight;
                    return requestedHeight;
                }

                return _Height;
            }
            set
            {
                if (_Height == value)
                {
                    return;
                }
                _Height = value;
                // Bottom is Top + Height, so it changes with the height.
                RaisePropertyChanged(nameof(Bottom));
                RaisePropertyChanged(nameof(Height));
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public bool IsDesignMode
        {
            get
            {
                // False when the item has no owner.
                return Owner?.Editor.IsDesignMode ?? false;
            } 
        }

        [Browsable(false)]
        [JsonIgnore]
        public bool IsEditMode
        {
            get
            {                
                return Owner?.Editor.IsEditMode ?? false;
            }
        }

        [PropertyOrder(2)]
        [Category("General")]
        public virtual double Left
        {
            get
            {
                return _Left;
            }
            set
            {
                if (_Left == value)
                {
                    return;
                }
                _Left = value;
                // Right and CanvasLeft depend on Left, and Position is rebuilt from it, so each is
                // re-raised before Left itself.
                RaisePropertyChanged(nameof(CanvasLeft));
                RaisePropertyChanged(nameof(Right));
                OnPositionChanged();
                RaisePropertyChanged(nameof(Position));
                RaisePropertyChanged(nameof(Left));
            }
        }

        [Category("Effects")]
        public virtual double Opacity
        {
            get
            {
                return _Opacity;
            }
            set
            {
                if (_Opacity == value)
                {
                    return;
                }
                _Opacity = value;
                RaisePropertyChanged(nameof(OpacityEx));
                RaisePropertyChanged(nameof(Opacity));
            }
        }


        [Category("Effects")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public virtual double SkewAngleX
        {
            get
            {
                return _SkewAngleX;
            }
            set
            {
                if (_SkewAngleX == value)
                {
                    return;
                }
                _SkewAngleX = value;                
                RaisePropertyChanged(nameof(RenderTransform));
                RaisePropertyChanged(nameof(SkewAngleX));
            }
        }


        [Category("Effects")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public virtual double SkewAngleY
        {
            get
            {
                return _SkewAngleY;
            }
            set
            {
                if (_SkewAngleY == value)
                {
                    return;
                }
                _SkewAngleY = value;                
                RaisePropertyChanged(nameof(RenderTransform));
                RaisePropertyChanged(nameof(SkewAngleY));
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public Transform RenderTransform
        {
            get
            {
                // Null when both angles are zero, so no transform is applied. Otherwise each read
                // builds a new SkewTransform and freezes it, which makes it read-only and usable
                // from other threads.
                if (SkewAngleX != 0 || SkewAngleY != 0)
                {
                    var transform = new SkewTransform(SkewAngleX, SkewAngleY);
                    transform.Freeze();
                    return transform;
                }
                return null;
            }
        }
        
            
        [JsonIgnore]
        [Browsable(false)]
        [Category("Effects")]
        [WebIgnore]
        public double OpacityEx
        {
            get
            {
                // For example, Opacity 75 gives 0.75.
                return Opacity/100.0;
            }
        }

        [JsonIgnore]
        [Browsable(false)]
        [WebIgnore]
        public Thickness Position => new Thickness(Left, Top, 0, 0);

        [PropertyOrder(1)]
        [Category("General")]
        public virtual double Top
        {
            get
            {
                return _Top;
            }
            set
            {
                if (_Top == value)
                {
                    return;
                }
                _Top = value;
                RaisePropertyChanged(nameof(CanvasTop));
                RaisePropertyChanged(nameof(Bottom));
                OnPositionChanged();
                RaisePropertyChanged(nameof(Position));
                RaisePropertyChanged(nameof(Top));
            }
        }

        [WebIgnore]
        [Category("General")]
        public virtual bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                if (_Visible == value)
                {
                    return;
                }
                _Visible = value;
                // Raised because in design or edit mode VisibleEx returns Visible directly, so
                // bindings must update at once.
                RaisePropertyChanged(nameof(VisibleEx));
                RaisePropertyChanged(nameof(Visible));
            }
        }

        [Category("Effects")]
        public virtual double BlinkDelay
        {
            get
            {
                return _BlinkDelay;
            }
            set
            {
                if (_BlinkDelay == value)
                {
                    return;
                }
                _BlinkDelay = value;
                RaisePropertyChanged(nameof(BlinkDelay));
            }
        }

        [Category("Effects")]
        public virtual bool BlinkPhasisInverted
        {
            get
            {
                return _BlinkPhasisInverted;
            }
            set
            {
                if (_BlinkPhasisInverted == value)
                {
                    return;
                }
                _BlinkPhasisInverted = value;
                RaisePropertyChanged(nameof(BlinkPhasisInverted));                
            }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [Category("Effects")]
        public virtual bool BlinkEnabled
        {
            get
            {
                return _BlinkEnabled;
            }
            set
            {
                if (_BlinkEnabled == value)
                {
                    return;
                }
                _BlinkEnabled = value;
                RaisePropertyChanged(nameof(BlinkEnabled));
            }
        }

        /// <summary>
        /// When true, UpdateBlinkingData forces VisibleEx to false on the next update, regardless
        /// of Visible and the blink settings.
        /// </summary>
        protected bool TemporaryHidden
        {
            get
            {
                return _TemporaryHidden;
            }
            set
            {
                if (_TemporaryHidden == value)
                {
                    return;
                }
                _TemporaryHidden = value;
                RaisePropertyChanged(nameof(TemporaryHidden));
            }
        }


        /// <summary>
        /// Locked in the editor: frozen itself or inside a frozen container; setting it freezes the item itself.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public bool IsFreezedEx
        {
            get => IsFreezed || (ParentItem as DrawableItem)?.IsFreezedEx == true;
            set => IsFreezed = value;
        }

        [Browsable(false)]
        [JsonIgnore]
        public virtual bool VisibleEx
        {
            get
            {                
                // In design or edit mode the item follows Visible and ignores blinking. At
                // runtime, or without an owner, it shows the value computed by UpdateBlinkingData.
                if (Owner != null)
                { 
                    if (Owner.Editor.IsDesignMode || Owner.Editor.IsEditMode)
                    {
                        return Visible;
                    }
                }                    
                return visibleEx;
            }
            set
            {
                if (visibleEx == value)
                {
                    return;
                }
                visibleEx = value;                
                RaisePropertyChanged(nameof(VisibleEx));
            }
        }

        public override void UpdateBlinkingData(GameReaderCommon.GameData data)
        {
            var newVisibleExValue = false;
            if (Visible && BlinkEnabled && BlinkDelay > 0)
            {
                // The frame's time of day modulo one full cycle decides the phase. With BlinkDelay
                // 250 the cycle is 500 ms: 1,234,600 ms gives 100 (shown), while 1,234,800 gives
                // 300 (hidden).
                var displayValue = data.FrameTime.TimeOfDay.TotalMilliseconds % (BlinkDelay *2) < BlinkDelay;
                if (BlinkPhasisInverted)
                {
                    displayValue = !displayValue;
                }

                newVisibleExValue = displayValue;
            }               
            else
            {
                // Without blinking, or with a delay of zero or less, runtime visibility simply
                // follows Visible.
                newVisibleExValue = Visible;
            }

            if (TemporaryHidden)
            {
                newVisibleExValue = false;
            }
            // Compares with the field rather than the property, because the getter returns Visible
            // in design or edit mode; the setter then runs only on a real change.
            if (newVisibleExValue != visibleEx)
            {
                VisibleEx = newVisibleExValue;
            }
        }      

        [PropertyOrder(3)]
        [Category("General")]
        public virtual double Width
        {
            get
            {
                // Same rule as Height: a positive request from a subclass overrides and is cached
                // into _Width, except while serializing.
                var requestedWidth = IsSerializing ? -1 : GetRequestedWidth();
                if(requestedWidth>0)
                {
                    _Width = requestedWidth;
                    return requestedWidth;
                }

                return _Width;
            }
            set
            {
                if (_Width == value)
                {
                    return;
                }
                _Width = value;
                RaisePropertyChanged(nameof(Right));
                RaisePropertyChanged(nameof(Width));
            }
        }
        /// <summary>
        /// Subclasses return a positive size to override the stored one; -1, or any value of zero
        /// or less, means no request.
        /// </summary>
        public virtual double GetRequestedHeight()
        {
            return -1;
        }

        public virtual double GetRequestedWidth()
        {
            return -1;
        }

        [Browsable(false)]
        [JsonIgnore]
        public virtual string HelpPath { get; }


        [Browsable(false)]
        public Color? OriginalBackgroundColor
        {
            get
            {
                return _OriginalBackgroundColor;
            }
            set
            {
                if (Nullable.Equals(_OriginalBackgroundColor, value))
                {
                    return;
                }
                _OriginalBackgroundColor = value;
                RaisePropertyChanged(nameof(OriginalBackgroundColor));
            }
        }

        public void SetBackgroundColor(Color color)
        {
            // Only in edit mode is the current colour saved, and only if none is saved yet, so
            // repeated calls keep the very first colour for RestoreOriginalEditorValues.
            if (Owner?.Editor?.IsEditMode ?? false)
            {
                if (!OriginalBackgroundColor.HasValue)
                {
                    OriginalBackgroundColor = BackgroundColor;
                }
            }
            BackgroundColor = color;
        }

        public override void RestoreOriginalEditorValues()
        {
            base.RestoreOriginalEditorValues();
            // Puts back the colour saved by SetBackgroundColor and clears it, so a later edit
            // session saves afresh.
            if (OriginalBackgroundColor != null)
            {
                BackgroundColor = OriginalBackgroundColor.Value;
                OriginalBackgroundColor = null;
            }
        }

        private DashControlBehaviorBase _behavior;
        private string originalName;

        /// <summary>
        /// Picked in Dash studio's behaviour editor for an item that is an IDashControl (a text, an arc gauge);
        /// saved with its type, and bound to this item when set.
        /// </summary>
        [Browsable(false), JsonProperty(TypeNameHandling = TypeNameHandling.Auto, NullValueHandling = NullValueHandling.Ignore)]
        public DashControlBehaviorBase Behavior
        {
            get => _behavior;
            set
            {
                _behavior = value;
                // The as cast passes null to Initialize when this item's type does not implement
                // IDashControl.
                _behavior?.Initialize(this as IDashControl);
                // Raised on every assignment, including when the same behaviour is set again or
                // the behaviour is cleared.
                NotifyDashControlBehaviorDefinitionChanged();
            }
        }

        public event EventHandler BehaviorDefinitionChanged;

        /// <summary>
        /// False when no behaviour is set; otherwise checks whether the behaviour lists this
        /// property name among those it controls.
        /// </summary>
        public bool GetIsBehaviorControlled(string propertyName) => Behavior?.GetControlledProperties().Contains(propertyName) ?? false;

        public void NotifyDashControlBehaviorDefinitionChanged() => BehaviorDefinitionChanged?.Invoke(this, EventArgs.Empty);

        public void SetName(string name)
        {
            // The ?? operator keeps the name from before the first SetName, so repeated calls
            // still restore the first name.
            originalName = originalName ?? Name;
            Name = name;
        }

        public void RestoreOriginalName()
        {
            // Falls back to the current name when nothing was saved, then clears the saved name so
            // a later SetName saves again.
            Name = originalName ?? Name;
            originalName = null;
        }
    }
}
