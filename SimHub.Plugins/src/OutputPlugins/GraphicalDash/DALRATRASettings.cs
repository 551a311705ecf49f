/*
 * Defines settings for a family of bitmap dash displays and chooses the manager that drives each
 * one. The base constructor turns partial draws on and compression off. The sub-family id comes
 * from the first revision id, and the default manager runs in an external process. Subclasses
 * change only the touch and hardware LED flags, except the AlnoNor variant. That variant creates a
 * different manager while its LCD flag is set and requests a manager rebuild whenever the flag
 * changes.
 */
using System.Collections.Generic;
using System.Linq;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.DALRATRA;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class DALRATRASettings : BitmapDisplaySettings<DALRATRASettings>
    {
        private List<int> _revisionIds = new List<int>();

        [JsonIgnore]
        public override int MaximumSupportedFramerate { get; } = 60;

        public DALRATRASettings(string fn = null) : base(fn)
        {
            EnablePartialDraws = true;
            EnableCompression = false;
        }

        /// <summary>
        /// List of device revision ids
        /// </summary>
        [JsonIgnore]
        public List<int> RevisionIds
        {
            get => _revisionIds;
            set
            {
                // Equals compares list references here, so assigning a new list with the same
                // contents still counts as a change and raises both notifications.
                if (Equals(_revisionIds, value))
                    return;

                _revisionIds = value;
                // SubFamilyId is computed from RevisionIds, so its change notification is raised
                // as well.
                OnPropertyChanged(nameof(SubFamilyId));
                OnPropertyChanged(nameof(RevisionIds));
            }
        }

        [JsonIgnore]
        public override string SubFamilyId => RevisionIds?.FirstOrDefault().ToString();

        [JsonIgnore]
        public override bool RequireDriver => true;

        [JsonIgnore]
	    public override bool CanAttachToASpecificId => true;

	    [JsonIgnore]
        public override bool CanDoPartialDraws => true;

	    [JsonIgnore]
	    public override bool CanCompressFrames => true;

	    [JsonIgnore]
        public override string PartialDrawsExplanation => "Partial draws are only compatible with MPRO firmware v0.15 or later";

        [JsonIgnore]
        public override string CompressionExplanation => "Data compression is only compatible with MPRO firmware v0.23 or later";

        public override BitmapDisplayBase CreateManagerInstance()
        {
	        return new RemoteDALRATRAManager(this){UseExternalProcess = true};
        }
    }

    public class NoTouchDALRATRASettings : DALRATRASettings
    {
	    public NoTouchDALRATRASettings() : base(null)
	    {
	    }

        public override bool EnableTouch => false;

        [JsonIgnore]
        public override bool SupportsTouch => false;
    }

    public class LedsDALRATRASettings : DALRATRASettings
    {
	    public LedsDALRATRASettings() : base(null)
	    {
		    // Presets 120 LEDs, while the frozen variant below takes its count from the caller.
		    HardwareLEDs = 120;
	    }

        public override bool HasHardwareLEDs => true;
    }

    public class FrozenLEDsDALRATRASettings : DALRATRASettings
    {
	    public FrozenLEDsDALRATRASettings(int hardwareLEds) : base(null)
	    {
		    HardwareLEDs = hardwareLEds;
	    }

        /// <summary>
        /// The LED count fixed by the constructor cannot be changed from the settings.
        /// </summary>
        public override bool HardwareLEDsConfigurable => false;

        public override bool HasHardwareLEDs => true;
    }

    public class FrozenLEDsDALRATRASettingsNoTouch : FrozenLEDsDALRATRASettings
    {
	    public FrozenLEDsDALRATRASettingsNoTouch(int hardwareLEds) : base(hardwareLEds)
	    {
		    
	    }

        public override bool SupportsTouch => false;
    }

    public class NoTouchDALRATRAAlnoNorSettings : NoTouchDALRATRASettings
    {
	    private bool _useAlnoNorLcd;

	    public NoTouchDALRATRAAlnoNorSettings()
	    {
	    }

	    public override BitmapDisplayBase CreateManagerInstance()
	    {
		    // The manager type depends on this flag when the manager is created, which is why the
		    // setter requests a rebuild.
		    if (UseAlnoNorLCD)
		    {
			    return new RemoteAlnoNorLCDManagerAuto(this);
		    }

		    return base.CreateManagerInstance();
	    }

	    [JsonIgnore]
	    public bool UseAlnoNorLCD
	    {
		    get => _useAlnoNorLcd;
		    set
		    {
			    if (_useAlnoNorLcd == value)
				    return;

			    _useAlnoNorLcd = value;
			    OnUseAlnoNorLCDChanged();
			    OnPropertyChanged(nameof(UseAlnoNorLCD));
		    }
	    }

        public void OnUseAlnoNorLCDChanged()
        {
	        // Requests a manager rebuild, because the manager chosen in CreateManagerInstance
	        // depends on UseAlnoNorLCD.
	        RequireManagerRebuid();
        }
    }
}
