using System.Linq;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using Xunit;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// The dashboard editor's commands on the selection, each undone in one step.
    /// </summary>
    public class EditorCommandsTests
    {
        private static (EditorModel, Screen) NewDashboard(params string[] names)
        {
            // An empty dashboard whose selected screen receives the items.
            var model = EditorModel.GetEmptyModel(null, true);
            var screen = model.Dashboard.SelectedScreen;
            foreach (var name in names)
                screen.AddItem(new TextItem { Name = name });
            return (model, screen);
        }

        [Fact]
        public void GroupedChangeInAnUndoGroupIsUndoneWithThatGroupOnly()
        {
            var commands = new EditorModel().Commands;
            int a = 0, b = 0;
            commands.ItemChangePropertyValue(x => a = (int)x, 0, 1);
            using (commands.UndoGroup())
                commands.ItemChangePropertyValue(x => b = (int)x, 0, 1, true);

            // The first Undo reverts only the change made inside the group, so b goes back to 0
            // while a stays 1.
            commands.Undo();
            Assert.Equal((1, 0), (a, b));
            commands.Undo();
            Assert.Equal((0, 0), (a, b));
        }

        [Fact]
        public void CutThenPasteGivesACopyAndEachUndoesInOneStep()
        {
            var (model, screen) = NewDashboard("A");
            var a = screen.Items.Single();
            screen.SetSelectedItem(a);

            model.Commands.Cut(false);
            Assert.Empty(screen.Items);
            // Paste inserts a new item with the cut item's name and selects it.
            model.Commands.Paste(false);
            var pasted = Assert.Single(screen.Items);
            Assert.Equal("A", pasted.Name);
            Assert.NotSame(a, pasted);
            Assert.True(pasted.IsSelected);

            // Undoing the paste removes the copy. Undoing the cut then restores the very same
            // instance, not a copy.
            model.Commands.Undo();
            Assert.Empty(screen.Items);
            model.Commands.Undo();
            Assert.Same(a, Assert.Single(screen.Items));
        }

        [Fact]
        public void LayerFromSelectionTakesThePlaceOfItsFirstItemAndUndoPutsThemBack()
        {
            var (model, screen) = NewDashboard("A", "X", "B");
            foreach (var item in screen.Items.Where(i => i.Name != "X"))
                item.IsSelected = true;

            // The layer takes A's place at index 0 and X stays after it. The children keep their
            // order, A then B.
            model.Commands.CreateLayerFromSelection();

            Assert.Equal(new[] { "Layer", "X" }, screen.Items.Select(i => i.Name));
            Assert.Equal(new[] { "A", "B" }, ((Layer)screen.Items[0]).Childrens.Select(i => i.Name));
            model.Commands.Undo();
            Assert.Equal(new[] { "A", "X", "B" }, screen.Items.Select(i => i.Name));
        }
    }
}
