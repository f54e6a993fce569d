/*
 * Describes a range of a section's notes or imported text that carries a content link; changing
 * the link also rewrites the link attribute over that range in the matching text store.
 */
using System;
using AudioNote.Util;
using Range = AudioNote.Util.Range;

namespace AudioNote.Model
{
	internal class LinkedTextRange : LinkedContentItem
	{
		private LinkedContentTypes contentType;
		private Section section;
		private ContentLink link;

		public override LinkedContentTypes ContentType {
			get {
			    return contentType;
			}
		}

		public override Section Section {
			get {
				return section;
			}
		}

		public RichTextStoreBase TextStore {
			get {
				// Picks the store by content type; the constructor rejects any other type, so
				// built instances never reach the default branch.
				switch(contentType) {
					case LinkedContentTypes.NotesText:
						return section.NotesText;
					case LinkedContentTypes.ImportedNotesText:
						return section.ImportedNotesText;
					default:
						throw new InvalidOperationException();
				}
			}
		}

		public Range TextRange { get; private set; }
	
		public override ContentLink Link { 
			get {
				return link;
			}
			set {
				link = value;
				// Also writes the link over TextRange in the store, so the text itself carries it.
				this.TextStore.Attributes.SetAttributeForRange(this.TextRange, value);
			}
		}
		
		public LinkedTextRange(LinkedContentTypes contentType, Section section, Range textRange, ContentLink link)
		{
			if(contentType != LinkedContentTypes.ImportedNotesText &&
			   contentType != LinkedContentTypes.NotesText) {
				throw new ArgumentException("Content type must be imported or notes text", "contentType");
			}
			this.contentType = contentType;
			this.section = section;
			this.TextRange = textRange;
			this.link = link;
		}
	}
}
