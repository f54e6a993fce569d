/*
 * Holds the text in a StringBuilder and converts it to and from a minimal RTF form. All edits go
 * through ReplaceText(Range, string), which clamps the range, splices the text and calls
 * OnRichTextChanged with the new range and length change. GetRTFString writes a fixed header then
 * escaped text, and GetPlainText reads back only that layout, so Rtf, SetText and LoadFromStream
 * take text but no formatting from RTF. The inherited Attributes are carried along with the text
 * in Clone and CombineSectionText.
 */
using System;
using System.Text;
using System.Drawing;
using System.IO;

namespace AudioNote.Util
{	
	internal class SimpleRichTextStore : RichTextStoreBase
	{
		private StringBuilder strValue;
		
		public SimpleRichTextStore() : base()
		{
			strValue = new StringBuilder();
		}
		
		//
		// Basic text manipulation is done through here
		//
		
		public override void ReplaceText(string text, Range? replaceRange = null, XPFontBase font = null, XPFontStyle? style = null, Color? colour = null)
		{
			// A missing range means appending at the end of the text.
			if(replaceRange == null)
				replaceRange = new Range(this.TextLength, 0);

			ReplaceText(replaceRange.Value, text);
		}
		
		//
		// Properties
		//
		
		public override string Rtf
		{
			get
			{
				return GetRTFString();
			}
			
			set
			{
				SetText(null, value);
			}
		}
		
		public override string PlainText
		{
			get { return strValue.ToString(); }
			set { SetText(value, null); }
		}
		
		public override int TextLength
		{
			get { return strValue.Length; }
		}
		
		public override string UnderlyingText
		{
			get { throw new NotImplementedException(); }
		}
		
		public override bool IsEmpty
		{
			get { return strValue.Length == 0; }
		}
		
		//
		// Methods
		//
		
		public override object Clone()
		{
			SimpleRichTextStore str = new SimpleRichTextStore();
			
			str.PlainText = this.PlainText;
			// The clone's attributes are overwritten from position 0 with this store's attributes.
			str.Attributes.ReplaceAttributes(0, this.Attributes);
				
			return str;
		}
		
		public override void CombineSectionText(RichTextStoreBase otherStore)
		{
			int position = this.TextLength;
			ReplaceText(new Range(position, 0), otherStore.PlainText);
			// Attributes of the appended text are written from the old end, where that text
			// begins.
			this.Attributes.ReplaceAttributes(position, otherStore.Attributes);
		}
		
		public override void FinishEdit()
		{
		}
		
		public override Range GetParagraphRange(int position)
		{
			int start = position;

			// The paragraph runs from just after the previous newline up to, not including, the
			// next; in "ab\ncd" position 4 gives start 3 and end 5.
			while(start > 0 && strValue[start - 1] != '\n')
				--start;

			int end = position;
			
			while(end < strValue.Length && strValue[end] != '\n')
				++end;

			return Range.FromStartEnd(start, end);
		}
		
		public override string GetSubstring(Range range)
		{
			return this.strValue.ToString().Substring(range.Start, range.Length);
		}
		
		public override void LoadFromStream(Stream inputStream)
		{
			// ASCII is enough because the writer escapes every character above 127.
			string rtf = new StreamReader(inputStream, System.Text.Encoding.ASCII).ReadToEnd();
			PlainText = GetPlainText(rtf);
		}
		
		public override void PushText(int startIndex, RichTextStoreBase destStore)
		{
			throw new NotImplementedException();
		}
		
		public override void SaveToStream(Stream outputStream)
		{
			string rtf = GetRTFString();
			byte[] data = System.Text.Encoding.ASCII.GetBytes(rtf);
			outputStream.Write(data, 0, data.Length);
		}
		
		public override void SetText(string plainText, string rtf)
		{
			// Plain text wins when both are given; when both are null nothing changes.
			if(plainText == null && rtf != null)
				plainText = GetPlainText(rtf);
			if(plainText != null)
				ReplaceText(new Range(0, strValue.Length), plainText);
		}

		//
		// Private
		//
		
		public virtual void ReplaceText(Range range, string newText)
		{
			int oldTextLength = strValue.Length;
			
			int start = range.Start;
			int end = range.End;
			
			// Both ends are clamped into 0..text length, so out-of-range edits touch only existing
			// text.
			start = Math.Max(0, Math.Min(start, oldTextLength));
			end = Math.Max(0, Math.Min(end, oldTextLength));
			
			range = Range.FromStartEnd(start, end);
			
			strValue.Remove(range.Start, range.Length);
			strValue.Insert(range.Start, newText);
			
			Range newRange = new Range(range.Start, newText.Length);
			int lengthChange = newText.Length - range.Length;

			OnRichTextChanged(new RichTextChangedEventArgs(newRange, lengthChange, false));
		}
		
		private string GetRTFString()
		{
			StringBuilder rtf = new StringBuilder();
			
			rtf.AppendLine(@"{\rtf1\ansi\ansicpg1252");
			rtf.AppendLine(@"{\fonttbl\f0\fswiss\fcharset0 Helvetica;}");
			rtf.AppendLine(@"{\colortbl;\red255\green255\blue255;}");
			rtf.AppendLine(@"\pard\pardirnatural");
			rtf.AppendLine();

			char[] specialCharacters = new char[] { '\\', '{', '}' };
			bool isUnicode = false;
			string text = strValue.ToString().Replace("\r\n", "\n");

			foreach(char ch in text)
			{
				if(Array.IndexOf(specialCharacters, ch) >= 0)
				{
					rtf.Append(@"\");
					rtf.Append(ch);
				}
				else if(ch == '\n')
				{
					isUnicode = false;
					rtf.Append(@"\");
					rtf.Append(ch);
				}
				else if(ch < 128)
					rtf.Append(ch);
				else
				{
					if(!isUnicode)
					{
						rtf.Append(@"\uc0");
						isUnicode = true;
					}
					
					rtf.Append(@"\u");
					rtf.Append(((int)ch));
					rtf.Append(" ");
				}
			}
			
			rtf.Append(@"}");
			
			return rtf.ToString();
		}

		/// <summary>
		/// Reads back the text of an RTF string written by <see cref="GetRTFString"/>.
		/// </summary>
		private static string GetPlainText(string rtf)
		{
			const string bodyStart = @"\pardirnatural";
			int start = rtf.IndexOf(bodyStart, StringComparison.Ordinal);
			if(start < 0)
				return string.Empty;

			// The body starts after the header line and the empty line that follows it.
			start = rtf.IndexOf('\n', rtf.IndexOf('\n', start + bodyStart.Length) + 1) + 1;
			// The last closing brace ends the document and is excluded.
			int end = rtf.LastIndexOf('}');
			StringBuilder text = new StringBuilder();

			for(int i = start; i < end; i++)
			{
				char ch = rtf[i];
				if(ch != '\\')
				{
					text.Append(ch);
				}
				else if(string.CompareOrdinal(rtf, i + 1, "uc0", 0, 3) == 0)
				{
					i += 3;
				}
				else if(rtf[i + 1] == 'u')
				{
					int space = rtf.IndexOf(' ', i);
					text.Append((char)int.Parse(rtf.Substring(i + 2, space - i - 2)));
					i = space;
				}
				else
				{
					// Any other escape, such as an escaped brace, backslash or newline, yields the
					// next character literally.
					text.Append(rtf[++i]);
				}
			}

			return text.ToString();
		}
	}
}
