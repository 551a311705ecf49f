/*
 * Holds four integer paddings for an element edited in a property grid and exposes them as single
 * sides, as a combined AllPaddings value that is non-null only when all four match, and as a WPF
 * Thickness. Each side's setter stores the value and raises notifications for Padding and
 * AllPaddings. It then calls a hook that clamps the side to zero or more by re-entering the same
 * setter, so a negative input ends at zero. The Padding Thickness clamps again on read. CopyFrom
 * sends each side through the editor command object.
 */
using System;
using System.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.ComponentModel;
using PropertyChanged;
using System.Windows;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.SubProperties.Shared.BorderSize
{
    [ExpandableObject]
    [AddINotifyPropertyChangedInterface]
    public class PaddingStyle : SubPropertyBindingBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the four sides. Zero is the default and is omitted from the JSON
        /// because of DefaultValueHandling.Ignore.
        /// </summary>
        private int _PaddingTop;
        private int _PaddingBottom;
        private int _PaddingLeft;
        private int _PaddingRight;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Public property automatic

        /// <summary>
        /// A null or empty array counts as all equal. Otherwise the result is true only if every
        /// element equals the first.
        /// </summary>
        public bool AllEqual<T>(params T[] values)
        {
            if (values == null || values.Length == 0)
                return true;
            
            return values.All(v => v.Equals(values[0]));
        }
        
        [JsonIgnore]
        [PropertyOrder(-1)]
        public int? AllPaddings
        {
            get
            {
                // Top stands for the shared value because all four are equal on this branch. If
                // any side differs, the result is null.
                if (AllEqual(PaddingLeft, PaddingRight, PaddingTop, PaddingBottom))
                    return PaddingTop;
                else
                    return null;
            }
            set
            {
                // Null while the sides differ matches and returns. Null while they are equal
                // writes nothing and only raises AllPaddings.
                if (AllPaddings == value) return;

                if (value.HasValue)
                {
                    Int32 _temp;
                    // Assignment runs right to left, so Bottom is set first and Left last. A
                    // negative value is clamped to zero by each side's hook.
                    this.PaddingLeft = this.PaddingRight = this.PaddingTop = this.PaddingBottom = _temp = value.Value;
                }


                OnPropertyChanged(nameof(AllPaddings));

            }
        }

        [NoBinding]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [PropertyOrder(1)]
        public int PaddingTop
        {
            get => _PaddingTop;
            set
            {
                // This guard stops redundant notifications and ends the clamp hook's re-entry once
                // the side is already non-negative.
                if (_PaddingTop == value) return;

                _PaddingTop = value;

                OnPropertyChanged(nameof(Padding));
                OnPropertyChanged(nameof(AllPaddings));
                // The hook may re-enter this setter, so when the outer call reaches the next line
                // the field may already hold 0.
                OnPaddingTopChanged();
                OnPropertyChanged(nameof(PaddingTop));
            }
        }


        #region OnPaddingTopChanged
        /// <summary>
        /// Setting PaddingTop to -5 stores -5, raises Padding and AllPaddings, then writes 0 here.
        /// The inner call stores 0, raises both again, reaches this hook with 0 (the guard stops
        /// it) and raises PaddingTop. The outer call then raises PaddingTop a second time.
        /// </summary>
        private void OnPaddingTopChanged()
        {
            this.PaddingTop = Math.Max(this.PaddingTop, 0);
        }
        #endregion

        #region OnPaddingBottomChanged
        /// <summary>
        /// Same clamp-by-re-entry as the top side, applied to the bottom.
        /// </summary>
        private void OnPaddingBottomChanged()
        {
            this.PaddingBottom = Math.Max(this.PaddingBottom, 0);
        }
        #endregion

        #region OnPaddingLeftChanged
        private void OnPaddingLeftChanged()
        {
            this.PaddingLeft = Math.Max(this.PaddingLeft, 0);
        }
        #endregion

        #region OnPaddingRightChanged
        private void OnPaddingRightChanged()
        {
            this.PaddingRight = Math.Max(this.PaddingRight, 0);
        }
        #endregion


        [NoBinding]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [PropertyOrder(2)]
        public int PaddingBottom
        {
            get => _PaddingBottom;
            set
            {
                if (_PaddingBottom == value) return;

                _PaddingBottom = value;

                OnPropertyChanged(nameof(Padding));
                OnPropertyChanged(nameof(AllPaddings));
                OnPaddingBottomChanged();
                OnPropertyChanged(nameof(PaddingBottom));
            }
        }

        [NoBinding]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [PropertyOrder(3)]
        public int PaddingLeft
        {
            get => _PaddingLeft;
            set
            {
                if (_PaddingLeft == value) return;

                _PaddingLeft = value;

                OnPropertyChanged(nameof(Padding));
                OnPropertyChanged(nameof(AllPaddings));
                OnPaddingLeftChanged();
                OnPropertyChanged(nameof(PaddingLeft));
            }
        }

        [NoBinding]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [PropertyOrder(4)]
        public int PaddingRight
        {
            get => _PaddingRight;
            set
            {
                if (_PaddingRight == value) return;

                _PaddingRight = value;

                OnPropertyChanged(nameof(Padding));
                OnPropertyChanged(nameof(AllPaddings));
                OnPaddingRightChanged();
                OnPropertyChanged(nameof(PaddingRight));
            }
        }

        /// <summary>
        /// Each side is clamped to zero again when the Thickness is built, in order left, top,
        /// right, bottom. It is hidden from the grid and not serialized.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public Thickness Padding => new Thickness(Math.Max(PaddingLeft, 0), Math.Max(PaddingTop, 0), Math.Max(PaddingRight, 0), Math.Max(PaddingBottom, 0));


        #endregion

        /// <summary>
        /// Returns fixed text rather than the side values.
        /// </summary>
        public override string ToString()
        {
            return "{Padding}";
        }

        internal void CopyFrom(PaddingStyle paddingStyle, EditorModelCommands editorModelCommands)
        {
            // Sides are passed in the order Left, Right, Bottom, Top, each with a closure that
            // casts back to int and goes through the normal setter, so the clamp hooks apply.
            editorModelCommands.ItemChangePropertyValue(o => this.PaddingLeft = (int)o, this.PaddingLeft, paddingStyle.PaddingLeft, true);
            editorModelCommands.ItemChangePropertyValue(o => this.PaddingRight = (int)o, this.PaddingRight, paddingStyle.PaddingRight, true);
            editorModelCommands.ItemChangePropertyValue(o => this.PaddingBottom = (int)o, this.PaddingBottom, paddingStyle.PaddingBottom, true);
            editorModelCommands.ItemChangePropertyValue(o => this.PaddingTop = (int)o, this.PaddingTop, paddingStyle.PaddingTop, true);
        }
    }
}
