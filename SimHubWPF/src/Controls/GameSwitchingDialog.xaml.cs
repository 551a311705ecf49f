/*
 * Lets the user pick one game from the model's supported games by typing into a search box that
 * filters and ranks the list each time the text changes. The MainModel constructor loads the games
 * and subscribes to each game's PropertyChanged, so a change of IsShown marks the list for
 * refresh. Closed unsubscribes and, only if marked, asks the model to refresh its shown games.
 * Every change of the selection or list runs checkValidity, which enables OK only while
 * SelectedFav is set and copies it into Result, the value read after OK or after a double-click on
 * an item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using TaltaZa;

namespace SimHubWPF.Controls;

/// <summary>
/// Logique d'interaction pour GameSwitchingDialog.xaml
/// </summary>
public partial class GameSwitchingDialog: SHDialogContentBase
{
    /// <summary>
    /// Set when any game's IsShown changes while the dialog is open; Closed reads it to decide
    /// whether the model must refresh its shown games.
    /// </summary>
    private bool gamelistRefresh;
    /// <summary>
    /// The model's own SupportedGames instance, not a copy; every filtered list is built from it,
    /// and Closed detaches handlers from these same games.
    /// </summary>
    private readonly ObservableCollection<SupportedGameManager> games;
    


    /// <summary>
    /// All three properties share checkValidity, so replacing the list or changing either selection
    /// recomputes IsOkEnabled.
    /// </summary>
    public static readonly DependencyProperty SelectedFavProperty = DependencyProperty.Register(nameof(SelectedFav), typeof(SupportedGameManager), typeof(GameSwitchingDialog), new PropertyMetadata(null, checkValidity) );
    public static readonly DependencyProperty SelectedAllProperty = DependencyProperty.Register(nameof(SelectedAll), typeof( SupportedGameManager ), typeof( GameSwitchingDialog ), new PropertyMetadata(null, checkValidity) );
    public static readonly DependencyProperty FavouriteGamesProperty = DependencyProperty.Register(nameof(FavouriteGames), typeof( ObservableCollection<SupportedGameManager> ), typeof( GameSwitchingDialog ), new PropertyMetadata(null, checkValidity) );

    /// <summary>
    /// Sets up the buttons, initial focus and keyboard handling; the MainModel overload chains here
    /// and then fills the game list.
    /// </summary>
    public GameSwitchingDialog()
    {
        this.InitializeComponent();
        this.ShowCancel = true;
        this.ShowOk = true;
        this.Loaded += this.GameSwitchingDialog_Loaded;
        this.lstGames.PreviewKeyUp += (s, e) =>
                               {
                                   // Up on the first item of the current list sends focus back to
                                   // the search box and clears the selection; marking the key
                                   // handled keeps the list from also acting on it.
                                   if(e.Key == Key.Up && this.lstGames.SelectedItem == (this.lstGames.ItemsSource as ObservableCollection<SupportedGameManager>)?.FirstOrDefault())
                                   {
                                       search1.Focus();
                                       e.Handled = true;
                                       this.lstGames.SelectedIndex = -1;
                                   }
                               };
    }

    private void GameSwitchingDialog_Loaded(object sender, RoutedEventArgs e)
    {
        this.search1.Focus();
    }

    public GameSwitchingDialog(MainModel model): this()
    {
        this.MainModel = model;

        this.games = model.SupportedGames;

        // No filter yet, so every game appears, in GetGames order.
        FavouriteGames = new ObservableCollection<SupportedGameManager>(GetGames(null));

        // Each subscription makes the model's games reference this dialog until Closed removes it.
        foreach (var game in this.games)
        {
            game.PropertyChanged += this.GameSwitchingDialog_PropertyChanged;
        }
    }

    private void GameSwitchingDialog_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "IsShown")
        {
            this.gamelistRefresh = true;
        }
    }

    /// <summary>
    /// At most one model refresh per dialog, however many IsShown changes occurred.
    /// </summary>
    public override void Closed()
    {
        foreach (var game in this.games)
        {
            game.PropertyChanged -= this.GameSwitchingDialog_PropertyChanged;
        }

        if (this.gamelistRefresh)
        {
            this.MainModel.RefreshShownGames();
        }
    }

    public SupportedGameManager SelectedFav
    {
        get => (SupportedGameManager) GetValue(SelectedFavProperty);
        set => SetValue(SelectedFavProperty, value);
    }

    /// <summary>
    /// Runs IsValid, so besides enabling OK this leaves Result set to SelectedFav whenever
    /// SelectedFav is non-null.
    /// </summary>
    private static void checkValidity(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as GameSwitchingDialog).IsOkEnabled = ((d as GameSwitchingDialog).IsValid());
    }

    public SupportedGameManager SelectedAll
    {
        get => (SupportedGameManager) GetValue(SelectedAllProperty);
        set => SetValue(SelectedAllProperty, value);
    }

    public MainModel MainModel { get; }

    /// <summary>
    /// Gets or sets the game collection
    /// </summary>
    public ObservableCollection<SupportedGameManager> FavouriteGames
    {
        get => (ObservableCollection<SupportedGameManager>)GetValue(FavouriteGamesProperty);
        set => SetValue(FavouriteGamesProperty, value);
    }

    public SupportedGameManager Result { get; private set; }

    /// <summary>
    /// Rebuilds the whole list from the new filter text instead of filtering in place, which also
    /// re-runs checkValidity; while the search box has focus the selection is cleared so no stale
    /// item stays selected.
    /// </summary>
    private void TxtSearchFav_FilterChanged(object sender, string e)
    {
        FavouriteGames = new ObservableCollection<SupportedGameManager>(GetGames(e));
        if(search1.IsFocused)
        {
            this.lstGames.SelectedIndex = -1;
        }
    }

    private IEnumerable<SupportedGameManager> GetGames(string e)
    {
        // Shown games come first, then by the number of recorded activations (counted as 0 unless
        // ShowActivationCounter is set), then by name; filtering runs last and keeps that order.
        // Example: shown games A with 3 activations and B with 5 sort as B, A, and every hidden
        // game follows both.
        var ret = games.OrderBy(i => i.IsShown ? 0 : 1)
                    .ThenByDescending(i => i.GameSettings.ShowActivationCounter ? i.GameSettings.LastActivations.Count() : 0)
                    .ThenBy(i => i.Name)
                    .Where(i => FilterGame(i, e));
        return ret;
    }

    /// <summary>
    /// An empty or whitespace filter keeps every game; otherwise the trimmed text must be a
    /// case-insensitive substring of the name under invariant culture, such as "corsa" in "Assetto
    /// Corsa", or else pass FuzzyMatcher.FuzzyMatch.
    /// </summary>
    private bool FilterGame(SupportedGameManager i, string gameFilter)
    {
        if (string.IsNullOrWhiteSpace(gameFilter))
        {
            return true;
        }

        if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(i.Name, gameFilter.Trim(), CompareOptions.IgnoreCase) >= 0)
        {
            return true;
        }

        if (FuzzyMatcher.FuzzyMatch(i.Name, gameFilter.Trim(), out var matchedPositions))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Down in the search box selects and focuses the first game. If the list is empty or that
    /// item's container has not been generated, the lookup yields no ListBoxItem and the key is
    /// left unhandled.
    /// </summary>
    private static void PreviewKeyDown(KeyEventArgs e, ListBox lstGames2, ObservableCollection<SupportedGameManager> coll)
    {
        if (e.Key == Key.Down)
        {
            if (lstGames2.ItemContainerGenerator.ContainerFromItem(coll.FirstOrDefault()) is ListBoxItem myListBoxItem)
            {
                lstGames2.SelectedItem = coll.FirstOrDefault();
                myListBoxItem.Focus();
                myListBoxItem?.Focus();
                lstGames2.ScrollIntoView(myListBoxItem);
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// OK is accepted only while SelectedFav is set; this call also stores it in Result.
    /// </summary>
    public override bool Ok()
    {
        return IsValid();
    }


    private bool IsValid()
    {
        if (SelectedFav != null)
        {
            Result = SelectedFav;
            return true;
        }

        return false;
    }

    private void DelayedSearchTextBox_PreviewKeyDown_1(object sender, KeyEventArgs e)
    {
        PreviewKeyDown(e, this.lstGames, this.FavouriteGames);
    }

    /// <summary>
    /// Double-clicks that land inside a ToggleButton of the item are ignored, so that button can be
    /// used without choosing the game; otherwise the item's data becomes Result directly, without
    /// going through SelectedFav, and the dialog closes as OK.
    /// </summary>
    private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (FindParent<ToggleButton>(e.OriginalSource as DependencyObject) is not null) { return; }
        
        this.Result = (sender as FrameworkElement).DataContext as SupportedGameManager;

        if (this.Result is not null)
        {
            DialogResult=System.Windows.Forms.DialogResult.OK;
            this.Close();
        }
    }

    /// <summary>
    /// Walks up the visual tree starting above child and returns the nearest ancestor of type T, or
    /// null when child is null or the root is reached without a match.
    /// </summary>
    public static T FindParent<T>(DependencyObject child) where T : DependencyObject
    {
        if (child == null) return null;

        while (true)
        {
            var parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null) return null;

            if (parentObject is T parent)
                return parent;

            child = parentObject;
        }
    }
}
