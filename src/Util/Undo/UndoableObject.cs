using System;
using System.Reflection;

namespace AudioNote.Util.Undo
{
	/// <summary>
	/// An <see cref="ObservableObject"/> whose tagged property changes can be undone: each change is reported as an
	/// undoable change (also as a chained event), with a step that sets the property back.
	/// </summary>
	internal abstract class UndoableObject : ObservableObject, IUndoable
	{
		/// <summary>
		/// Raised when a tagged property has changed; the step undoes the change.
		/// </summary>
		public event EventHandler<UndoableChangeEventArgs> UndoableChange;

		/// <summary>
		/// Raises the base notifications, then reports the change as an undoable change.
		/// </summary>
		/// <param name="e">PropertyChangedEventArgs.</param>
		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			// Base notifications go out first, so listeners see the new value before the change is
			// offered for undo.
			base.OnPropertyChanged(e);

			// Forced updates and changes with no property are not recorded, since the undo step
			// needs a PropertyInfo to set.
			if (!e.IsForcedUpdate && e.Property != null)
				OnUndoableChange(new UndoableChangeEventArgs(new PropertyChangeUndoStep(this, e.Property, e.OldValue, e.NewValue)));
		}

		/// <summary>
		/// Raises the <see cref="UndoableChange"/> event, and the ChainedEvent event with it.
		/// </summary>
		/// <param name="e">UndoableChangeEventArgs.</param>
		protected virtual void OnUndoableChange(UndoableChangeEventArgs e)
		{
			if (UndoableChange != null)
				UndoableChange(this, e);

			// The chained event is raised whether or not any handler is attached to
			// UndoableChange.
			OnChainedEvent(new ChainedEventArgs(this, e));
		}

		/// <summary>
		/// Sets a property back to its old value, or again to its new value.
		/// </summary>
		class PropertyChangeUndoStep : UndoStep
		{
			object m_owner;
			PropertyInfo m_property;
			object m_oldValue;
			object m_newValue;

			/// <summary>
			/// The owner and both values are kept as given. Undo and Redo write them back through
			/// the property setter, so the property must be writable.
			/// </summary>
			public PropertyChangeUndoStep(object owner, PropertyInfo property, object oldValue, object newValue)
			{
				m_owner = owner;
				m_property = property;
				m_oldValue = oldValue;
				m_newValue = newValue;
			}

			public override void Undo()
			{
				// The null index argument means a non-indexed property.
				m_property.SetValue(m_owner, m_oldValue, null);
			}

			public override void Redo()
			{
				m_property.SetValue(m_owner, m_newValue, null);
			}
		}
	}
}
