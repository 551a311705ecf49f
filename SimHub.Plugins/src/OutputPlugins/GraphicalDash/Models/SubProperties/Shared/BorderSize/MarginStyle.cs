/*
 * Holds four integer margins for an element edited in a property grid and exposes them in three
 * forms: each side on its own, a combined AllMargins value that is non-null only when all four
 * match, and a WPF Thickness for layout. Each side's setter ignores an unchanged value, stores the
 * new one, and raises notifications for Margin and AllMargins before its own name, so anything
 * bound to the derived properties refreshes whenever a side moves. CopyFrom routes every side
 * through the editor command object instead of writing the fields directly. Margins may be
 * negative, since nothing here clamps them.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.SubProperties.Shared.BorderSize
{
    [ExpandableObject]
    [AddINotifyPropertyChangedInterface]
    public class MarginStyle : SubPropertyBindingBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the four sides. Zero is the default, and DefaultValueHandling.Ignore
        /// on the properties leaves zero sides out of the JSON.
        /// </summary>
        private int _MarginTop;
        private int _MarginBottom;
        private int _MarginLeft;
        private int _MarginRight;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers, the null-conditional call does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Public property automatic

        /// <summary>
        /// Returns true when every element equals the first, and a null or empty array counts as
        /// all equal. For example, (3, 3, 3, 3) gives true and (3, 3, 0, 3) gives false.
        /// </summary>
        public bool AllEqual<T>(params T[] values)
        {
            if (values == null || values.Length == 0)
                return true;
            
            return values.All(v => v.Equals(values[0]));
        }
        
        [JsonIgnore]
        [PropertyOrder(-1)]
        public int? AllMargins
        {
            get
            {
                // With all sides at 4 this returns 4. With Left at 2 and the rest at 4 it returns
                // null.
                if (AllEqual(MarginLeft, MarginRight, MarginTop, MarginBottom))
                    return MarginTop;
                else
                    return null;
            }
            set
            {
                // Assigning the value already reported is skipped, which covers null while the
                // sides differ. Null while the sides are equal passes this check but writes
                // nothing and only raises the AllMargins notification.
                if (AllMargins == value) return;

                if (value.HasValue)
                {
                    Int32 _temp;
                    // The chained assignment runs right to left, so MarginBottom is set first,
                    // then Top, Right and Left. Each side that actually changes raises its own
                    // notifications.
                    this.MarginLeft = this.MarginRight = this.MarginTop = this.MarginBottom = _temp = value.Value;
                }


                OnPropertyChanged(nameof(AllMargins));

            }
        }

        [NoBinding]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [PropertyOrder(1)]
        public int MarginTop
        {
            get => _MarginTop;
            set
            {
                // This equality guard stops redundant notifications. It also ends the call that
                // OnMarginTopChanged makes back into this setter.
                if (_MarginTop == value) return;

                _MarginTop = value;

                OnPropertyChanged(nameof(Margin));
                OnPropertyChanged(nameof(AllMargins));
                OnMarginTopChanged();
                OnPropertyChanged(nameof(MarginTop));
            }
        }


        #region OnMarginTopChanged
        private void OnMarginTopChanged()
        {
            // Writing the current value back meets the setter's equality guard and returns at
            // once, so this hook adds no change or notification.
            this.MarginTop = this.MarginTop;
        }
        #endregion

        #region OnMarginBottomChanged
        private void OnMarginBottomChanged()
        {
            this.MarginBottom = this.MarginBottom;
        }
        #endregion

        #region OnMarginLeftChanged
        private void OnMarginLeftChanged()
        {
            this.MarginLeft = this.MarginLeft;
        }
        #endregion

        #region OnMarginRightChanged
        private void OnMarginRightChanged()
        {
            this.MarginRight = this.MarginRight;
        }
        #endregion


        [NoBinding]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [PropertyOrder(2)]
        public int MarginBottom
        {
            get => _MarginBottom;
            set
            {
                if (_MarginBottom == value) return;

                _MarginBottom = value;

                OnPropertyChanged(nameof(Margin));
                OnPropertyChanged(nameof(AllMargins));
                OnMarginBottomChanged();
                OnPropertyChanged(nameof(MarginBottom));
            }
        }

        [NoBinding]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [PropertyOrder(3)]
        public int MarginLeft
        {
            get => _MarginLeft;
            set
            {
                if (_MarginLeft == value) return;

                _MarginLeft = value;

                OnPropertyChanged(nameof(Margin));
                OnPropertyChanged(nameof(AllMargins));
                OnMarginLeftChanged();
                OnPropertyChanged(nameof(MarginLeft));
            }
        }

        [NoBinding]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [PropertyOrder(4)]
        public int MarginRight
        {
            get => _MarginRight;
            set
            {
                if (_MarginRight == value) return;

                _MarginRight = value;

                OnPropertyChanged(nameof(Margin));
                OnPropertyChanged(nameof(AllMargins));
                OnMarginRightChanged();
                OnPropertyChanged(nameof(MarginRight));
            }
        }

        /// <summary>
        /// A new Thickness is built on every read, in WPF order left, top, right, bottom. It is
        /// hidden from the grid and not serialized because the four sides are stored instead.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public Thickness Margin => new Thickness(MarginLeft, MarginTop, MarginRight, MarginBottom);


        #endregion

        /// <summary>
        /// Returns fixed text rather than the side values.
        /// </summary>
        public override string ToString()
        {
            return "{Margin}";
        }

        internal void CopyFrom(MarginStyle marginStyle, EditorModelCommands editorModelCommands)
        {
            // Each side goes through ItemChangePropertyValue with a setter closure, this object's
            // current value and the source's value. The closure casts its argument back to int.
            // The order is Left, Right, Bottom, Top.
            editorModelCommands.ItemChangePropertyValue(o => this.MarginLeft = (int)o, this.MarginLeft, marginStyle.MarginLeft, true);
            editorModelCommands.ItemChangePropertyValue(o => this.MarginRight = (int)o, this.MarginRight, marginStyle.MarginRight, true);
            editorModelCommands.ItemChangePropertyValue(o => this.MarginBottom = (int)o, this.MarginBottom, marginStyle.MarginBottom, true);
            editorModelCommands.ItemChangePropertyValue(o => this.MarginTop = (int)o, this.MarginTop, marginStyle.MarginTop, true);
        }
    }
}
