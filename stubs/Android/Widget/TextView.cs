// Stand-in for Android's android.widget.TextView, EditText, Button, CompoundButton, Switch (Xamarin.Android binding): text and checked state, text events.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public class TextView : View
	{
		private string m_text = "";
		private Java.Lang.ICharSequence m_formatted;
		private Color m_textColor = Color.Black;
		private readonly Drawable[] m_compound = new Drawable[4];

		public TextView(Context context) : base(context)
		{
		}

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			string text = attrs?.GetAttributeValue(AttributeSet.AndroidNs, "text");
			if (text != null)
				m_text = ResourceTable.ResolveText(text) ?? "";
			string hint = attrs?.GetAttributeValue(AttributeSet.AndroidNs, "hint");
			if (hint != null)
				Hint = ResourceTable.ResolveText(hint);
			string color = attrs?.GetAttributeValue(AttributeSet.AndroidNs, "textColor");
			// Theme references (starting with ?) and colors that fail to parse leave the text
			// black here; Android resolves theme attributes.
			if (color != null && !color.StartsWith("?", StringComparison.Ordinal))
			{
				try
				{
					m_textColor = new Color(ResourceTable.ParseColor(color));
				}
				catch (Exception e) when (e is FormatException || e is Resources.NotFoundException)
				{
				}
			}
			string ime = attrs?.GetAttributeValue(AttributeSet.AndroidNs, "imeOptions");
			// Only a single action such as actionDone parses; a value with flags added leaves the
			// default, where Android sets each flag.
			if (ime != null && Enum.TryParse(ime.Replace("action", ""), true, out ImeAction action))
				ImeOptions = action;
		}

		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
		{
		}

		protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public virtual string Text
		{
			get => m_text;
			set => SetTextInternal(value ?? "", null);
		}

		public Java.Lang.ICharSequence TextFormatted
		{
			get => m_formatted ?? new Java.Lang.String(m_text);
			set => SetTextInternal(value?.ToString() ?? "", value);
		}

		public string Hint { get; set; }

		public int Length() => m_text.Length;

		public ImeAction ImeOptions { get; set; }

		public GravityFlags Gravity { get; set; }

		public float TextSize { get; set; } = 14;

		public int LineHeight => (int)(TextSize * 1.2f * Android.App.Device.DisplayMetrics.Density);

		public int MaxLines { get; set; } = int.MaxValue;

		public IMovementMethod MovementMethod { get; set; }

		public PaintFlags PaintFlags
		{
			get => Paint.Flags;
			set => Paint.Flags = value;
		}

		public TextPaint Paint { get; } = new TextPaint();

		public int CurrentTextColor => m_textColor.ToArgb();

		public ColorStateList TextColors => ColorStateList.ValueOf(m_textColor);

		public int SelectionStart { get; private set; }

		public int SelectionEnd { get; private set; }

		public event EventHandler<TextChangedEventArgs> BeforeTextChanged;

		public event EventHandler<TextChangedEventArgs> TextChanged;

		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

		public event EventHandler<EditorActionEventArgs> EditorAction;

		private void SetTextInternal(string text, Java.Lang.ICharSequence formatted)
		{
			Replace(0, m_text.Length, text, formatted);
		}

		/// <summary>Replaces the characters from start to end with the inserted text (the cursor after it); the text events carry the edit's start and lengths.</summary>
		private protected void Replace(int start, int end, string inserted, Java.Lang.ICharSequence formatted)
		{
			string old = m_text;
			string text = old.Substring(0, start) + inserted + old.Substring(end);
			BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(old), start, end - start, inserted.Length));
			m_text = text;
			m_formatted = formatted;
			// The cursor lands after the inserted text, so setting the whole text leaves it at the
			// end; Android puts an EditText's cursor at the start after setText.
			SelectionStart = SelectionEnd = start + inserted.Length;
			OnTextChanged(new Java.Lang.String(text), start, end - start, inserted.Length);
			TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(text), start, end - start, inserted.Length));
			AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new SpannableStringBuilder(text)));
		}

		protected virtual void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
		{
		}

		public void SetText(string text, BufferType type)
		{
			Text = text;
		}

		public void SetText(Java.Lang.ICharSequence text, BufferType type)
		{
			TextFormatted = text;
		}

		public void SetText(int resid)
		{
			Text = Context.Resources.GetString(resid);
		}

		public void SetTextColor(Color color)
		{
			m_textColor = color;
		}

		public void SetTextColor(ColorStateList colors)
		{
			// Only the default color is kept, so state colors such as pressed or disabled never
			// show, unlike Android.
			m_textColor = new Color(colors.DefaultColor);
		}

		public void SetTextSize(ComplexUnitType unit, float size)
		{
			// The unit is ignored and TextSize keeps the number as given, where Android converts
			// it to pixels.
			TextSize = size;
		}

		/// <summary>
		/// Both overloads do nothing here; Android applies the style's text attributes.
		/// </summary>
		public void SetTextAppearance(int resId)
		{
		}

		public void SetTextAppearance(Context context, int resId)
		{
		}

		public void SetSingleLine(bool singleLine)
		{
			MaxLines = singleLine ? 1 : int.MaxValue;
		}

		public void SetSelection(int index)
		{
			SelectionStart = SelectionEnd = index;
		}

		public void SetSelection(int start, int stop)
		{
			SelectionStart = start;
			SelectionEnd = stop;
		}

		public void SelectAll() => SetSelection(0, m_text.Length);

		public void Append(string text)
		{
			Text = m_text + text;
		}

		public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
		{
			m_compound[0] = left;
			m_compound[1] = top;
			m_compound[2] = right;
			m_compound[3] = bottom;
		}

		public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
		{
			Func<int, Drawable> d = id => id == 0 ? null : Context.Resources.GetDrawable(id);
			SetCompoundDrawablesWithIntrinsicBounds(d(left), d(top), d(right), d(bottom));
		}

		public Drawable[] GetCompoundDrawables() => (Drawable[])m_compound.Clone();

		/// <summary>The editor action key (Done, Next...), as the soft keyboard sends it; true if handled.</summary>
		public bool OnEditorAction(ImeAction actionCode)
		{
			if (EditorAction == null)
				return false;
			EditorActionEventArgs e = new EditorActionEventArgs(true, actionCode, null);
			EditorAction(this, e);
			return e.Handled;
		}

		public virtual bool OnKeyPreIme([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			return false;
		}

		public override string ToString() => base.ToString() + " \"" + m_text + "\"";

		public enum BufferType
		{
			Normal = 0,
			Spannable = 1,
			Editable = 2
		}

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
			{
				Handled = handled;
				ActionId = actionId;
				Event = e;
			}

			public bool Handled { get; set; }

			public ImeAction ActionId { get; }

			public KeyEvent Event { get; }
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
			Focusable = true;
		}

		public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Focusable = true;
		}

		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
		{
		}

		protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>
		/// A fresh copy on each read, so edits to it do not reach the view, unlike Android's live
		/// Editable.
		/// </summary>
		public IEditable EditableText => new SpannableStringBuilder(Text);

		/// <summary>The keyboard (input method) commits text at the cursor, replacing the selection, as one edit.</summary>
		public void CommitText(string text)
		{
			int start = Math.Clamp(Math.Min(SelectionStart, SelectionEnd), 0, Length());
			int end = Math.Clamp(Math.Max(SelectionStart, SelectionEnd), 0, Length());
			Replace(start, end, text, null);
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
			Clickable = true;
		}

		public Button(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Clickable = true;
		}

		public Button(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
		{
		}

		protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
	}

	public abstract class CompoundButton : Button
	{
		private bool m_checked;

		protected CompoundButton(Context context) : base(context)
		{
		}

		protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			m_checked = attrs?.GetAttributeBooleanValue(AttributeSet.AndroidNs, "checked", false) ?? false;
		}

		protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public virtual bool Checked
		{
			get => m_checked;
			set
			{
				if (m_checked == value)
					return;
				m_checked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public void Toggle() => Checked = !Checked;

		/// <summary>A tap toggles, then clicks.</summary>
		public override bool PerformClick()
		{
			// A disabled button ignores the call and returns false, and an enabled one returns
			// true even with no click listener; Android toggles either way and returns whether a
			// listener ran.
			if (!Enabled)
				return false;
			Toggle();
			base.PerformClick();
			return true;
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked)
			{
				IsChecked = isChecked;
			}

			public bool IsChecked { get; }
		}
	}

	public class Switch : CompoundButton
	{
		public Switch(Context context) : base(context)
		{
		}

		public Switch(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected Switch(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
	}
}
