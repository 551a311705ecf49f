/*
 * Abstract base for per-tyre numeric texts. It stores which tyre to show, raises a change only
 * when that choice differs, and places every subclass in the Tyres category.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Enums;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public abstract class TyreTextBase : DoubleTextBase
    {
        /// <summary>
        /// Until set, this holds the Tyres member whose value is zero, which subclasses then treat
        /// as the chosen tyre.
        /// </summary>
        private Tyres displayedTyre;

        public TyreTextBase()
        {
            // Shared defaults. Derived constructors run after this one and may overwrite them.
            NoDataText = "N/A";
            Format = "0.0";
            TextAfterValue = "";
        }

        [Category("Tyre")]
        public Tyres DisplayedTyre
        {
            get
            {
                return displayedTyre;
            }
            set
            {
                if (displayedTyre == value)
                {
                    return;
                }
                displayedTyre = value;
                NotifyPropertyChanged("DisplayedTyre");
            }
        }

        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public override string Category
        {
            get
            {
                return "Tyres";
            }
        }
    }
}
