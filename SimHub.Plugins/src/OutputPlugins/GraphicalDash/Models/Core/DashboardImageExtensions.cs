namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public static class DashboardImageExtensions
    {
        /// <summary>
        /// The image of that name in the item's dashboard; null when the item has no dashboard or it
        /// has no such image.
        /// </summary>
        public static DashboardImage GetImage(this IBindable item, string name)
        {
            return item?.Owner?.GetImage(name);
        }
    }
}
