// Stand-in for Android's android.text package (Xamarin.Android binding): spannable text, Html, text change event args, input types, movement methods and spans.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Views;

namespace Android.Text
{
	[Flags]
	public enum SpanTypes
	{
		InclusiveExclusive = 17,
		InclusiveInclusive = 18,
		ExclusiveExclusive = 33,
		ExclusiveInclusive = 34
	}

	[Flags]
	public enum FromHtmlOptions
	{
		ModeLegacy = 0,
		ModeCompact = 63
	}

	public interface ISpanned : Java.Lang.ICharSequence
	{
		Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type);

		int GetSpanStart(Java.Lang.Object tag);

		int GetSpanEnd(Java.Lang.Object tag);
	}

	public interface ISpannable : ISpanned
	{
		void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);

		void RemoveSpan(Java.Lang.Object what);
	}

	public interface IEditable : ISpannable
	{
	}

	/// <summary>Text with spans (objects over character ranges).</summary>
	public class SpannableString : Java.Lang.Object, ISpannable
	{
		private readonly List<KeyValuePair<Java.Lang.Object, Tuple<int, int>>> m_spans = new List<KeyValuePair<Java.Lang.Object, Tuple<int, int>>>();

		public SpannableString(string source)
		{
			m_value = source ?? "";
		}

		public SpannableString(Java.Lang.ICharSequence source) : this(source?.ToString())
		{
			if (source is ISpanned spanned)
				foreach (Java.Lang.Object span in spanned.GetSpans(0, Length(), null))
					SetSpan(span, spanned.GetSpanStart(span), spanned.GetSpanEnd(span), SpanTypes.ExclusiveExclusive);
		}

		public int Length() => ((string)m_value).Length;

		/// <summary>
		/// The flags are not stored in this stub, while Android keeps them with each span.
		/// </summary>
		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
		{
			RemoveSpan(what);
			m_spans.Add(new KeyValuePair<Java.Lang.Object, Tuple<int, int>>(what, Tuple.Create(start, end)));
		}

		public void RemoveSpan(Java.Lang.Object what)
		{
			m_spans.RemoveAll(s => s.Key == what);
		}

		/// <summary>The spans overlapping [start, end), of the class (any class when null).</summary>
		public Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type)
		{
			return m_spans.Where(s => s.Value.Item1 < end && s.Value.Item2 > start || s.Value.Item1 == start)
				.Where(s => type == null || type.Type.IsInstanceOfType(s.Key)).Select(s => s.Key).ToArray();
		}

		public int GetSpanStart(Java.Lang.Object tag) => m_spans.Where(s => s.Key == tag).Select(s => s.Value.Item1).DefaultIfEmpty(-1).First();

		public int GetSpanEnd(Java.Lang.Object tag) => m_spans.Where(s => s.Key == tag).Select(s => s.Value.Item2).DefaultIfEmpty(-1).First();
	}

	/// <summary>
	/// This stub has no editing methods such as Append, Insert or Replace, which Android's builder
	/// provides.
	/// </summary>
	public class SpannableStringBuilder : SpannableString, IEditable
	{
		public SpannableStringBuilder(string text) : base(text)
		{
		}
	}

	/// <summary>Html.FromHtml: tags are dropped; each &lt;a href&gt; becomes a URLSpan over its text.</summary>
	public static class Html
	{
		/// <summary>
		/// Android turns tags such as b, i and font into style spans, but this stub keeps only
		/// links as spans and ignores flags.
		/// </summary>
		public static ISpanned FromHtml(string source, FromHtmlOptions flags)
		{
			List<Tuple<string, int, int>> links = new List<Tuple<string, int, int>>();
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			string pendingHref = null;
			int linkStart = 0;
			foreach (Match m in Regex.Matches(source ?? "", @"<(/?)(\w+)([^>]*)>|([^<]+)"))
			{
				if (m.Groups[4].Success)
				{
					text.Append(System.Net.WebUtility.HtmlDecode(m.Groups[4].Value));
					continue;
				}
				string tag = m.Groups[2].Value.ToLowerInvariant();
				bool closing = m.Groups[1].Value == "/";
				if (tag == "br" || (tag == "p" && closing))
					text.Append('\n');
				else if (tag == "a" && !closing)
				{
					pendingHref = Regex.Match(m.Groups[3].Value, "href\\s*=\\s*[\"']([^\"']*)").Groups[1].Value;
					linkStart = text.Length;
				}
				else if (tag == "a" && pendingHref != null)
				{
					links.Add(Tuple.Create(pendingHref, linkStart, text.Length));
					pendingHref = null;
				}
			}
			SpannableString result = new SpannableString(text.ToString());
			foreach (var link in links)
				result.SetSpan(new Style.URLSpan(link.Item1), link.Item2, link.Item3, SpanTypes.ExclusiveExclusive);
			return result;
		}

		public static ISpanned FromHtml(string source)
		{
			return FromHtml(source, FromHtmlOptions.ModeLegacy);
		}
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int beforeCount, int afterCount)
		{
			Text = text?.ToString();
			Start = start;
			BeforeCount = beforeCount;
			AfterCount = afterCount;
		}

		public string Text { get; }

		public int Start { get; }

		public int BeforeCount { get; }

		public int AfterCount { get; }
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable)
		{
			Editable = editable;
		}

		public IEditable Editable { get; }
	}

	public class TextPaint : Paint
	{
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod
	{
	}

	/// <summary>Makes links in a text view clickable.</summary>
	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		/// <summary>
		/// This stub's instance handles no touches, while Android's makes clickable spans respond
		/// to taps.
		/// </summary>
		public static IMovementMethod Instance { get; } = new LinkMovementMethod();
	}
}

namespace Android.Text.Style
{
	public abstract class CharacterStyle : Java.Lang.Object
	{
	}

	public abstract class ClickableSpan : CharacterStyle
	{
		public abstract void OnClick(View widget);
	}

	public class URLSpan : ClickableSpan
	{
		public URLSpan(string url)
		{
			URL = url;
		}

		public string URL { get; }

		/// <summary>Opens the link with an ACTION_VIEW intent.</summary>
		public override void OnClick(View widget)
		{
			widget.Context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(URL)));
		}
	}

	public class ForegroundColorSpan : CharacterStyle
	{
		public ForegroundColorSpan(Color color)
		{
			ForegroundColor = color.ToArgb();
		}

		public ForegroundColorSpan(int color)
		{
			ForegroundColor = color;
		}

		public int ForegroundColor { get; }
	}
}
