/*
 * Presents the configured games as selectable nodes and keeps a SupportedGameList taken from the
 * DataContext in step with the selection. A new DataContext copies its allowed codes into the
 * nodes. Every later change, whether from the checkboxes or the select-all and clear-all handlers,
 * goes through SetText, which rebuilds the summary Text and the list's SupportedGames. When every
 * node is selected, the list is cleared and Text reads All games. Node is the observable item
 * behind each checkbox.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelraLix;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Interaction logic for SupportedGamePicker.xaml
    /// </summary>
    public partial class SupportedGamePicker : UserControl
    {
        /// <summary>
        /// Holds one node per game in Configuration.Games, in that order. It is the combo's own
        /// DataContext, separate from the control's DataContext, which holds the SupportedGameList.
        /// </summary>
        private ObservableCollection<Node> _nodeList;
        public SupportedGamePicker()
        {                        
            InitializeComponent();
            _nodeList = new ObservableCollection<Node>();
            MultiSelectCombo.DataContext = _nodeList;

            // Any failure while reading the games is swallowed, leaving whatever nodes were
            // already added.
            try
            {
                DataContextChanged += SupportedGamePicker_DataContextChanged;
                
                foreach (SupportedGameManager g in Configuration.Games)
                {
                    _nodeList.Add(new Node(g.Name) { Code = g.Code });
                }
                SetText();
            } catch { }
        }

        private void SupportedGamePicker_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Anything that is not a SupportedGameList, including null, is read as a fresh empty
            // list.
            SupportedGameList l = (e.NewValue as SupportedGameList) ?? new SupportedGameList();

            // Clearing every node first means games the new list does not allow end up unselected.
            foreach (Node n in _nodeList)
            {
                n.IsSelected = false;
            }

            foreach (SupportedGameManager g in Configuration.Games)
            {
                foreach (Node n in _nodeList.Where(i => i.Code == g.Code))
                {
                    n.IsSelected = l.IsAllowed(n.Code);
                }
            }
            // Writes the selection back, so a list that allows every game ends up in the cleared
            // form.
            SetText();
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SupportedGamePicker), new UIPropertyMetadata(string.Empty));

        public class Model
        {
            public Model() { }
        }


        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox clickedBox = (CheckBox)sender;
            // The All checkbox is recognised by its content text. For any other checkbox, nothing
            // here changes the nodes before SetText runs.
            if ((clickedBox.Content as string) == "All")
            {
                if (clickedBox.IsChecked.Value)
                {
                    foreach (Node nodeInList in _nodeList)
                        nodeInList.IsSelected = true;
                }
                else
                {
                    foreach (Node nodeInList in _nodeList)
                        nodeInList.IsSelected = false;
                }
            }
            else
            {
                int i = 0;

                foreach (Node nodeInList in _nodeList)
                {
                    if (nodeInList.IsSelected && nodeInList.Title != "All")
                        i++;
                }
            }
            SetText();
        }
        private void SetText()
        {
            try
            {
                // Without a SupportedGameList DataContext, the changes go to a throwaway list and
                // only Text has an effect.
                SupportedGameList l = (DataContext as SupportedGameList) ?? new SupportedGameList();

                if (_nodeList.Any(i => i.IsSelected == false))
                {
                    // For example, nodes A and C selected and B not gives Text "A, C", and
                    // SupportedGames holds the codes of A and C in node order.
                    Text = string.Join(", ", _nodeList.Where(i => i.IsSelected == true).Select(i => i.Title));
                    l.SupportedGames.Clear();
                    foreach (string s in _nodeList.Where(i => i.IsSelected == true).Select(i => i.Code))
                    {
                        l.SupportedGames.Add(s);
                    }
                }
                else
                {
                    Text = "All games";
                    l.SupportedGames.Clear();
                }
            } catch { }
        }

        private void TextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            foreach (Node node in _nodeList)
            {
                node.IsSelected = true;
            }
            SetText();
            // Marking the event handled stops it from routing on to other handlers.
            e.Handled = true;
        }

        private void TextBlock_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
            foreach (Node node in _nodeList)
            {
                node.IsSelected = false;
            }
            SetText();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Raises PropertyChanged for a property only when its value really changes, comparing strings
    /// ordinally, so bound checkboxes refresh without redundant notifications.
    /// </summary>
    public class Node : System.ComponentModel.INotifyPropertyChanged
    {
        public Node(string title)
        {
            Title = title;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private string _Title;
        public string Title
        {
            get => _Title;

            set
            {
                if (string.Equals(_Title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _Title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private string _Code;
        public string Code
        {
            get => _Code;

            set
            {
                if (string.Equals(_Code, value, StringComparison.Ordinal))
                {
                    return;
                }

                _Code = value;
                OnPropertyChanged(nameof(Code));
            }

        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get => _IsSelected;

            set
            {
                if (_IsSelected == value)
                {
                    return;
                }

                _IsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }

        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

    }
}
