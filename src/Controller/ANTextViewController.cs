using System;

using AudioNote.Util;

namespace AudioNote.Controller
{
	/// <summary>
	/// Holds the text and read-only state of an editable text field for a controller, and passes them
	/// to the platform text view linked to it (which may come and go with its screen). Changes typed
	/// into the linked view are reported through <see cref="TextDidChange"/>.
	/// </summary>
	class ANTextViewController : ITextViewController
	{
		#region Data members

		ITextViewController m_textView;
		string m_text;
		bool m_readOnly;

		#endregion

		#region Events

		/// <summary>
		/// Raised when the text changes, typed or set.
		/// </summary>
		public event EventHandler<RichTextChangedEventArgs> TextDidChange;

		/// <summary>
		/// Raised when <see cref="ReadOnly"/> changes.
		/// </summary>
		public event EventHandler ReadOnlyChanged;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the platform text view showing this text. Attaching a view gives it the text and
		/// read-only state; detaching it keeps its text here.
		/// </summary>
		public ITextViewController LinkedTextView
		{
			get
			{
				return m_textView;
			}
			set
			{
				if (m_textView == value)
				{
					return;
				}

				if (m_textView != null)
				{
					// The text of the view being detached is kept.
					m_text = m_textView.Text;
					m_textView.TextDidChange -= TextView_TextDidChange;
					m_textView.ReadOnlyChanged -= TextView_ReadOnlyChanged;
				}

				m_textView = value;

				if (m_textView != null)
				{
					// The new view gets the text and read-only state before the handlers are
					// attached, so that set-up isn't reported as a change.
					m_textView.Text = m_text;
					m_textView.ReadOnly = m_readOnly;
					m_textView.TextDidChange += TextView_TextDidChange;
					m_textView.ReadOnlyChanged += TextView_ReadOnlyChanged;
				}
			}
		}

		/// <summary>
		/// Gets or sets the text.
		/// </summary>
		public string Text
		{
			get
			{
				if (m_textView != null)
				{
					// The linked view holds the current text.
					m_text = m_textView.Text;
				}
				return m_text;
			}
			set
			{
				// A null text is stored as "".
				var newText = value ?? "";
				if (m_textView != null)
				{
					// the view reports the change through its TextDidChange
					m_textView.Text = newText;
					m_text = m_textView.Text;
					return;
				}

				var oldLength = m_text.Length;
				m_text = newText;
				// Without a view the whole text counts as replaced: "abc" to "hello" reports 0, 5,
				// 2.
				OnTextDidChange(new RichTextChangedEventArgs(0, newText.Length, newText.Length - oldLength, false));
			}
		}

		/// <summary>
		/// Gets or sets whether the user can't edit the text.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return m_readOnly;
			}
			set
			{
				// Setting the same value raises nothing.
				if (m_readOnly == value)
				{
					return;
				}

				m_readOnly = value;

				if (m_textView != null)
				{
					// the view reports the change through its ReadOnlyChanged
					m_textView.ReadOnly = value;
				}
				else
				{
					OnReadOnlyChanged(new EventArgs());
				}
			}
		}

		#endregion

		#region Constructors

		public ANTextViewController()
		{
			m_textView = null;
			m_text = "";
			m_readOnly = false;
		}

		#endregion

		#region Methods

		protected virtual void OnTextDidChange(RichTextChangedEventArgs e)
		{
			TextDidChange?.Invoke(this, e);
		}

		protected virtual void OnReadOnlyChanged(EventArgs e)
		{
			ReadOnlyChanged?.Invoke(this, e);
		}

		void TextView_TextDidChange(object sender, RichTextChangedEventArgs e)
		{
			m_text = m_textView.Text;
			OnTextDidChange(e);
		}

		void TextView_ReadOnlyChanged(object sender, EventArgs e)
		{
			// The view's state is taken as it reports it.
			m_readOnly = m_textView.ReadOnly;
			OnReadOnlyChanged(e);
		}

		#endregion
	}
}
