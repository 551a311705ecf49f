/*
 * User control for one LED capture area. It exposes the CaptureArea it shows, a ShowCorner flag
 * and a default background brush, plus the XAML elements named corner and box as read-only
 * UIElements that outside code can reach.
 */
using Simhub.Plugins.SimuLight.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace Simhub.Plugins.SimuLight.UI
{
    public partial class LedArea : UserControl
    {
        /// <summary>
        /// The default is black at alpha 153 of 255, about 60% opaque. Because it is a metadata
        /// default, one brush instance is shared by every LedArea that does not set its own.
        /// </summary>
        public static readonly DependencyProperty DefaultBackGroundProperty = DependencyProperty.Register("DefaultBackGround", typeof(Brush), typeof(LedArea),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(153, 0, 0, 0))));

        public static readonly DependencyProperty CaptureAreaProperty = DependencyProperty.Register("CaptureArea", typeof(CaptureArea), typeof(LedArea), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowCornerProperty = DependencyProperty.Register("ShowCorner", typeof(bool), typeof(LedArea), new PropertyMetadata(false));

        public LedArea()
        {
            InitializeComponent();
        }

        public Brush DefaultBackGround
        {
            get { return (Brush)GetValue(DefaultBackGroundProperty); }
            set { SetValue(DefaultBackGroundProperty, value); }
        }

        public CaptureArea CaptureArea
        {
            get { return (CaptureArea)GetValue(CaptureAreaProperty); }
            set { SetValue(CaptureAreaProperty, value); }
        }

        public bool ShowCorner
        {
            get { return (bool)GetValue(ShowCornerProperty); }
            set { SetValue(ShowCornerProperty, value); }
        }

        /// <summary>
        /// Corner and Box return the named XAML elements, which exist once InitializeComponent has
        /// run in the constructor.
        /// </summary>
        public UIElement Corner
        {
            get { return corner; }
        }

        public UIElement Box
        {
            get { return box; }
        }
    }
}
