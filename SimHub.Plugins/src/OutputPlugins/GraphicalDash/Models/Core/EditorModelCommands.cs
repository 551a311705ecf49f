using System;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// The editor's changes to a dashboard, made so they can be undone.
    /// </summary>
    public partial class EditorModelCommands
    {
        private readonly EditorModel editor;

        public EditorModelCommands(EditorModel editor)
        {
            this.editor = editor;
        }

        public Stack<UndoItem> UndoStack { get; } = new Stack<UndoItem>();

        // The undo stack's size when each open undo group began (innermost on top).
        private readonly Stack<int> groupStarts = new Stack<int>();

        /// <summary>
        /// Sets a property through setter and records how to put the old value back. With
        /// grouped, the change is undone together with the one recorded before it (inside an open
        /// undo group, only one recorded in that group).
        /// </summary>
        public void ItemChangePropertyValue(Action<object> setter, object oldValue, object newValue, bool grouped = false)
        {
            setter(newValue);
            if (Equals(oldValue, newValue))
                return;
            if (grouped && UndoStack.Count > (groupStarts.Count > 0 ? groupStarts.Peek() : 0) && UndoStack.Peek() is UndoActionItem previous)
            {
                var before = previous.UndoAction;
                previous.UndoAction = () => { setter(oldValue); before(); };
            }
            else
            {
                UndoStack.Push(new UndoActionItem { UndoAction = () => setter(oldValue) });
            }
            editor.Modified = true;
        }

        /// <summary>
        /// Adds an item to a collection of the dashboard; undoing removes it.
        /// </summary>
        public void AddItem(ICollection<Models.IGDashItem> collection, Models.IGDashItem item)
        {
            collection.Add(item);
            UndoStack.Push(new UndoActionItem { UndoAction = () => collection.Remove(item) });
            editor.Modified = true;
        }

        /// <summary>
        /// The changes recorded until the returned object is disposed are undone in one step.
        /// </summary>
        public IDisposable UndoGroup(bool grouped = false)
        {
            var start = UndoStack.Count;
            groupStarts.Push(start);
            return new GroupScope(() =>
            {
                groupStarts.Pop();
                var actions = new List<UndoItem>();
                while (UndoStack.Count > start)
                    actions.Add(UndoStack.Pop());
                if (actions.Count > 0)
                    UndoStack.Push(new UndoActionItem { UndoAction = () => actions.ForEach(a => a.Rollback()) });
            });
        }

        private sealed class GroupScope : IDisposable
        {
            private Action end;

            public GroupScope(Action end)
            {
                this.end = end;
            }

            public void Dispose()
            {
                end?.Invoke();
                end = null;
            }
        }

        /// <summary>
        /// Refits the bounding box of the container holding a moved item.
        /// </summary>
        public static void UpdateBoundingBox(Models.DrawableItem target)
        {
            (target.ParentItem as Models.ContainerItemBase)?.UpdateBoundingBox();
        }

        /// <summary>
        /// True while Undo puts a recorded change back.
        /// </summary>
        public bool IsUndoing { get; private set; }

        public void Undo()
        {
            if (UndoStack.Count > 0)
            {
                IsUndoing = true;
                try
                {
                    UndoStack.Pop().Rollback();
                }
                finally
                {
                    IsUndoing = false;
                }
            }
        }
    }
}
