/*
 * Defines the range objects that effect settings bind to. OutRange holds a single output value.
 * SharedOutputScalingRange keeps its own Input but reads and writes Output through an OutRange.
 * ScalingRange stores both values itself. SeparateScalingRange pairs a positive and a negative
 * ScalingRange behind an enable flag. Every setter returns early when the value is unchanged,
 * tells the owning settings through RaiseSettingsChanged, and raises PropertyChanged. Axis and
 * InputUnit are not serialized and can be set only through SetMotionUnits, which also raises the
 * matching unit-label property.
 */
using System.ComponentModel;
using System.Security.Policy;
using SimHub.Plugins.Motion.Models;
using Newtonsoft.Json;

namespace SimHub.Plugins.Motion.Effects.Base.Settings;
#nullable enable
/// <summary>
/// Holds one output value. When settings is null, a change raises only PropertyChanged and tells no
/// parent.
/// </summary>
public class OutRange : INotifyPropertyChanged
{
	MotionEffectSettingsBase? settings;

	public OutRange(MotionEffectSettingsBase? settings)
	{
		this.settings = settings;
	}

	void NotifyParent()
	{
		settings?.RaiseSettingsChanged();
	}

	public double Value
	{
		get;
		set
		{
			if (field == value)
				return;
			field = value;
			// The parent is told before PropertyChanged fires, so listeners see the settings
			// already marked as changed.
			NotifyParent();

			OnPropertyChanged(nameof(Value));
		}
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	protected void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}

public class SharedOutputScalingRange : IScalingRange, INotifyPropertyChanged
{
	[JsonIgnore]
	public MotionAxis Axis
	{
		get => field;
		private set
		{
			if (field == value)
				return;

			field = value;
			// AxisUnitLabel is derived from Axis, so its notification is raised here as well.
			OnPropertyChanged(nameof(AxisUnitLabel));
			NotifyParent();

			OnPropertyChanged(nameof(Axis));
		}
	}

	[JsonIgnore]
	public string AxisUnitLabel
	{
		get => Axis.GetShortUnitLabel();
	}

	[JsonIgnore]
	public string InputUnitLabel
	{
		get => InputUnit.GetShortLabel();
	}

	[JsonIgnore]
	public UnitKind InputUnit
	{
		get => field;
		private set
		{
			if (field == value)
				return;

			field = value;
			OnPropertyChanged(nameof(InputUnitLabel));

			NotifyParent();
			OnPropertyChanged(nameof(InputUnit));
		}
	}

	public void SetMotionUnits(MotionAxis axis, UnitKind inputUnit)
	{
		Axis = axis;
		InputUnit = inputUnit;
	}
	MotionEffectSettingsBase settings;

	public SharedOutputScalingRange(MotionEffectSettingsBase settings, OutRange outputSource)
	{
		this.settings = settings;
		OutputSource = outputSource;

        // Repeats changes to the source Value as changes to Output, so listeners on this range
        // also see updates made directly on the OutRange.
        OutputSource.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == "Value")
            {
                // Forward the change notification as "Output"
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Output)));
            }
        };
    }

	void NotifyParent()
	{
		settings?.RaiseSettingsChanged();
	}

	[JsonIgnore]
	public double Output
	{
		get => OutputSource.Value;
		set
		{
			// The comparison goes through the getter, so it checks against the value held in
			// OutputSource, not a local copy.
			if (Output == value)
				return;

			OutputSource.Value = value;
			NotifyParent();
			OnPropertyChanged(nameof(Output));
		}
	}



	public double Input
	{
		get;
		set
		{
			if (field == value)
				return;

			field = value;

			NotifyParent();
			OnPropertyChanged(nameof(Input));
		}
	}


	/// <summary>
	/// Output is stored only here, so every range built on the same OutRange reads the same value.
	/// </summary>
	private OutRange OutputSource { get; }

	public event PropertyChangedEventHandler? PropertyChanged;

	protected void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}


/// <summary>
/// A single input-to-output scale that keeps both values in its own fields. It is used on its own
/// and as each half of SeparateScalingRange.
/// </summary>
public class ScalingRange : INotifyPropertyChanged, IScalingRange
{
	[JsonIgnore]
	public UnitKind InputUnit
	{
		get => field;
		private set
		{
			if (field == value)
				return;

			field = value;
			OnPropertyChanged(nameof(InputUnitLabel));

			NotifyParent();
			OnPropertyChanged(nameof(InputUnit));
		}
	}

	[JsonIgnore]
	public MotionAxis Axis
	{
		get => field;
		private set
		{
			if (field == value)
				return;

			field = value;
			OnPropertyChanged(nameof(AxisUnitLabel));
			NotifyParent();

			OnPropertyChanged(nameof(Axis));
		}
	}

	[JsonIgnore]
	public string AxisUnitLabel
	{
		get => Axis.GetShortUnitLabel();
	}

	[JsonIgnore]
	public string InputUnitLabel
	{
		get => InputUnit.GetShortLabel();
	}

	public void SetMotionUnits(MotionAxis axis, UnitKind inputUnit)
	{
		Axis = axis;
		InputUnit = inputUnit;
	}
	MotionEffectSettingsBase settings;

	public ScalingRange(MotionEffectSettingsBase settings)
	{
		this.settings = settings;
	}

	void NotifyParent()
	{
		settings?.RaiseSettingsChanged();
	}

	public double Input
	{
		get;
		set
		{
			if (field == value)
				return;

			field = value;

			NotifyParent();
			OnPropertyChanged(nameof(Input));
		}
	}

	public double Output
	{
		get;
		set
		{
			if (field == value)
				return;

			field = value;
			NotifyParent();

			OnPropertyChanged(nameof(Output));
		}
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	protected void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}

/// <summary>
/// Gives positive and negative motion separate scales. Both halves are built with the same parent
/// settings, so a change in either half marks that parent as changed.
/// </summary>
public class SeparateScalingRange : INotifyPropertyChanged
{
	[JsonIgnore]
	public MotionAxis Axis
	{
		get => field;
		private set
		{
			if (field == value)
				return;

			field = value;
			OnPropertyChanged(nameof(AxisUnitLabel));
			NotifyParent();

			OnPropertyChanged(nameof(Axis));
		}
	}

	[JsonIgnore]
	public UnitKind InputUnit
	{
		get => field;
		private set
		{
			if (field == value)
				return;

			field = value;
			OnPropertyChanged(nameof(InputUnitLabel));

			NotifyParent();
			OnPropertyChanged(nameof(InputUnit));
		}
	}

	[JsonIgnore]
	public string AxisUnitLabel
	{
		get => Axis.GetShortUnitLabel();
	}

	[JsonIgnore]
	public string InputUnitLabel
	{
		get => InputUnit.GetShortLabel();
	}


	public void SetMotionUnits(MotionAxis axis, UnitKind inputUnit)
	{
		Axis = axis;
		InputUnit = inputUnit;

		// Passes the units to both halves so that their labels match this range.
		Positive.SetMotionUnits(axis, inputUnit);
		Negative.SetMotionUnits(axis, inputUnit);
	}

	public SeparateScalingRange(MotionEffectSettingsBase settings)
	{
		this.settings = settings;
		Positive = new(settings);
		Negative = new(settings);
	}

	void NotifyParent()
	{
		settings?.RaiseSettingsChanged();
	}

	MotionEffectSettingsBase settings;
	/// <summary>
	/// Off by default. The GetBounds extension uses the separate halves only when this flag is set.
	/// </summary>
	bool _enabled = false;

	public bool IsEnabled
	{
		get => _enabled;
		set
		{
			if (_enabled == value)
				return;

			_enabled = value;
			NotifyParent();
			OnPropertyChanged(nameof(IsEnabled));
		}
	}

	public ScalingRange Positive { get; }
	public ScalingRange Negative { get; }

	public event PropertyChangedEventHandler? PropertyChanged;

	protected void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
