using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using TaltaZa;
using TaltaZa.Extensions;
using TaltaZa.WPF;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// Base class for containers of other <see cref="IGDashItem"/>.
    /// </summary>
    public abstract class ContainerItemBase : DrawableItem, IDrawableItemContainer, IDashComponentCollection
    {
        private IGDashItem _SelectedItem;

        /// <summary>
        /// Gets the childrens as positionnable DrawableItem and cast them
        /// </summary>
        protected IEnumerable<DrawableItem> GetPositionnableChilds()
        {
            // Layer instances are skipped even though they are DrawableItems, so callers only get
            // children that are positioned on their own.
            foreach (var item in Childrens.OfType<DrawableItem>())
            {
                if (!(item is Layer))
                {
                    yield return item;
                }
            }
        }
        [Browsable(false)]
        [JsonIgnore]
        public override bool FreezeWhenRunning => false;

        /// <summary>
        /// Gets the child items and this item
        /// </summary>
        public override IEnumerable<IGDashItem> GetAllChildItemsAndSelf()
        {
            // Pre-order walk: this container comes first, then each child's subtree in collection
            // order, so a parent always precedes its descendants.
            return Enumerable.Repeat<IGDashItem>(this, 1).Concat(Childrens.SelectMany(i => i.GetAllChildItemsAndSelf()));
        }
        /// <summary>
        /// The items under this container, at any depth, that match the predicate.
        /// </summary>
        public IEnumerable<IGDashItem> FindItems(Func<IGDashItem, bool> predicate)
        {
            return Childrens.SelectMany(i => i.GetAllChildItemsAndSelf()).Where(predicate);
        }

        /// <summary>
        /// Replaces the specified item
        /// </summary>
        /// <param name="oldItem"></param>
        /// <param name="newItem"></param>
        public void Replace(IGDashItem oldItem, IGDashItem newItem)
        {
            // Owner and Screen are set before the swap so the collection-changed handler already
            // sees the new item attached to this dashboard.
            newItem.Owner = this.Owner;
            newItem.Screen = this.Screen;
            Childrens.Replace(oldItem, newItem);
        }


        /// <summary>
        /// The items that are childs of this group.
        /// </summary>
        [Browsable(false)]
        public ObservableCollection<IGDashItem> Childrens { get; } = new ObservableCollection<IGDashItem>();

        /// <summary>
        /// Creates a new instance
        /// </summary>
        public ContainerItemBase()
        {
            // Built once over Childrens; it follows later changes to the same collection, so
            // Childrens must never be reassigned.
            this.ReversedChildrens = new ReversedObservableCollection<IGDashItem>(this.Childrens);
            this.Childrens.CollectionChanged += Childrens_CollectionChanged;
        }

        protected virtual void Childrens_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                // Only binding-capable children get their ParentItem set; other IGDashItem types
                // added here keep whatever parent they had.
                foreach (var child in e.NewItems.OfType<GDashItemBindingBase>())
                {
                    child.ParentItem = this;
                    if (Owner?.Editor?.IsEditMode == true)
                    {
                        var w = child as WidgetItem;
                        // In edit mode an added widget gets a fresh unique id, so pasting or
                        // duplicating never leaves two widgets sharing one id.
                        w?.RenewUniqueId();
                    }
                }
            }

            if (Owner?.Editor?.IsEditMode == true)
            {
                // A null argument means no single child moved, and the notification travels up
                // through the parent containers.
                this.ChildPositionChanged(null);
                this.Screen?.NotifyChildChangedChanged(new PropertyChangedEventArgs("Childrens"));
            }
        }

        /// <summary>
        /// Moves this item and all the child items by the supplied amount.
        /// </summary>
        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        public void Move(double deltaX, double deltaY)
        {
            foreach (var item in GetChildrens())
            {
                // Nested containers move their own children recursively; the container's own Left
                // and Top are never changed here.
                if (item is ContainerItemBase grp)
                {
                    grp.Move(deltaX, deltaY);
                }
                else if (item is DrawableItem drawableItem)
                {
                    drawableItem.Left += deltaX;
                    drawableItem.Top += deltaY;
                }
            }
        }

        /// <inheritdoc />
        public IEnumerable<IGDashItem> GetChildrens()
        {
            return this.Childrens;
        }

        /// <inheritdoc />
        public IEnumerable<DrawableItem> GetItems()
        {
            return this.Childrens.OfType<DrawableItem>();
        }

        /// <inheritdoc />
        public int IndexOf(DrawableItem item)
        {
            return this.Childrens.IndexOf(item);
        }

        /// <summary>
        /// Updates the bounding box of the container
        /// </summary>
        public virtual void UpdateBoundingBox()
        {
            if (Owner?.Editor?.IsEditMode == true)
            {
                // Passing this asks this container for its own parent; it finds one only among its
                // own children, so usually no parent update happens here.
                this.GetParentContainer(this)?.UpdateBoundingBox();
            }
        }

        public virtual void ChildPositionChanged(IGDashItem iGDashItem)
        {
            (ParentItem as ContainerItemBase)?.ChildPositionChanged(iGDashItem);
        }

        internal void DismissOpenedGroup()
        {
            // Closes a group opened for child selection, here and in every nested container.
            this.TemporaryUnGroup = false;
            foreach (var subCnt in Childrens.OfType<ContainerItemBase>())
            {
                subCnt.DismissOpenedGroup();
            }
        }

        /// <summary>
        /// Gets if the selection is shown for the whole group
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public bool ShowSelection => IsGrouped && !TemporaryUnGroup;

        [JsonIgnore]
        public override bool IsExpanded
        {
            get => IsExpanded0;
            set
            {                
                // Guard stops repeated PropertyChanged events when the value does not change.
                if (IsExpanded0 == value)
                {
                    return;
                }
                IsExpanded0 = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        private bool IsExpanded0;

        public override bool IsFreezed
        {
            get =>  IsFreezed0;
            set
            {
                
                if (IsFreezed0 == value)
                {
                    return;
                }
                IsFreezed0 = value;
                OnPropertyChanged(nameof(IsFreezed));
            }
        }

        private bool IsFreezed0;

        private bool i_TemporaryUnGroup;

        /// <inheritdoc cref="DrawableItem.Init(EditorModel, Dashboard, Screen, bool)"/>
        public override void Init(EditorModel source, Dashboard d, Screen s, bool editMode)
        {
            base.Init(source, d, s, editMode);

            foreach (var child in this.Childrens)
            {
                child.Init(source, d, s, editMode);
                // Outside edit mode children are only initialized and deselected; no property
                // handler is attached.
                if (!editMode)
                {
                    child.IsSelected = false;
                    continue;
                }

                if (child is INotifyPropertyChanged notifyChild)
                {
                    //must be not anonimous for remove/add
                    notifyChild.PropertyChanged -= Changed_PropertyChanged;
                    notifyChild.PropertyChanged += Changed_PropertyChanged;
                }
            }

            if (editMode)
            {
                UpdateBoundingBox();
            }
        }

        /// <summary>
        /// determines if the <see cref="Childrens"/> property should be serialized.
        /// </summary>
        /// <returns>
        /// true if the <see cref="Childrens"/> property should be serialized; false otherwise.
        /// </returns>
        public bool ShouldSerializeChildrens()
        {
            // An empty Childrens list is left out of the JSON entirely.
            return this.Childrens.Any();
        }

        [Browsable(false)]
        [JsonIgnore]
        public ReversedObservableCollection<IGDashItem> ReversedChildrens { get; }

        /// <summary>
        /// Add the item to the container
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(IGDashItem item)
        {
            // Detaches the item from its previous dashboard first, so it never ends up in two
            // containers.
            item.Owner?.Remove(item);

            if (this.Childrens.Any(i => i.Name == item.Name))
            {
                // A name clash with a sibling gets a newly generated name; only direct children
                // are checked, not nested containers.
                item.Name = Dashboard.GetNewName(item, this.Childrens, a => a.Name, item.Name);
            }

            // Needs Owner and Owner.Editor to be non-null; a container not attached to a dashboard
            // throws here.
            item.Init(Owner.Editor, Owner, Screen, Owner.Editor.IsEditMode);
            using (Owner.Editor.Commands.UndoGroup(false))
            {
                // Added through the command system inside an undo group, so the add can be undone.
                Owner.Editor.Commands.AddItem(this.Childrens, item);
            }
        }
        [JsonIgnore]
        [Browsable(false)]
        public IEnumerable<IGDashItem> SelectedItems
        {
            get { return this.Childrens.Where(i => i.IsSelected); }
        }

        /// <summary>
        /// Removes the specified item from this or a child container.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        internal Action Remove(IGDashItem item)
        {
            if (this.Childrens.Contains(item))
            {
                int idx = this.Childrens.IndexOf(item);
                this.Childrens.Remove(item);
                // The returned undo action puts the item back at its old index, for example index
                // 2 of 5 goes back to index 2.
                return () => Childrens.Insert(idx, item);
            }

            // ToList takes a snapshot, because a nested Remove may change collections while the
            // search is still running.
            foreach (var container in this.Childrens.Where(i => i is ContainerItemBase).Cast<ContainerItemBase>().ToList())
            {
                var action = container.Remove(item);
                if (action != null)
                {
                    return action;
                }
            }

            // Null means the item was not found anywhere in this subtree.
            return null;
        }
        /// <summary>
        /// Determines whether the specified <see cref="IGDashItem"/> is a child of this item or some child group.
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <returns></returns>
        internal bool IsChild(IGDashItem sourceItem)
        {
            // Direct children are checked first; the nested search still runs and returns true as
            // soon as any subcontainer holds the item.
            var found = this.Childrens.Contains(sourceItem);
            foreach (var container in this.Childrens.Where(i => i is ContainerItemBase).Cast<ContainerItemBase>())
            {
                if (container.IsChild(sourceItem))
                {
                    return true;
                }
            }
            return found;
        }

        /// <summary>
        /// Gets the selected items
        /// </summary>
        /// <returns></returns>
        public List<DrawableItem> GetSelectedItems(bool stopOnSelectedLayer)
        {
            List<DrawableItem> tmpItemsToMove = new List<DrawableItem>();
            foreach (var item in this.Childrens)
            {
                // With stopOnSelectedLayer, a selected container counts as one unit and its
                // children are not scanned.
                if ((item is ContainerItemBase && item.IsSelected) && stopOnSelectedLayer)
                {
                    tmpItemsToMove.Add(item as DrawableItem);
                }
                else if ((item as ContainerItemBase) is var containerItem && containerItem != null && (!containerItem.IsGrouped || containerItem.TemporaryUnGroup))
                {
                    tmpItemsToMove.AddRange(containerItem.GetSelectedItems(stopOnSelectedLayer));
                }
                else if (item.IsSelected)
                {
                    tmpItemsToMove.Add(item as DrawableItem);
                }
            }
            return tmpItemsToMove;
        }


        public ContainerItemBase GetParentContainer(IGDashItem item)
        {
            // Depth-first search that returns the nearest container directly holding the item, or
            // null if none holds it.
            if (Childrens.Contains(item))
            { return this; }
            //recherche dans les sous-containers
            foreach (ContainerItemBase container in this.Childrens.Where(i => i is ContainerItemBase).Cast<ContainerItemBase>().ToList())
            {
                ContainerItemBase subContainer = container.GetParentContainer(item);
                if (subContainer != null)
                {
                    return subContainer;
                }
            }
            return null;
        }

        public Collection<IGDashItem> GetParentCollection(IGDashItem item)
        {
            if (Childrens.Contains(item))
            { return Childrens; }
            foreach (ContainerItemBase container in this.Childrens.Where(i => i is ContainerItemBase).Cast<ContainerItemBase>().ToList())
            {
                Collection<IGDashItem> childrens = container.GetParentCollection(item);
                if (childrens != null)
                {
                    return childrens;
                }
            }
            return null;
        }
        [JsonIgnore]
        [Browsable(false)]
        public IGDashItem SelectedItem
        {
            get => this._SelectedItem;
            set
            {
                if (Equals(this._SelectedItem, value))
                {
                    return;
                }
                this._SelectedItem = value;
                // SelectedItemEx is derived from SelectedItem, so it is notified too.
                OnPropertyChanged(nameof(SelectedItemEx));
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Sets the child item that is currently selected.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="notify"></param>
        public bool SetSelectedItem(IGDashItem value, bool notify = true)
        {
            bool found = false;
            if (value != null)
            {
                foreach (var childContainer in this.Childrens)
                {
                    // Exactly the matching child becomes selected and every sibling is deselected;
                    // the search also goes into every nested container.
                    childContainer.IsSelected = childContainer == value;
                    found |= childContainer.IsSelected;
                    if (childContainer is ContainerItemBase subContainer)
                    {
                        bool containerFound = subContainer.SetSelectedItem(value);
                        found |= containerFound;
                    }
                }
            }
            // A group opens temporarily only when the selection lies inside it; a null value
            // closes it.
            TemporaryUnGroup = IsGrouped & found;
            // The backing field is set directly, so no PropertyChanged event is raised for
            // SelectedItem.
            this._SelectedItem = value;
            return found;
        }

        /// <summary>
        /// Setter that discards its value: old JSON containing SelectedItem still loads, and the
        /// value is never written back out.
        /// </summary>
        [JsonProperty("SelectedItem")]
        public IGDashItem SelectedItemOld { set { } }

        /// <summary>
        /// If we copy folders and files from one dashboard to another, the childrens containers need to be cleaned
        /// from the old dashboard reference before being serialized.
        /// </summary>
        internal void Clean()
        {
            foreach (var item in Childrens)
            {
                // Clearing Owner recursively drops references to the source dashboard before the
                // items are serialized into another one.
                item.Owner = null;
                if (item is ContainerItemBase container)
                {
                    container.Clean();
                }
            }
        }

        /// <summary>
        /// Gets the actual selected item that can be released, resized or manipulated. 
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        [WebIgnore]
        public IGDashItem SelectedItemEx
        {
            // When nothing is selected, the container itself is the item to manipulate.
            get => this.SelectedItem ?? this;
            set
            {
                if (Equals(SelectedItemEx, value))
                {
                    return;
                }
                this.SelectedItem = value;
                OnPropertyChanged(nameof(SelectedItemEx));
            }
        }

        /// <summary>
        /// Determines whether the items are grouped
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public virtual bool IsGrouped => true;

        /// <summary>
        /// Gets/sets if the group should be ungrouped temporarily due to child selection
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public bool TemporaryUnGroup
        {
            get => i_TemporaryUnGroup;
            set
            {
                if (i_TemporaryUnGroup == value)
                {
                    return;
                }
                i_TemporaryUnGroup = value;
                OnPropertyChanged(nameof(ShowSelection));
                OnPropertyChanged(nameof(TemporaryUnGroup));
            }
        }

        /// <summary>
        /// Clears the selection of this and all the child items.
        /// </summary>
        internal void ClearSelection()
        {
            // Field is cleared without a notification, and the selection is reset through every
            // nested container.
            this._SelectedItem = null;
            foreach (var item in Childrens)
            {
                item.IsSelected = false;
                if (item is ContainerItemBase grp)
                {
                    grp.ClearSelection();
                }
            }
        }
    }
}
