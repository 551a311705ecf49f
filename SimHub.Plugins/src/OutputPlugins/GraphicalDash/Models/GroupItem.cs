/*
 * A group that can lay out its visible positionable children itself, using group padding and a
 * margin around each child. Children can be stacked horizontally or vertically with a start,
 * centre or end alignment, or each stretched to fill the group. Setting changes, padding or margin
 * edits, owner changes and the group's own moves all lead to UpdateChildPositions. That method
 * does nothing in Absolute mode or without an Owner. A flag makes any call that arrives while a
 * layout pass is running return at once. The stacking direction decides which cross-axis alignment
 * setting is read.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models {
    [DesignerIcon("/SimHub.Plugins;component/Resources/comp_group.png")]
    public class GroupItem : GroupBase {
        private ChildsPositioning childsPositioning;
        private ChildsAlignment childsPositioningAlignment;
        private ChildHorizontalAlignment childAlignmentHorizontal;
        private ChildVerticalAlignment childAlignmentVertical;
        /// <summary>
        /// True only during a layout pass; nested UpdateChildPositions calls return immediately
        /// while it is set.
        /// </summary>
        private bool reentrant;

        /// <summary>
        /// Hidden from the property grid, JSON and web output; it is derived from
        /// ChildsPositioning, whose setter raises its change event.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        [WebIgnore]
        public bool IsAutoAlign {
            get {
                return this.ChildsPositioning != ChildsPositioning.Absolute;
            }
        }

        [NoBinding]
        [Category("Group")]
        public ChildsPositioning ChildsPositioning {
            get {
                return childsPositioning;
            }
            // An equal value returns early, so no layout and no event. Otherwise IsAutoAlign is
            // notified first, the children are laid out again, and then the property itself is
            // notified.
            set {
                if (childsPositioning == value) {
                    return;
                }

                childsPositioning = value;
                OnPropertyChanged(nameof(IsAutoAlign));
                ChildsPositioningChanged();
                OnPropertyChanged(nameof(ChildsPositioning));
            }
        }

        [NoBinding]
        [Category("Group")]
        public ChildsAlignment ChildsPositioningAlignment {
            get {
                return childsPositioningAlignment;
            }
            set {
                if (childsPositioningAlignment == value) {
                    return;
                }

                childsPositioningAlignment = value;
                ChildsPositioningChanged();
                OnPropertyChanged(nameof(ChildsPositioningAlignment));
            }
        }

        [NoBinding]
        [Category("Group")]
        [UI.CanEditPropertyMethod(nameof(CanEditChildAlignmentHorizontal))]
        public ChildHorizontalAlignment ChildAlignmentHorizontal {
            get {
                return childAlignmentHorizontal;
            }
            set {
                if (childAlignmentHorizontal == value) {
                    return;
                }

                childAlignmentHorizontal = value;
                ChildsPositioningChanged();
                OnPropertyChanged(nameof(ChildAlignmentHorizontal));
            }
        }

        /// <summary>
        /// Named by the attribute on ChildAlignmentHorizontal; true only in Vertical mode, the only
        /// layout (VerticalChilds) that reads the horizontal alignment.
        /// </summary>
        private bool CanEditChildAlignmentHorizontal() {
            return ChildsPositioning == ChildsPositioning.Vertical;
        }

        [NoBinding]
        [Category("Group")]
        [UI.CanEditPropertyMethod(nameof(CanEditChildAlignmentVertical))]
        public ChildVerticalAlignment ChildAlignmentVertical {
            get {
                return childAlignmentVertical;
            }
            set {
                if (childAlignmentVertical == value) {
                    return;
                }

                childAlignmentVertical = value;
                ChildsPositioningChanged();
                OnPropertyChanged(nameof(ChildAlignmentVertical));
            }
        }

        /// <summary>
        /// True only in Horizontal mode, the only layout (HorizontalChilds) that reads the vertical
        /// alignment; Stretch reads neither.
        /// </summary>
        private bool CanEditChildAlignmentVertical() {
            return ChildsPositioning == ChildsPositioning.Horizontal;
        }

        /// <summary>
        /// Get-only and created with the group; the constructor subscribes to its change events, so
        /// editing any padding value re-runs the layout.
        /// </summary>
        [NoBinding]
        [Category("Group")]
        public Models.SubProperties.Shared.BorderSize.PaddingStyle GroupPadding { get; } = new Models.SubProperties.Shared.BorderSize.PaddingStyle();

        /// <summary>
        /// Applied on both sides of every child, so two neighbours are separated by MarginRight
        /// plus MarginLeft.
        /// </summary>
        [NoBinding]
        [Category("Group")]
        public Models.SubProperties.Shared.BorderSize.MarginStyle ChildsMargin { get; } = new Models.SubProperties.Shared.BorderSize.MarginStyle();

        public override string ComponentTypeName {
            get {
                return "Group";
            }
        }

        [JsonIgnore]
        public override IEnumerable<Control> ExtraTreeTipsControls {
            get {
                return new List<Control>() { new UI.ItemTipGroupAlign() { GroupItem = this } }.Concat(base.ExtraTreeTipsControls);
            }
        }

        /// <summary>
        /// Padding and margin changes pass null as the changed child, which lays out again and
        /// forwards null to the base handler.
        /// </summary>
        public GroupItem() {
            (this.GroupPadding as INotifyPropertyChanged).PropertyChanged += (s, e) => {
                this.ChildPositionChanged(null);
            };
            (this.ChildsMargin as INotifyPropertyChanged).PropertyChanged += (s, e) => {
                this.ChildPositionChanged(null);
            };
        }

        /// <summary>
        /// This group's layout runs before the base handling, so the base sees the children already
        /// moved.
        /// </summary>
        public override void ChildPositionChanged(IGDashItem iGDashItem) {
            this.UpdateChildPositions();
            base.ChildPositionChanged(iGDashItem);
        }

        /// <summary>
        /// UpdateChildPositions returns early while Owner is null, so this call lays out the
        /// children once an owner is present.
        /// </summary>
        public override void OnOwnerChanged() {
            base.OnOwnerChanged();
            this.UpdateChildPositions();
        }

        private void UpdateChildPositions() {
            if (this.Owner == null)
                return;

            // Absolute mode leaves every child where it is.
            if (!reentrant && this.ChildsPositioning != ChildsPositioning.Absolute) {
                lock (this) {
                    try {
                        reentrant = true;
                        // Only visible children take part; hidden ones keep their coordinates and
                        // take no space in the stack.
                        var childs = this.GetPositionnableChilds().Where(i => i.Visible).ToList();

                        // With no visible children nothing is changed.
                        if (childs.Any()) {
                            switch (this.ChildsPositioning) {
                                case ChildsPositioning.Absolute:
                                    break;
                                case ChildsPositioning.Vertical:
                                    this.VerticalChilds(childs);
                                    break;
                                case ChildsPositioning.Horizontal:
                                    this.HorizontalChilds(childs);
                                    break;
                                case ChildsPositioning.Stretch:
                                    StretchChilds(childs);
                                    break;
                            }
                        }
                    }
                    finally {
                        reentrant = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the layout when the group itself moves or resizes, because centred, end-aligned and
        /// stretched results depend on Width and Height.
        /// </summary>
        public override void OnPositionChanged() {
            this.UpdateChildPositions();
            base.OnPositionChanged();
        }

        /// <summary>
        /// Example: Width 200, children 40 and 60 wide, MarginLeft and MarginRight 5, PaddingLeft
        /// 10. totalWidth is 50 + 70 = 120. With LeftOrTop, left starts at 10, so the first child
        /// gets Left 15 and the second 65. With Center, left starts at (200-120)/2 = 40, giving 45
        /// and 95.
        /// </summary>
        private void HorizontalChilds(List<DrawableItem> childs) {
            var left = 0.0;
            // The total includes both margins of every child but no padding; padding only enters
            // through the LeftOrTop and RightOrBottom starting points.
            var totalWidth = childs.Sum(i => i.Width + ChildsMargin.MarginLeft + ChildsMargin.MarginRight);
            switch (this.ChildsPositioningAlignment) {
                case ChildsAlignment.LeftOrTop:
                    left = GroupPadding.PaddingLeft;
                    break;
                case ChildsAlignment.Center:
                    left = (Width - totalWidth) / 2.0;
                    break;
                case ChildsAlignment.RightOrBottom:
                    left = Width - totalWidth - GroupPadding.PaddingRight;
                    break;
            }
            foreach (var item in childs) {
                // left marks the outer margin edge of the next slot; each child sits MarginLeft
                // inside it, and left then moves past the whole slot.
                item.Left = left + ChildsMargin.MarginLeft;
                left += item.Width + ChildsMargin.MarginLeft + ChildsMargin.MarginRight;
                // Cross axis. Center uses only Height and ignores margin and padding. Stretch with
                // Height 100, vertical margins 5 and vertical paddings 10 gives Top 15 and Height
                // 70. Absolute leaves Top and Height unchanged.
                switch (ChildAlignmentVertical) {
                    case ChildVerticalAlignment.Top:
                        item.Top = ChildsMargin.MarginTop + GroupPadding.PaddingTop;
                        break;
                    case ChildVerticalAlignment.Center:
                        item.Top = Height / 2.0 - (item.Height / 2.0);
                        break;
                    case ChildVerticalAlignment.Bottom:
                        item.Top = Height - item.Height - ChildsMargin.MarginBottom - GroupPadding.PaddingBottom;
                        break;
                    case ChildVerticalAlignment.Stretch:
                        item.Top = ChildsMargin.MarginTop + GroupPadding.PaddingTop;
                        item.Height = Height - ChildsMargin.MarginBottom - GroupPadding.PaddingBottom - ChildsMargin.MarginTop - GroupPadding.PaddingTop;
                        break;
                    case ChildVerticalAlignment.Absolute:
                        break;
                }
            }
        }

        /// <summary>
        /// Example: Height 200, children 40 and 60 high, MarginTop and MarginBottom 5,
        /// PaddingBottom 10, RightOrBottom. totalHeight is 120 and top starts at 200-120-10-5 = 65.
        /// The children get Top 70 and 120, and the last slot ends at 185.
        /// </summary>
        private void VerticalChilds(List<DrawableItem> childs) {
            var top = 0.0;
            var totalHeight = childs.Sum(i => i.Height + ChildsMargin.MarginTop + ChildsMargin.MarginBottom);
            switch (this.ChildsPositioningAlignment) {
                case ChildsAlignment.LeftOrTop:
                    top = GroupPadding.PaddingTop;
                    break;
                case ChildsAlignment.Center:
                    top = (Height - totalHeight) / 2.0;
                    break;
                case ChildsAlignment.RightOrBottom:
                    top = Height - totalHeight - GroupPadding.PaddingBottom - ChildsMargin.MarginBottom;
                    break;
            }
            foreach (var item in childs) {
                item.Top = top + ChildsMargin.MarginTop;
                top += item.Height + ChildsMargin.MarginTop + ChildsMargin.MarginBottom;
                // Mirrors the cross-axis step in HorizontalChilds. Left and Right add padding and
                // margin, Center uses only Width, Stretch sets Width, and Absolute leaves Left
                // unchanged.
                switch (ChildAlignmentHorizontal) {
                    case ChildHorizontalAlignment.Left:
                        item.Left = ChildsMargin.MarginLeft + GroupPadding.PaddingLeft;
                        break;
                    case ChildHorizontalAlignment.Center:
                        item.Left = Width / 2.0 - (item.Width / 2.0);
                        break;
                    case ChildHorizontalAlignment.Right:
                        item.Left = Width - item.Width - ChildsMargin.MarginRight - GroupPadding.PaddingRight;
                        break;
                    case ChildHorizontalAlignment.Stretch:
                        item.Left = ChildsMargin.MarginLeft + GroupPadding.PaddingLeft;
                        item.Width = Width - ChildsMargin.MarginRight - GroupPadding.PaddingRight - ChildsMargin.MarginLeft - GroupPadding.PaddingLeft;
                        break;
                    case ChildHorizontalAlignment.Absolute:
                        break;
                }
            }
        }

        /// <summary>
        /// Passes the group itself as the changed item, so the base handler receives this group.
        /// </summary>
        protected void ChildsPositioningChanged() {
            this.ChildPositionChanged(this);
        }

        /// <summary>
        /// Every visible child gets the same rectangle, so they overlap. Example: Width 200,
        /// horizontal paddings 10 and margins 5 give each child Width 170 and Left 15.
        /// </summary>
        private void StretchChilds(List<DrawableItem> childs) {
            foreach (var item in childs) {
                item.Width = Width - GroupPadding.PaddingLeft - GroupPadding.PaddingRight - ChildsMargin.MarginLeft - ChildsMargin.MarginRight;
                item.Height = Height - GroupPadding.PaddingTop - GroupPadding.PaddingBottom - ChildsMargin.MarginTop - ChildsMargin.MarginBottom;
                item.Top = GroupPadding.PaddingTop + ChildsMargin.MarginTop;
                item.Left = GroupPadding.PaddingLeft + ChildsMargin.MarginLeft;
            }
        }
    }
}
