using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// A dashboard as read from its .djson file: its size, metadata and screens (each holding its
    /// layers and items). At run time it shows one screen at a time and computes the items'
    /// bindings through its formula engine on each data update.
    /// </summary>
    public partial class Dashboard : IVariablesContainer
    {
        private Screen selectedScreen;
        private readonly Stack<Screen> navigationHistory = new Stack<Screen>();

        public int Version { get; set; } = 2;

        public double BaseWidth { get; set; } = 800;

        public double BaseHeight { get; set; } = 480;

        public DashboardMetadataBase Metadata { get; set; } = new DashboardMetadataBase();

        public bool EnableOnDashboardMessaging { get; set; } = true;

        public ObservableCollection<Screen> Screens { get; } = new ObservableCollection<Screen>();

        /// <summary>
        /// The formula variables defined at dashboard level.
        /// </summary>
        public VariablesContainer Variables { get; set; } = new VariablesContainer();

        /// <summary>
        /// The images stored in the dashboard file, which its image items name.
        /// </summary>
        public List<DashboardImage> Images { get; set; } = new List<DashboardImage>();

        /// <summary>
        /// The dashboard's image of that name; null when it has none.
        /// </summary>
        public DashboardImage GetImage(string name)
        {
            return string.IsNullOrEmpty(name) ? null : Images.FirstOrDefault(i => i.Name == name);
        }

        [JsonIgnore]
        public bool IsOverlay => Metadata?.IsOverlay == true;

        [JsonIgnore]
        public EditorModel Editor { get; private set; }

        /// <summary>
        /// The images its URL image items download, shared by the items so one address is fetched once.
        /// </summary>
        [JsonIgnore]
        internal UrlImageCache UrlImageCache { get; } = new UrlImageCache();

        /// <summary>
        /// Screens locked behind a condition are all shown (debug runs).
        /// </summary>
        [JsonIgnore]
        public bool UnlockAllScreens { get; set; }

        [JsonIgnore]
        public bool IsSerializing { get; internal set; }

        /// <summary>
        /// The engine the items' binding formulas are computed with.
        /// </summary>
        [JsonIgnore]
        public NCalcEngineBase FormulaEngine { get; } = new NCalcEngineBase();

        public class ScreenEventArgs : EventArgs
        {
            public ScreenEventArgs(Screen screen)
            {
                Screen = screen;
            }

            public Screen Screen { get; }
        }

        public event EventHandler<ScreenEventArgs> ScreenChanged;

        [JsonIgnore]
        public Screen SelectedScreen
        {
            get => selectedScreen ?? Screens.FirstOrDefault();
            set
            {
                if (selectedScreen == value)
                    return;
                selectedScreen = value;
                ScreenChanged?.Invoke(this, new ScreenEventArgs(value));
            }
        }

        /// <summary>
        /// Ties every screen and item to this dashboard and its editor (after loading or cloning).
        /// </summary>
        public void Init(EditorModel editor, bool editMode)
        {
            Editor = editor;
            FormulaEngine.DashboardSize = new System.Drawing.Size((int)BaseWidth, (int)BaseHeight);
            FormulaEngine.DashboardDirectory = editor?.FileName == null ? null : System.IO.Path.GetDirectoryName(editor.FileName);
            foreach (var screen in Screens)
                screen.Init(editor, this, editMode);
        }

        public Screen GetScreenById(Guid id)
        {
            return Screens.FirstOrDefault(i => i.ScreenId == id);
        }

        public Screen AddScreen(Screen screen = null)
        {
            screen ??= new Screen();
            screen.Name = GetNewName(screen, Screens, i => i.Name, screen.Name ?? "Screen");
            Screens.Add(screen);
            screen.Init(Editor, this, Editor?.IsEditMode == true);
            return screen;
        }

        /// <summary>
        /// baseName, or baseName followed by the first number that no other item of items is named with.
        /// </summary>
        public static string GetNewName<T>(T item, IEnumerable<T> items, Func<T, string> nameOf, string baseName)
        {
            var names = new HashSet<string>(items.Where(i => !Equals(i, item)).Select(nameOf).Where(n => n != null));
            if (!names.Contains(baseName))
                return baseName;
            int i = 1;
            while (names.Contains(baseName + i))
                i++;
            return baseName + i;
        }

        /// <summary>
        /// Removes an item from whichever screen or container holds it.
        /// </summary>
        public void Remove(IGDashItem item)
        {
            GetParentCollection(item)?.Remove(item);
        }

        public ObservableCollection<IGDashItem> GetParentCollection(IGDashItem item)
        {
            return Screens.SelectMany(s => s.GetAllChildItemsAndSelf()).OfType<ContainerItemBase>()
                .FirstOrDefault(c => c.Childrens.Contains(item))?.Childrens;
        }

        /// <summary>
        /// Computes the shown screen's items from the current game data and properties.
        /// </summary>
        public void UpdateData(GameData data)
        {
            SelectedScreen?.UpdateItems(data);
        }

        private void Navigate(Screen screen)
        {
            if (screen == null || screen == SelectedScreen)
                return;
            navigationHistory.Push(SelectedScreen);
            SelectedScreen = screen;
        }

        public void SelectNextScreen()
        {
            if (Screens.Count == 0)
                return;
            Navigate(Screens[(Screens.IndexOf(SelectedScreen) + 1) % Screens.Count]);
        }

        public void SelectPreviousScreen()
        {
            if (Screens.Count == 0)
                return;
            Navigate(Screens[(Screens.IndexOf(SelectedScreen) + Screens.Count - 1) % Screens.Count]);
        }

        public void SelectFirstActiveScreen()
        {
            Navigate(Screens.FirstOrDefault());
        }

        public void GotoScreen(string name)
        {
            Navigate(Screens.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Goes to the screen with this id; with clearNavigationHistory, "back" cannot return past it.
        /// </summary>
        public void GotoScreen(Guid screenId, bool clearNavigationHistory)
        {
            Navigate(GetScreenById(screenId));
            if (clearNavigationHistory)
                navigationHistory.Clear();
        }

        public void BackToPreviousScreen()
        {
            if (navigationHistory.Count > 0)
                SelectedScreen = navigationHistory.Pop();
        }

        /// <summary>
        /// Forgets the screens visited, so "back" has nowhere to go.
        /// </summary>
        public void CancelNavigation()
        {
            navigationHistory.Clear();
        }
    }
}
