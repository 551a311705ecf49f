/*
 * Subtitled box with the same Title, cog and logical-tree handling, set apart only by its own
 * default style key and therefore its own template.
 */
namespace SimHub.Plugins.Styles
{
    using System.Windows;

    public class SHUpTitledBox : SHSubTitledBox
    {

        static SHUpTitledBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHUpTitledBox), new FrameworkPropertyMetadata(typeof(SHUpTitledBox)));
        }
        #region Constructor

        public SHUpTitledBox()
        {
        }


        #endregion
    }
}
