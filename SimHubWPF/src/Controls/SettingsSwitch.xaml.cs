/*
 * Settings row with a bindable on/off state plus the same title, comment, author, beta and
 * donator-only properties as the description header. Every one is a dependency property wrapped by
 * plain GetValue and SetValue accessors.
 */
using System.Windows;
using System.Windows.Controls;
using GameReaderCommon;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Interaction logic for SettingsSwitch.xaml
    /// </summary>
    public partial class SettingsSwitch : UserControl
    {
        /// <summary>
        /// BindsTwoWayByDefault makes a binding on IsChecked push the switch state back to its
        /// source without declaring Mode=TwoWay. The value starts false.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked",
            typeof(bool),
            typeof(SettingsSwitch),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Title starts as an empty string, while Comment and Author start null.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title",
            typeof(string),
            typeof(SettingsSwitch),
            new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsBetaProperty = DependencyProperty.Register("IsBeta",
            typeof(bool),
            typeof(SettingsSwitch),
            new PropertyMetadata(false));

        public static readonly DependencyProperty CommentProperty = DependencyProperty.Register("Comment",
            typeof(string),
            typeof(SettingsSwitch),
            new PropertyMetadata(null));

        /// <summary>
        /// Like IsBeta, this flag starts false and, unlike IsChecked, uses the default one-way
        /// binding mode.
        /// </summary>
        public static readonly DependencyProperty IsDonatorOnlyProperty = DependencyProperty.Register("IsDonatorOnly",
            typeof(bool),
            typeof(SettingsSwitch),
            new PropertyMetadata(false));

        public static readonly DependencyProperty AuthorProperty = DependencyProperty.Register("Author",
            typeof(string),
            typeof(SettingsSwitch),
            new PropertyMetadata(null));
        
        public SettingsSwitch()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings call SetValue on IsCheckedProperty directly and bypass this setter. Reactions
        /// to changes therefore belong in property metadata rather than in this wrapper.
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool IsBeta
        {
            get { return (bool)GetValue(IsBetaProperty); }
            set { SetValue(IsBetaProperty, value); }
        }

        public string Comment
        {
            get { return (string)GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }

        public bool IsDonatorOnly
        {
            get { return (bool)GetValue(IsDonatorOnlyProperty); }
            set { SetValue(IsDonatorOnlyProperty, value); }
        }

        public string Author
        {
            get { return (string)GetValue(AuthorProperty); }
            set { SetValue(AuthorProperty, value); }
        }
    }
}
