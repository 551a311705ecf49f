/*
 * Groups one static wind settings object, one dynamic one and a global gain into a profile handled
 * by the profile base class. Both settings objects hold a Profile back-reference to this owner,
 * set in the constructor and again after each copy. Their gain methods read step sizes and
 * messages through that reference.
 */
using SimHub.Plugins.ProfilesCommon;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    public class WindProfile<TOutput> : ProfileBase<WindProfile<TOutput>, WindSettings<TOutput>>
        where TOutput : IWindOutput, new()
    {
        #region Fields

        /// <summary>
        /// Defaults to 100 and is copied as is by CopyProfilePropertiesFrom.
        /// </summary>
        private int globalGain = 100;
        private StaticWindSettings<TOutput> staticWindSettings;
        private DynamicWindSettings<TOutput> dynamicWindSettings;

        #endregion

        #region Constructors

        public WindProfile()
        {
            StaticWindSettings = new StaticWindSettings<TOutput>() {Profile = this};
            DynamicWindSettings = new DynamicWindSettings<TOutput>() {Profile = this};
        }

        #endregion

        #region Properties

        public int GlobalGain
        {
            get => globalGain;
            set
            {
                if (globalGain == value) return;
                globalGain = value;
                OnPropertyChanged(PropertyNames.GlobalGain);
            }
        }

        /// <summary>
        /// Copying puts in a new instance rather than changing the old one, so holders of the
        /// previous object learn of it only through this property's change notice.
        /// </summary>
        public StaticWindSettings<TOutput> StaticWindSettings
        {
            get => staticWindSettings;
            private set
            {
                if (Equals(staticWindSettings, value)) return;
                staticWindSettings = value;
                OnPropertyChanged(PropertyNames.StaticWindSettings);
            }
        }

        public DynamicWindSettings<TOutput> DynamicWindSettings
        {
            get => dynamicWindSettings;
            private set
            {
                if (Equals(dynamicWindSettings, value)) return;
                dynamicWindSettings = value;
                OnPropertyChanged(PropertyNames.DynamicWindSettings);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies are made by JSON round trip, so JsonIgnore members such as Profile, OutputStatus
        /// and learned speed are not copied; Profile is set on the clones again.
        /// </summary>
        public override void CopyProfilePropertiesFrom(WindProfile<TOutput> p)
        {
            StaticWindSettings = p.StaticWindSettings.JsonClone<StaticWindSettings<TOutput>>();
            StaticWindSettings.Profile = this;
            DynamicWindSettings = p.DynamicWindSettings.JsonClone();
            DynamicWindSettings.Profile = this;
            GlobalGain = p.GlobalGain;
        }

        public override System.Windows.Controls.Control ProfileContentControl { get; }

        #endregion
    }
}
