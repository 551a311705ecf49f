/*
 * Helpers on the dashboard list model for stepping through dashboards and for reloading overlay
 * layouts.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash;

public static class GraphicalDashPluginListModelExtensions
{
	public static GraphicalDashItem GetNextDash(this GraphicalDashPluginListModel model, string currentCode)
	{
		GraphicalDashItem selectedItem = model.Items.FirstOrDefault(i => i.Code.Equals(currentCode, StringComparison.InvariantCultureIgnoreCase));
		// Overlays are left out of the cycle, and non-favourites are also left out when
		// CycleOnlyFavourites is set. The current code is matched case-insensitively in the full
		// list, so it may be absent from the filtered one.
		var list = model.Items.Where(i => !i.Metadata.IsOverlay && (i.Parameters.Favourite || !model.CycleOnlyFavourites)).ToList();

		// Falls back to the first eligible dash; with no eligible dash the result is null.
		var item = list.NextCycle(selectedItem) ?? list.FirstOrDefault();

		return item;
	}

	public static GraphicalDashItem GetPreviousDash(this GraphicalDashPluginListModel model, string currentCode)
	{
		GraphicalDashItem selectedItem = model.Items.FirstOrDefault(i => i.Code.Equals(currentCode, StringComparison.InvariantCultureIgnoreCase));
		var list = model.Items.Where(i => !i.Metadata.IsOverlay && (i.Parameters.Favourite || !model.CycleOnlyFavourites)).ToList();

		var item = list.PreviousCycle(selectedItem) ?? list.FirstOrDefault();

		return item;
	}

	public static void RefreshOverlayLayouts(this GraphicalDashPluginListModel model)
	{
		// Other code that locks on the model never sees the new layouts without the autostart
		// notification.
		lock (model)
		{
			model.OverlayLayouts = OverlayLayoutsLister.GetLayouts();
			model.NotifyAutoStartLayoutChanged();
		}
	}
}
