/*
 * Gathers the options used to open a dashboard or overlay window. TargetScreen, UseTransparency,
 * TopMost, Position, NoWindowActivate and CloseOnMonitorLoss only forward to one
 * WindowPositionSettings instance, so they read and write that object; the remaining options are
 * plain auto-properties. ToString turns the options that are on into a readable summary.
 */
using System.Collections.Generic;
using System.Windows;
using TaltaZa.MonitorExtendedInfos;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash;

/// <summary>
/// Set of parameters to start a dashboard, or an overlay (background)
/// </summary>
public class DashboardRunParameters
{
	/// <summary>
	/// Created up front so the forwarding properties can reach it as soon as the object exists,
	/// unless a caller assigns null.
	/// </summary>
	public WindowPositionSettings WindowPositionSettings { get; set; } = new WindowPositionSettings();

	public Monitor TargetScreen
	{
		get => WindowPositionSettings.TargetScreen;
		set => WindowPositionSettings.TargetScreen = value;
	}

	public bool? UseTransparency
	{
		get => WindowPositionSettings.AllowTransparency;
		set => WindowPositionSettings.AllowTransparency = value;
	}

	public bool TopMost
	{
		get => WindowPositionSettings.TopMost;
		set => WindowPositionSettings.TopMost = value;
	}

	public Rect? Position
	{
		get => WindowPositionSettings.Position;
		set => WindowPositionSettings.Position = value;
	}


	public bool NoWindowActivate
	{
		get => WindowPositionSettings.NoWindowActivate;
		set => WindowPositionSettings.NoWindowActivate = value;
	}

	public bool CloseOnMonitorLoss
	{
		get => WindowPositionSettings.CloseOnMonitorLoss;
		set => WindowPositionSettings.CloseOnMonitorLoss = value;
	}

	public bool ShowTopMostButton { get; set; }

	public Window OwnerWindow { get; set; }

	public bool IsOverlay { get; set; }

	public bool IsAutoStart { get; set; }

	public ActionBindingParameters ExternalActionBindingParameters { get; set; }

	/// <summary>
	/// Lists only the options that are on, joined by commas. For example, an autostart overlay that
	/// is top-most, with no top-most button and nothing else set, gives "Overlay, AutoStart,
	/// TopMost, No top most button".
	/// </summary>
	public override string ToString()
	{
		List<string> segments = new List<string>();

		if (IsOverlay)
		{
			segments.Add("Overlay");
		}

		if (IsAutoStart)
		{
			segments.Add("AutoStart");
		}

		if (TopMost)
		{
			segments.Add("TopMost");
		}

		if (OwnerWindow != null)
		{
			segments.Add("Owner " + OwnerWindow.Title);
		}

		if (NoWindowActivate)
		{
			segments.Add("No window activate");
		}

		// Inverted test: this segment appears when the button is not shown.
		if (!ShowTopMostButton)
		{
			segments.Add("No top most button");
		}

		// UseTransparency is nullable, so both null and false add nothing.
		if (UseTransparency == true)
		{
			segments.Add("UseTransparency");
		}

		if (WindowPositionSettings.IsFullScreen)
		{
			segments.Add("Full screen");
		}

		if (TargetScreen != null)
		{
			segments.Add("Target screen : " + TargetScreen.DisplayName + " " + TargetScreen.Bounds.ToString());
		}

		if (ExternalActionBindingParameters != null)
		{
			segments.Add("Externally controlled");
		}

		if (WindowPositionSettings.Position != null)
		{
			segments.Add("Position : " + WindowPositionSettings.Position.Value.ToString());
		}

		return string.Join(", ", segments);
	}
}
