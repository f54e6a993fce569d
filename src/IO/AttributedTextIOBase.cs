using System.IO;
using AudioNote.Util;

namespace AudioNote.IO
{
	/// <summary>
	/// Reads the anchored form of linked notes text: the text store's own serialisation, whose anchors
	/// (the ends of linked ranges) are character positions in the text.
	/// </summary>
	internal class AttributedTextIOBase
	{
		/// <summary>
		/// Creates the reader for this app's text format.
		/// </summary>
		public static AttributedTextIOBase Create()
		{
			return new AttributedTextIOBase();
		}

		/// <summary>
		/// Loads the text from its serialisation; <paramref name="richTextString"/> is the plain text, if the file holds it.
		/// </summary>
		public virtual void Read(RichTextStoreBase destination, Stream stream, string richTextString)
		{
			destination.LoadFromStream(stream);
			// The plain text is used only when the stream loaded nothing, so a non-empty store
			// keeps its loaded content.
			if (richTextString != null && destination.IsEmpty)
			{
				destination.PlainText = richTextString;
			}
		}

		/// <summary>
		/// Gets the character position of an anchor in the text that was read.
		/// </summary>
		public virtual int GetPositionOfAnchor(RichTextStoreBase destination, int anchor)
		{
			// Clamps the anchor to 0..TextLength; anchor 50 in a 20-character text gives 20, and
			// -3 gives 0.
			return System.Math.Max(0, System.Math.Min(anchor, destination.TextLength));
		}
	}
}
