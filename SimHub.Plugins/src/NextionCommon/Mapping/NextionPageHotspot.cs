/*
 * Per-page view of a hotspot, where Active toggles whether PageName is in the hotspot's Pages.
 */
namespace NextionCommon.Mapping
{
	public class NextionPageHotspot
	{
		public bool Active
		{
			get
			{
				return HotSpot.Pages.Contains(PageName);
			}
			// Removing first keeps the name from being added twice.
			set
			{
				HotSpot.Pages.Remove(PageName);
				if (value)
				{
					HotSpot.Pages.Add(PageName);
				}
			}
		}

		public NextionHotspot HotSpot
		{
			get;
			set;
		}

		public string PageName
		{
			get;
			set;
		}

		public NextionPageHotspot()
		{
		}
	}
}
