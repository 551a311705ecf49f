/*
 * Display-only settings header whose title, comment, author, beta flag and donator-only flag are
 * WPF dependency properties, so the XAML can bind to them and react to their changes. Each CLR
 * property only wraps GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Interaction logic for SettingsDescription.xaml
    /// </summary>
    public partial class SettingsDescription : UserControl
    {
        /// <summary>
        /// IsBeta and IsDonatorOnly start false and Title starts as an empty string, while Comment
        /// and Author start null. Templates therefore have to handle a missing comment or author.
        /// </summary>
        public static readonly DependencyProperty IsBetaProperty = DependencyProperty.Register("IsBeta",
            typeof(bool),
            typeof(SettingsDescription),
            new PropertyMetadata(false));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title",
            typeof(string),
            typeof(SettingsDescription),
            new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty CommentProperty = DependencyProperty.Register("Comment",
            typeof(string),
            typeof(SettingsDescription),
            new PropertyMetadata(null));

        public static readonly DependencyProperty IsDonatorOnlyProperty = DependencyProperty.Register("IsDonatorOnly",
            typeof(bool),
            typeof(SettingsDescription),
            new PropertyMetadata(false));

        public static readonly DependencyProperty AuthorProperty = DependencyProperty.Register("Author",
            typeof(string),
            typeof(SettingsDescription),
            new PropertyMetadata(null));        

        public SettingsDescription()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WPF bindings and styles set values through the registered property and skip this
        /// wrapper. Logic added to a setter here would not run for them; property metadata
        /// callbacks would be needed instead.
        /// </summary>
        public bool IsBeta
        {
            get { return (bool)GetValue(IsBetaProperty); }
            set { SetValue(IsBetaProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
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
