/*
 * Code-behind for a dialog that lists profiles, built on SHDialogContentBase. It loads its XAML
 * layout and takes its title from a fixed localisation key. Its event handlers are virtual with
 * empty bodies, so at this level they do nothing unless a derived class overrides them.
 */
namespace SimHub.Plugins.ProfilesCommon
{
	using GongSolutions.Wpf.DragDrop;

	using MahApps.Metro.IconPacks;

	using Newtonsoft.Json;
	
	using SimHub.Plugins.Styles;
	using SimHub.Plugins.UI;

	using Xceed.Wpf.Toolkit;

	/// <summary>
	/// Interaction logic for ProfilesManager.xaml
	/// </summary>
	public partial class ProfilesManager : SHDialogContentBase
	{
		/// <summary>
		/// InitializeComponent builds the XAML layout, including lstProfiles, so it must run before
		/// LstProfiles is read.
		/// </summary>
		public ProfilesManager()
			: base()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Expression-bodied, so the lookup runs again on each read of Title.
		/// </summary>
		public override string Title => WelraLix.SLoc.GetValue("ShakeItSettings_ProfilesManager_AVAILABLEPROFILES", null);

		/// <summary>
		/// Gives derived classes read-only access to the list box named lstProfiles in the XAML.
		/// </summary>
		protected System.Windows.Controls.ListBox LstProfiles => lstProfiles;

		protected virtual void cancel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
		}

		protected virtual async void newProfile_Click(object sender, System.Windows.RoutedEventArgs e)
		{
		}

		protected virtual void item_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
		}

		protected virtual void btnLoad_Click(object sender, System.Windows.RoutedEventArgs e)
		{
		}

		protected virtual async void copyProfile_Click(object sender, System.Windows.RoutedEventArgs e)
		{
		}

		protected virtual async void deleteProfile_Click(object sender, System.Windows.RoutedEventArgs e)
		{
		}

		protected virtual void exportProfile_Click(object sender, System.Windows.RoutedEventArgs e)
		{
		} 

		/// <summary>
		/// This handler and importBuiltInProfile_Click are public, unlike the rest, so code outside
		/// the class hierarchy can call them.
		/// </summary>
		public virtual async void importProfile_Click(object sender, System.Windows.RoutedEventArgs e)
		{
		}

		public virtual async void importBuiltInProfile_Click(object sender, System.Windows.RoutedEventArgs e)
		{
		}

		protected virtual void editProfile_Click(object sender, System.Windows.RoutedEventArgs e)
		{
		}

		protected virtual void File_Drop(object sender, System.Windows.DragEventArgs e)
		{

		}

		protected virtual void makeBuiltIn_Click(object sender, System.Windows.RoutedEventArgs e)
		{
		}
	}
}
