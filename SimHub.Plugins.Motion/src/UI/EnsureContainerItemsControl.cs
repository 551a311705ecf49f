/*
 * Makes every item get a generated container, even items that are UI elements themselves.
 */
namespace SimHub.Plugins.Motion.UI
{
    using System.Windows.Controls;

    public class EnsureContainerItemsControl : ItemsControl
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }
    }
}
