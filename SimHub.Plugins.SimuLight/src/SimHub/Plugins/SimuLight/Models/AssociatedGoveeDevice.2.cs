/*
 * Represents an associated Govee light as one capture area per segment and keeps areas that share
 * a GroupId at the same size and position. UpdateCaptureAreas sizes the area list to SegmentsCount
 * and links each area back to this device and to its size and group events. It runs from the
 * segment-count constructor and again after JSON deserialization, because Owner and handlers are
 * not saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Govee.Models;
using TaltaZa.Extensions;

namespace Simhub.Plugins.SimuLight.Models
{
	public class AssociatedGoveeDevice : LightDeviceBase
	{
		#region ID

		private string _id;

		public string ID
		{
			get { return _id; }
			set
			{
				if (string.Equals(_id, value, StringComparison.Ordinal)) return;
				_id = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region SegmentsCount

		private int _segmentsCount;

		public int SegmentsCount
		{
			get { return _segmentsCount; }
			set
			{
				if (_segmentsCount == value) return;
				_segmentsCount = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region CaptureAreas

		private List<CaptureArea> _captureAreas = new List<CaptureArea>();

		public List<CaptureArea> CaptureAreas
		{
			get { return _captureAreas; }
			set
			{
				if (Equals(_captureAreas, value)) return;
				_captureAreas = value;
				OnPropertyChanged(nameof(AllAreas));
				OnPropertyChanged(nameof(CaptureAreas));
			}
		}

		public void UpdateCaptureAreas()
		{
			// A new area starts as a 0.2 by 0.2 square at 0.2 from the top and left, in the screen
			// fractions that CaptureArea.ComputeActualPosition multiplies out.
			CaptureAreas.SetSize(SegmentsCount, () => new CaptureArea()
			{
				Width = .2, Height = .2, Top = .2, Left = .2
			});
            foreach (var captureArea in CaptureAreas)
            {
				captureArea.Owner = this;

                captureArea.GroupChanged += CaptureArea_GroupChanged;
                captureArea.SizeChanged += CaptureArea_SizeChanged;
			}
        }

        private void CaptureArea_SizeChanged(object sender, EventArgs e)
        {
			var ca = sender as CaptureArea;

			// Pushes the changed area's geometry onto every other area with the same non-null
			// GroupId; areas with no group are never touched.
			foreach (var i in CaptureAreas.Where(i=>i.GroupId != null && i.GroupId == ca.GroupId && i != ca))
			{
				i.CopyFrom(ca);
			}
        }

        private void CaptureArea_GroupChanged(object sender, EventArgs e)
        {
			var ca = sender as CaptureArea;
			// An area that joins a group takes the geometry of the first other member found, so it
			// snaps to the group instead of imposing its own; a null group finds no match.
			var sameGroupAreaExisting = CaptureAreas.FirstOrDefault(i => i.GroupId != null && i.GroupId == ca.GroupId && i != ca);
			
			if (sameGroupAreaExisting!=null)
				ca.CopyFrom(sameGroupAreaExisting);
        }

        #endregion

        [System.Runtime.Serialization.OnDeserialized]
		internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
		{
			UpdateCaptureAreas();
		}

		public AssociatedGoveeDevice()
		{
			SupportsWhite = false;
		}

		public AssociatedGoveeDevice(int segmentsCount) : this()
		{
			SegmentsCount = segmentsCount;
			UpdateCaptureAreas();
		}

		public override void Dispose()
		{
			Device?.Dispose();
			Device = null;
		}

		public override IEnumerable<CaptureArea> AllAreas
		{
			get
			{

				// Reading AllAreas renames each area as the device name plus a 1-based index, such
				// as "Lamp 1" and "Lamp 2", so titles follow a rename of the device.
				for (int i = 0; i < CaptureAreas.Count; i++)
					CaptureAreas[i].Title = Name + " " + (i + 1);
				return CaptureAreas;
			}
		}

		#region Device

		private GoveeDevice? _device;

		public GoveeDevice? Device
		{
			get { return _device; }
			internal set
			{
				if (Equals(_device, value)) return;
				_device = value;
				OnPropertyChanged();
			}
		}

		#endregion
	}
}
