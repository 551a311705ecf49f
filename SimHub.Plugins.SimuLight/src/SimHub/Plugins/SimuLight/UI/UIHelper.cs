using System.Windows;
using System.Windows.Media;

namespace Simhub.Plugins.SimuLight.UI {
	public static class UIHelper {
		public static T FindVisualParent<T>(DependencyObject child)
			where T : DependencyObject {

			// get parent item
			DependencyObject parentObject = VisualTreeHelper.GetParent(child);

			// Reaching the visual root without a match returns null rather than throwing.
			if (parentObject == null) {
				return null;
			}

			// check if the parent matches the type we're looking for 
			if (parentObject is T) {
				return (T)parentObject;
			} else {
				// Recurses one level per ancestor, so lookup depth equals tree depth.
				return FindVisualParent<T>(parentObject);
			}
		}
	}
}
