/*
 * One repeated copy of a layer's items. It keeps its own child list and takes its name and parent
 * from a LayerRepeatContext. Its margin shifts it in proportion to its repeat index. Setters skip
 * equal values and raise change events, and a new context also notifies the derived Name and
 * ParentItem. It supports reading, index lookup, replacement and widget removal, but throws for
 * adding items or selecting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public class LayerRepeatedCollection : IDashComponentCollection, IDrawableItemContainer, INotifyPropertyChanged
    {
        private Thickness _Margin;
        private ObservableCollection<IGDashItem> _Childrens;
        private LayerRepeatContext _Context;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Needs Context set. Example: RepeatLeftOffset 30, RepeatTopOffset 8, RepeatIndex 2 gives
        /// a margin of left 60 and top 16; index 0 stays at the origin.
        /// </summary>
        public void UpdateMargin(Layer source)
        {
            this.Margin = new Thickness(source.RepeatLeftOffset * this.Context.RepeatIndex, source.RepeatTopOffset * this.Context.RepeatIndex, 0, 0);
        }

        /// <summary>
        /// Example: a layer named "Gauge" at index 3 gives "Gauge_Repeat_3".
        /// </summary>
        public string Name { get { return $"{this.Context.RepeatedLayer.Name}_Repeat_{this.Context.RepeatIndex}"; } }
        public IDrawableItemContainer ParentItem { get { return this.Context.RepeatedLayer; } }

        public Thickness Margin {
            get => _Margin;
            set {
                if (_Margin == value) return;
                _Margin = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<IGDashItem> Childrens {
            get => _Childrens;
            set {
                // ObservableCollection uses reference equality here, so assigning a different
                // collection with the same contents still raises the change.
                if (Equals(_Childrens, value)) return;
                _Childrens = value;
                OnPropertyChanged();
            }
        }

        public LayerRepeatContext Context {
            get => _Context;
            set {
                // Name and ParentItem are computed from Context, so their bindings are told to
                // refresh as well.
                if (Equals(_Context, value)) return;
                _Context = value;
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(ParentItem));
                OnPropertyChanged(nameof(Context));
            }
        }

        public IEnumerable<IGDashItem> GetChildrens() {
            return this.Childrens;
        }

        public void Replace(IGDashItem oldItem, IGDashItem newItem) {
            // The new item takes the old item's Owner and Screen before the swap, so it is
            // attached the same way.
            newItem.Owner = oldItem.Owner;
            newItem.Screen = oldItem.Screen;
            Childrens.Replace(oldItem, newItem);
        }

        internal void RemoveWidgets() {
            // Loops over a snapshot because top-level widgets are removed from Childrens inside
            // the loop. Nested widgets are gathered into a list before container.Remove is called.
            foreach (var item in this.Childrens.ToList()) {
                if (item is WidgetItem) {
                    this.Childrens.Remove(item);
                }

                if (item is ContainerItemBase container) {
                    foreach (var childwidget in container.FindItems(i => i is WidgetItem).OfType<WidgetItem>().ToList()) {
                        container.Remove(childwidget);
                    }
                }
            }
        }

        public List<DrawableItem> GetSelectedItems(bool stopOnSelectedLayer) {
            throw new NotSupportedException();
        }

        public IEnumerable<DrawableItem> GetItems() {
            return Childrens.OfType<DrawableItem>();
        }

        public int IndexOf(DrawableItem item) {
            // Gives -1 when the item is not in Childrens.
            return Childrens.IndexOf(item);
        }

        public void AddItem(IGDashItem item) {
            throw new NotSupportedException();
        }
    }
}
