/*
 * Undo entries for the dashboard editor: each UndoItem subclass keeps what it needs to restore an
 * earlier state and restores it in Rollback. GroupStart and GroupEnd restore nothing and only mark
 * boundaries within a sequence of entries.
 */
using System;
using System.Windows;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
	public class GroupEnd : UndoItem
	{
		public override void Rollback() { }
	}

	public class GroupStart : UndoItem
	{
		public override void Rollback() { }
	}

	public class UndoActionItem : UndoItem
	{
		public Action UndoAction { get; set; }

		public override void Rollback()
		{
			UndoAction();
		}
	}
	public abstract class UndoItem
	{
		public abstract void Rollback();
	}

	public class UndoMoveItem : UndoItem
	{
		public double NewLeft { get; set; }

		public double NewTop { get; set; }

		public double OldLeft { get; set; }

		public double OldTop { get; set; }

		public DrawableItem Target { get; set; }

		public override void Rollback()
		{
			Target.Top = OldTop;
			Target.Left = OldLeft;
			// Moving back also recomputes the item's bounding box, which resize rollback does not
			// do.
			EditorModelCommands.UpdateBoundingBox(Target);
		}
	}

	public class UndoPropertyChange : UndoItem
	{
		public object newValue;

		public object oldValue;

		public string PropertyName;

		public object Target;

		public UndoPropertyChange(object target, string propertyName, object newValue)
		{
			Target = target;
			PropertyName = propertyName;
			this.newValue = newValue;
			// The old value is read by reflection here, so the entry must be created before the
			// change is applied. A name that matches no public property makes GetProperty return
			// null, and this line then throws.
			oldValue = Target.GetType().GetProperty(PropertyName).GetValue(Target);
		}

		public void Apply()
		{
			Target.GetType().GetProperty(PropertyName).SetValue(Target, newValue);
		}

		public override void Rollback()
		{
			Target.GetType().GetProperty(PropertyName).SetValue(Target, oldValue);
		}
	}

	public class UndoResizeItem : UndoItem
	{
		public double NewHeight { get; set; }
		public double NewWidth { get; set; }
		public double OldHeight { get; set; }
		public double OldWidth { get; set; }

		public DrawableItem Target { get; set; }

		public override void Rollback()
		{
			Target.Width = OldWidth;
			Target.Height = OldHeight;
		}
	}
}
