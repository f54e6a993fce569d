using System;

namespace AudioNote.Controller
{
	/// <summary>
	/// A command a user can perform (a button, a menu item), with its enabled, visible, checked and text
	/// state. A platform action (a menu item, a view) can be linked to a controller's action: it then
	/// shows the linked action's state and performing it performs the linked action.
	/// </summary>
	internal class AbstractAction
	{
		#region Data members

		bool m_enabled;
		bool m_visible;
		bool m_checked;
		string m_text;
		AbstractAction m_linkedAction;

		#endregion

		#region Events

		/// <summary>
		/// Raised when the action is performed.
		/// </summary>
		public event EventHandler<UserActionEventArgs> ActionPerformed;

		/// <summary>
		/// Raised when <see cref="Enabled"/> changes.
		/// </summary>
		public event EventHandler EnabledChanged;

		/// <summary>
		/// Raised when <see cref="Visible"/> changes.
		/// </summary>
		public event EventHandler VisibleChanged;

		/// <summary>
		/// Raised when <see cref="Text"/> changes.
		/// </summary>
		public event EventHandler TextChanged;

		/// <summary>
		/// Raised when <see cref="Checked"/> changes.
		/// </summary>
		public event EventHandler CheckedChanged;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets whether the action can be performed.
		/// </summary>
		public virtual bool Enabled
		{
			get
			{
				return m_enabled;
			}
			set
			{
				// Each setter raises its event only on a real change, so assigning the current
				// value is silent and linked actions don't echo.
				if (m_enabled != value)
				{
					m_enabled = value;
					OnEnabledChanged(new EventArgs());
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the action is shown.
		/// </summary>
		public virtual bool Visible
		{
			get
			{
				return m_visible;
			}
			set
			{
				if (m_visible != value)
				{
					m_visible = value;
					OnVisibleChanged(new EventArgs());
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the action is shown as checked (selected).
		/// </summary>
		public bool Checked
		{
			get
			{
				return m_checked;
			}
			set
			{
				if (m_checked != value)
				{
					m_checked = value;
					OnCheckedChanged(new EventArgs());
				}
			}
		}

		/// <summary>
		/// Gets or sets the action's title.
		/// </summary>
		public string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				if (m_text != value)
				{
					m_text = value;
					OnTextChanged(new EventArgs());
				}
			}
		}

		/// <summary>
		/// Gets or sets the action this one stands for: this action takes its state and performs it.
		/// </summary>
		public AbstractAction LinkedAction
		{
			get
			{
				return m_linkedAction;
			}
			set
			{
				// Returning on the same action keeps the handlers below from being subscribed to
				// it twice.
				if (m_linkedAction == value)
				{
					return;
				}

				// The old action is unhooked first, so only the current linked action's changes
				// reach this one.
				if (m_linkedAction != null)
				{
					m_linkedAction.EnabledChanged -= LinkedAction_EnabledChanged;
					m_linkedAction.VisibleChanged -= LinkedAction_VisibleChanged;
					m_linkedAction.CheckedChanged -= LinkedAction_CheckedChanged;
					m_linkedAction.TextChanged -= LinkedAction_TextChanged;
				}

				m_linkedAction = value;

				if (m_linkedAction != null)
				{
					m_linkedAction.EnabledChanged += LinkedAction_EnabledChanged;
					m_linkedAction.VisibleChanged += LinkedAction_VisibleChanged;
					m_linkedAction.CheckedChanged += LinkedAction_CheckedChanged;
					m_linkedAction.TextChanged += LinkedAction_TextChanged;
					// The change events report only later changes, so the linked action's current
					// state is copied at once. The setters raise this action's own events only
					// where a value differs.
					LinkedAction_EnabledChanged(m_linkedAction, EventArgs.Empty);
					LinkedAction_VisibleChanged(m_linkedAction, EventArgs.Empty);
					LinkedAction_CheckedChanged(m_linkedAction, EventArgs.Empty);
					LinkedAction_TextChanged(m_linkedAction, EventArgs.Empty);
				}
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initialises a new, enabled and visible action.
		/// </summary>
		public AbstractAction()
		{
			// A new action starts enabled, visible, unchecked, with no text and no linked action.
			m_enabled = true;
			m_visible = true;
			m_checked = false;
			m_text = null;
			m_linkedAction = null;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Performs the action, if it is enabled: raises <see cref="ActionPerformed"/>, then performs the
		/// linked action.
		/// </summary>
		public void PerformAction()
		{
			// A disabled action raises nothing and doesn't forward to its linked action. A linked
			// action that is itself disabled also does nothing.
			if (!Enabled)
			{
				return;
			}

			OnActionPerformed(new UserActionEventArgs());

			if (m_linkedAction != null)
			{
				m_linkedAction.PerformAction();
			}
		}

		protected virtual void OnActionPerformed(UserActionEventArgs e)
		{
			ActionPerformed?.Invoke(this, e);
		}

		protected virtual void OnEnabledChanged(EventArgs e)
		{
			EnabledChanged?.Invoke(this, e);
		}

		protected virtual void OnVisibleChanged(EventArgs e)
		{
			VisibleChanged?.Invoke(this, e);
		}

		protected virtual void OnCheckedChanged(EventArgs e)
		{
			CheckedChanged?.Invoke(this, e);
		}

		protected virtual void OnTextChanged(EventArgs e)
		{
			TextChanged?.Invoke(this, e);
		}

		void LinkedAction_EnabledChanged(object sender, EventArgs e)
		{
			// The sender is always the linked action: these handlers are subscribed only on it, or
			// called with it directly when linking.
			Enabled = ((AbstractAction)sender).Enabled;
		}

		void LinkedAction_VisibleChanged(object sender, EventArgs e)
		{
			Visible = ((AbstractAction)sender).Visible;
		}

		void LinkedAction_CheckedChanged(object sender, EventArgs e)
		{
			Checked = ((AbstractAction)sender).Checked;
		}

		void LinkedAction_TextChanged(object sender, EventArgs e)
		{
			var text = ((AbstractAction)sender).Text;
			// A null text on the linked action leaves this action's own text in place.
			if (text != null)
			{
				Text = text;
			}
		}

		#endregion
	}
}
