namespace SimHub.Plugins.Motion.Geometry.Common.Hexapods
{
	public class BoundModel : System.ComponentModel.INotifyPropertyChanged
	{
		private string name;

		private double high;

		private double low;

		[System.NonSerialized]
		private System.ComponentModel.PropertyChangedEventHandler propertyChanged;

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				if (string.Equals(name, value, System.StringComparison.Ordinal))
				{
					return;
				}
				name = value;
				OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(Name)));
			}
		}

		public double High
		{
			get
			{
				return high;
			}
			set
			{
				if (high != value)
				{
					high = value;
					OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(High)));
				}
			}
		}

		public double Low
		{
			get
			{
				return low;
			}
			set
			{
				if (low != value)
				{
					low = value;
					OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(Low)));
				}
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
				System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler2;
				do
				{
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					System.ComponentModel.PropertyChangedEventHandler value2 = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, value2, propertyChangedEventHandler2);
				}
				while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
			}
			remove
			{
				System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
				System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler2;
				do
				{
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					System.ComponentModel.PropertyChangedEventHandler value2 = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, value2, propertyChangedEventHandler2);
				}
				while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
		[System.Diagnostics.DebuggerNonUserCode]
		protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
		{
			System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
			if (propertyChangedEventHandler != null)
			{
				propertyChangedEventHandler(this, eventArgs);
			}
		}
	}
}
