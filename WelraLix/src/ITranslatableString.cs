namespace WelraLix
{
    using System.ComponentModel;

    /// <summary>
    /// Value changes are announced through INotifyPropertyChanged so bound XAML elements refresh
    /// when the translation changes.
    /// </summary>
    public interface ITranslatableString : INotifyPropertyChanged
	{
		/// <summary>
		/// This value is the one that is bound directly to and displayed on the XAML window
		/// </summary>
		string Value { get; }

		/// <summary>
		/// This returns the actual default language string in background regardless of displaying states
		/// </summary>
		string GetDefaultLanguageString();
	}
}
