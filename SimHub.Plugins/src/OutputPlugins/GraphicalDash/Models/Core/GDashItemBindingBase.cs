using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using GameReaderCommon;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// Base of every dashboard item: its name and place in the dashboard (Owner, Screen, ParentItem),
    /// its bindings (formulas computed on each data update) and the editor state.
    /// </summary>
    public abstract class GDashItemBindingBase : BindingBase, IGDashItem
    {
        private string name;
        private bool isSelected;
        private bool isFreezed;

        [Category("Name")]
        [NoBinding]
        public virtual string Name
        {
            get => name;
            set
            {
                if (name == value)
                    return;
                name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        [JsonIgnore, Browsable(false)]
        public abstract string ComponentTypeName { get; }

        private Dashboard owner;

        [JsonIgnore, Browsable(false), WebIgnore]
        public override Dashboard Owner
        {
            get => owner;
            set
            {
                if (owner == value)
                    return;
                owner = value;
                OnOwnerChanged();
            }
        }

        /// <summary>
        /// Called when the item is tied to another dashboard.
        /// </summary>
        public virtual void OnOwnerChanged()
        {
        }

        [JsonIgnore, Browsable(false)]
        public virtual string Description => Name ?? ComponentTypeName;

        [JsonIgnore, Browsable(false), WebIgnore]
        public IDrawableItemContainer ParentItem { get; set; }

        [JsonIgnore, Browsable(false), WebIgnore]
        public Screen Screen { get; set; }

        [JsonIgnore, Browsable(false), WebIgnore]
        public List<int> RepetitionStack => RepeatContext?.RepetitionStack ?? (ParentItem as IGDashItem)?.RepetitionStack ?? new List<int>();

        [JsonIgnore, Browsable(false), WebIgnore]
        public FrameworkElement Container { get; set; }

        [JsonIgnore, Browsable(false), WebIgnore]
        public virtual FrameworkElement ExtraEditControl => null;

        /// <summary>
        /// The tips the editor's item tree shows beside the item (none by default).
        /// </summary>
        [JsonIgnore, Browsable(false), WebIgnore]
        public virtual System.Collections.Generic.IEnumerable<System.Windows.Controls.Control> ExtraTreeTipsControls => System.Linq.Enumerable.Empty<System.Windows.Controls.Control>();

        [JsonIgnore, Browsable(false)]
        public virtual bool IsExpanded { get; set; }

        [JsonIgnore, Browsable(false)]
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        [Browsable(false), NoBinding]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public virtual bool IsFreezed
        {
            get => isFreezed;
            set
            {
                if (isFreezed == value)
                    return;
                isFreezed = value;
                RaisePropertyChanged(nameof(IsFreezed));
            }
        }

        /// <summary>
        /// Items frozen in the editor stay frozen while the dashboard runs, unless overridden.
        /// </summary>
        [JsonIgnore, Browsable(false)]
        public virtual bool FreezeWhenRunning => true;

        [JsonIgnore, Browsable(false)]
        public virtual bool CanOpen => false;

        /// <summary>
        /// Whether the editor warns that the item is costly to refresh.
        /// </summary>
        [JsonIgnore, Browsable(false)]
        public virtual bool ShowRefreshWarn => false;

        /// <summary>
        /// The item's id in the web dashboards, unique per repetition of the item.
        /// </summary>
        [JsonIgnore, Browsable(false)]
        public string FinalWebID => "i" + Sid + string.Concat(RepetitionStack.Select(i => "_" + i));

        [Browsable(false), NoBinding]
        public int Sid { get; set; }

        /// <summary>
        /// True while the dashboard is being written to its file.
        /// </summary>
        [JsonIgnore, Browsable(false), WebIgnore]
        public bool IsSerializing => Owner?.IsSerializing == true;

        /// <summary>
        /// Ties the item (and its children) to its dashboard and screen after loading.
        /// </summary>
        public virtual void Init(EditorModel source, Dashboard d, Screen s, bool editMode)
        {
            Owner = d;
            Screen = s;
            foreach (var child in (this as IDashComponentCollection)?.GetChildrens() ?? Enumerable.Empty<IGDashItem>())
            {
                if (child is GDashItemBindingBase b)
                    b.ParentItem = this as IDrawableItemContainer;
                child.Init(source, d, s, editMode);
            }
        }

        public virtual IEnumerable<IGDashItem> GetAllChildItemsAndSelf()
        {
            yield return this;
        }

        public virtual void SetDesignerDefaults()
        {
        }

        public virtual bool RenderFrame(DateTime frameTime)
        {
            return false;
        }

        /// <summary>
        /// Computes the item's bindings from the current data, then runs postAction on it.
        /// </summary>
        public virtual void UpdateData(GameData data, Action<IBindable> postAction)
        {
            ComputeBindings();
            postAction?.Invoke(this);
        }

        public virtual void UpdatePostBindingData(GameData data, Action<IBindable> postAction, List<string> screenNames)
        {
            postAction?.Invoke(this);
        }

        public virtual void UpdateBlinkingData(GameData data)
        {
        }

        /// <summary>
        /// Computes only the visibility binding (used before the item's full update, to skip hidden items).
        /// </summary>
        public virtual void UpdateVisibilityData(GameData data)
        {
            var engine = Owner?.FormulaEngine;
            if (engine == null || !Bindings.TryGetValue("Visible", out var binding) || binding.ValueSetter == null)
                return;
            var value = binding.Compute(engine);
            if (value != null)
                binding.ValueSetter(value);
        }

        public virtual void CommandReceived(DashActions command)
        {
        }

        public virtual void PrepareWeb()
        {
        }

        /// <summary>
        /// Puts back what the editor's live preview changed.
        /// </summary>
        public virtual void RestoreOriginalEditorValues()
        {
        }
    }
}
