/*
 * Describes one rectangular screen region as fractions of the screen (Left, Top, Width, Height),
 * plus group, number and title. Changing any geometry value raises SizeChanged, and changing
 * GroupId raises GroupChanged, each before PropertyChanged. ComputeActualPosition turns the
 * fractions into pixels for a given screen. The clipboard methods move geometry between areas as
 * indented JSON.
 */
using System;
using System.Drawing;
using System.Windows;
using Newtonsoft.Json;
using TaltaZa;
using TaltaZa.Extensions;

namespace Simhub.Plugins.SimuLight.Models
{
	public partial class CaptureArea
	{
		#region GroupId

		private int? _groupId;

		public int? GroupId
		{
			get { return _groupId; }
			set
			{
				if (Nullable.Equals(_groupId, value)) return;
				_groupId = value;
				OnGroupIdChanged();
				OnPropertyChanged();
			}
		}

		private void OnGroupIdChanged()
		{
			// Passes null event args; the handlers in AssociatedGoveeDevice only read the sender.
			GroupChanged?.Invoke(this, null);
		}

		#endregion

		#region Owner

		[JsonIgnore]
		private ILightDevice? _owner;

		[JsonIgnore]
		public ILightDevice? Owner
		{
			get { return _owner; }
			set
			{
				if (Equals(_owner, value)) return;
				_owner = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region IsMouseDown

		[JsonIgnore]
		private bool _isMouseDown;

		[JsonIgnore]
		public bool IsMouseDown
		{
			get { return _isMouseDown; }
			set
			{
				if (_isMouseDown == value) return;
				_isMouseDown = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region Number

		private int _number;

		public int Number
		{
			get { return _number; }
			set
			{
				if (_number == value) return;
				_number = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region Title

		private string _title;

		public string Title
		{
			get { return _title; }
			set
			{
				if (string.Equals(_title, value, StringComparison.Ordinal)) return;
				_title = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region Width

		private double _width;

		public double Width
		{
			get { return _width; }
			set
			{
				if (_width == value) return;
				_width = value;
				OnWidthChanged();
				OnPropertyChanged();
			}
		}

		#endregion

		#region Height

		private double _height;

		public double Height
		{
			get { return _height; }
			set
			{
				if (_height == value) return;
				_height = value;
				OnHeightChanged();
				OnPropertyChanged();
			}
		}

		#endregion

		#region Top

		private double _top;

		public double Top
		{
			get { return _top; }
			set
			{
				if (_top == value) return;
				_top = value;
				OnTopChanged();
				OnPropertyChanged();
			}
		}

		#endregion

		#region Left

		private double _left;

		public double Left
		{
			get { return _left; }
			set
			{
				if (_left == value) return;
				_left = value;
				OnLeftChanged();
				OnPropertyChanged();
			}
		}

		#endregion

		public void OnLeftChanged()
		{
			SizeChanged?.Invoke(this, null);
		}

		public void OnWidthChanged()
		{
			SizeChanged?.Invoke(this, null);
		}

		public void OnHeightChanged()
		{
			SizeChanged?.Invoke(this, null);
		}

		public void OnTopChanged()
		{
			SizeChanged?.Invoke(this, null);
		}

        internal void CopyToClipboard()
        {
			// Only serialized members are copied, so JsonIgnore state such as Owner, mouse state
			// and colors stays behind.
			Clipboard.SetData("SHCaptureArea", Newtonsoft.Json.JsonConvert.SerializeObject(this, new JsonSerializerSettings() { Formatting = Newtonsoft.Json.Formatting.Indented }));
		}

        internal void PasteFromClipboard()
        {
			// Nothing happens when the clipboard holds no data in this format or the data is not a
			// string.
			var data = Clipboard.GetData("SHCaptureArea") as string;
			if (data != null)
			{
				var ca = data.FromJson<CaptureArea>(false);
				CopyFrom(ca);
			}
		}

        internal void CopyFrom(CaptureArea ca)
		{
			Width = ca.Width;
			Height = ca.Height;
			Top = ca.Top;
			Left = ca.Left;
		}

		public event EventHandler SizeChanged;
		public event EventHandler GroupChanged;

		#region ActualPosition

		[JsonIgnore]
		private Rectangle _actualPosition;

		public Rectangle ActualPosition
		{
			get { return _actualPosition; }
			internal set
			{
				if (_actualPosition == value) return;
				_actualPosition = value;
				OnPropertyChanged();
			}
		}

		#endregion

		public void ComputeActualPosition(Rectangle screenRect)
		{
			// Example: Left 0.1, Top 0.25, Width 0.5 and Height 0.5 on a 1920x1080 screen give X
			// 192, Y 270, width 960 and height 540; the casts truncate toward zero. Offsets are
			// measured from the origin, not from screenRect's X and Y.
			var actualPosition = new Rectangle(
				(int)(Left * screenRect.Width),
				(int)(Top * screenRect.Height),
				(int)(Width * screenRect.Width),
				(int)(Height * screenRect.Height)
			);

			// Clips the result to the screen, so an area running past the edge is shortened; one
			// lying wholly outside becomes an empty rectangle.
			actualPosition.Intersect(screenRect);

			ActualPosition = actualPosition;
		}
	}
}
