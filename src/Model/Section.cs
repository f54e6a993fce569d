using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using AudioNote.Util;
using AudioNote.Util.Undo;

namespace AudioNote.Model
{
	/// <summary>
	/// A section of a document which comprises an arbitrary set of chunks,
	/// notes text and an image.
	/// </summary>
	///
	/// <remarks>
	/// <para>NOTES</para>
	/// <para>There are two types of notes text:</para>
	/// <list type="bullet">
	///  <item><description>Regular notes text</description></item>
	///  <item><description>Imported notes text</description></item>
	/// </list>
	/// <para>
	/// The regular notes text is free for the user to edit.
	/// Imported notes text is read only and was imported from an older version
	/// of the app. A widget is shown separately for imported notes text, away from
	/// the editable text area. The regular notes text is not necessarily
	/// empty if there was imported text, but its attributes can be used for
	/// text links in the imported text.
	/// </para>
	/// <para/>
	/// <para>ATTRIBUTED IMAGE</para>
	/// <para>The image field contains an image, which can be set from a file
	/// or captured from the camera.</para>
	/// <para/>
	/// <para>SCRIBBLE</para>
	/// <para>The scribble is an experimental set of vectros paths that the
	/// user draws.</para>
	/// </remarks>
	class Section : UndoableObject, ICloneable, IListItem
	{
		#region Fields

		Document owner;
		Int32 index;
		UndoableList<Chunk> chunks;
		OptionalColour backgroundColour;

		RichTextStoreBase notesText;
		RichTextStoreBase importedNotesText;
		ImageSetBase imageSet;
		ExtRecords extData; // extra chunks/sections
		Scribble scribble;
		#endregion

		#region Properties

		/// <summary>
		/// Gets the owning document.
		/// </summary>
		public Document Owner {
			get { return owner; }
		}

		/// <summary>
		/// Gets the section's index in the owning document's collection.
		/// </summary>
		public Int32 Index {
			get { return index; }
		}

		/// <summary>
		/// Gets a value indicating whether there is audio data in this section.
		/// </summary>
		/// <value><c>true</c> if there are chunks; otherwise, <c>false</c>.</value>
		public Boolean HasChunks {
			get { return this.Chunks.Count > 0; }
		}

		/// <summary>
		/// Gets the chunk list.
		/// </summary>
		public IListEx<Chunk> Chunks {
			get { return chunks; }
		}

		/// <summary>
		/// Gets a value indicating whether this section's background colour is the standard.
		/// </summary>
		public Boolean IsDefaultBgColour {
			get {
				return backgroundColour.IsDefault;
			}
		}

		/// <summary>
		/// Tags used for undo.
		/// </summary>
		public enum Tags {
			ImageSet,
			OptBgColour,
			Scribble
		}

		/// <summary>
		/// Gets or sets the section's colour.
		/// Setting OptionalColour.Default resets the colour to the default.
		/// </summary>
		[Tag(Tags.OptBgColour)]
		public OptionalColour OptBgColour {
			get { return backgroundColour;  }
			set {
				var oldValue = backgroundColour;
				// Equals decides the comparison, so OptionalColour's own equality determines
				// whether a notification is raised.
				if(!oldValue.Equals(value)) {
					backgroundColour = value;
					NotifyPropertyChanged(Tags.OptBgColour, oldValue, value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the rich text box store containing text notes.
		/// </summary>
		/// <value>The notes text store.</value>
		public RichTextStoreBase NotesText {
			get {
				return this.notesText;
			}
			// The old store is unsubscribed and disowned before the new one is attached, so a
			// replaced store no longer forwards into this section. Unlike ImageSet and Scribble,
			// no PropertyChanged is raised.
			protected set {
				if(this.notesText != value) {
					if(this.notesText != null) {
						this.notesText.ChainedEvent -= object_ChainedEvent;
						this.notesText.SetOwner(null);
					}

					this.notesText = value;

					if(this.notesText != null) {
						this.notesText.ChainedEvent += object_ChainedEvent;
						this.notesText.SetOwner(this);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the imported notes text store.
		/// </summary>
		/// <value>The imported notes text store.</value>
		public RichTextStoreBase ImportedNotesText {
			get { return this.importedNotesText; }
			set {
				if(this.importedNotesText != value) {
					if(this.importedNotesText != null) {
						this.importedNotesText.ChainedEvent -= object_ChainedEvent;
						this.importedNotesText.SetOwner(null);
					}

					this.importedNotesText = value;

					if(this.importedNotesText != null) {
						this.importedNotesText.ChainedEvent += object_ChainedEvent;
						this.importedNotesText.SetOwner(this);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the scribble (experimental)
		/// </summary>
		/// <value>The scribble.</value>
		[Tag(Tags.Scribble)]
		public Scribble Scribble {
			get { return this.scribble; }
			set { 
				if(value == this.scribble)
					return;

				// The old scribble stops forwarding before the swap. A null value becomes a new
				// empty Scribble, so once constructed the field is never null.
				this.scribble.ChainedEvent -= object_ChainedEvent;
				var oldValue = this.scribble;
				if(value == null)
					value = new Scribble();
				this.scribble = value;
				this.scribble.ChainedEvent += object_ChainedEvent;
				this.NotifyPropertyChanged(Tags.Scribble, oldValue, this.scribble);
			}
		}
		/// <summary>
		/// Gets or sets the image set.
		/// </summary>
		/// <value>The image set.</value>
		[Tag(Tags.ImageSet)]
		public ImageSetBase ImageSet {
			get { return this.imageSet; }
			set {
				if(this.imageSet != value) {
					// A null value is replaced by a fresh image set, so this setter never stores
					// null.
					if(value == null)
						value = ImageSetBase.Create();

					var oldValue = this.imageSet;
					this.imageSet = value;
					NotifyPropertyChanged(Tags.ImageSet, oldValue, this.imageSet);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this section has image data.
		/// </summary>
		public Boolean HasImage {
			// The field can still be null, because Clone copies a null image set straight into the
			// field.
			get { return this.imageSet != null && this.imageSet.HasImage; }
		}

		/// <summary>
		/// Gets a value indiciating whether this section has scribble data.
		/// </summary>
		public Boolean HasScribble {
			get { 
				return this.scribble != null && !this.scribble.IsEmpty;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this section has image or scribble data.
		/// </summary>
		public Boolean HasImageOrScribble {
			get {
				return HasImage || HasScribble;
			}
		}

		/// <summary>
		/// Gets the duration of the section's audio.
		/// </summary>
		public TimeUnit Length { get; private set; }

		/// <summary>
		/// Gets the extended data chunks associated with this section.
		/// </summary>
		public ExtRecords ExtendedData { get { return extData; } }

		#endregion

		#region Constructor

		/// <summary>
		/// Constructs an empty section with no data.
		/// </summary>
		public Section()
		{
			Length = TimeUnit.Zero;
			this.backgroundColour = OptionalColour.Default;

			chunks = new UndoableList<Chunk>(this);
			chunks.ListChanged += chunks_ListChanged;

			chunks.ChainedEvent += object_ChainedEvent;

			// The text stores go through their setters to get subscribed and owned. The Scribble
			// setter reads the current scribble, so the first one is assigned to the field and
			// subscribed by hand. Assigning imageSet and scribble to fields means construction
			// raises no PropertyChanged for them.
			this.NotesText = RichTextStoreBase.Create(this);
			this.ImportedNotesText = RichTextStoreBase.Create(this);
			this.imageSet = ImageSetBase.Create();
			this.extData = new ExtRecords();
			this.scribble = new Scribble();
			this.scribble.ChainedEvent += object_ChainedEvent;
		}

		#endregion

		#region Misc

		/// <summary>
		/// Clone this instance.
		/// </summary>
		public object Clone()
		{
			// The new Section already holds default stores. Assigning through the setters detaches
			// them. Chunks are added through the list, so chunks_ListChanged rebuilds Length.
			// Owner is not copied.
			var result = new Section();
			// Assigning the field directly copies the colour without raising a notification.
			result.backgroundColour = this.backgroundColour;
			result.NotesText = (RichTextStoreBase)this.NotesText.Clone();
			result.ImportedNotesText = (RichTextStoreBase)this.ImportedNotesText.Clone();
			// A null image set stays null. A null Scribble passes through the setter and becomes
			// an empty one, raising PropertyChanged on the clone.
			result.imageSet = (ImageSetBase)this.imageSet?.Clone();
			result.Scribble = (Scribble)this.Scribble?.Clone();

			result.extData = new ExtRecords(extData); //copy 'cause no further decoding needed

			foreach(var chunk in chunks) {
				result.chunks.Add((Chunk)chunk.Clone());
			}

			return result;
		}

		/// <summary>
		/// Determines whether this instance has any extended data.
		/// </summary>
		/// <returns><c>true</c> if this instance has any extended data; otherwise, <c>false</c>.</returns>
		/// <param name="includeAll">If <c>true</c>, checks for <i>any</i> extra data.
		/// Otherwise, checks for any data that can't be decoded.</param>
		public Boolean HasExtendedData(Boolean includeAll)
		{
			// This returns true if the section's own records or any chunk's records qualify, and
			// stops at the first match.
			if(extData.HasExtendedData(includeAll))
				return true;

			foreach(var chunk in chunks) {
				if(chunk.HasExtendedData(includeAll))
					return true;
			}

			return false;
		}

		#endregion

		#region Event handling

		void IListItem.SetOwner(object owner)
		{
			// An owner that is not a Document leaves Owner null.
			this.owner = owner as Document;
		}

		void IListItem.SetIndex(int index)
		{
			this.index = index;
		}
		#endregion

		#region Links

		/// <summary>
		/// Returns an enumerator over the audio chunks that have the specified **ContentLink** and which have links.
		/// </summary>
		/// <returns>The linked chunks.</returns>
		/// <param name="link">The link subject to be searched for. This may be null if a arbitrary link is sought.</param>
		public IEnumerable<Chunk> GetLinkedChunks(ContentLink link)
		{
			foreach(var chunk in chunks) {
				// A null link matches any chunk that has a link. Chunks without a link are never
				// returned.
				if(chunk.Link != null && (chunk.Link == link || link == null)) {
					yield return chunk;
				}
			}
		}

		/// <summary>
		/// Returns an enumerator over the text ranges inside the Notes Text that have the specified
		/// **ContentLink** and that are actually links.
		/// </summary>
		/// <returns>The linked notes text.</returns>
		/// <param name="link">The link subject to be searched for. This may be null if a arbitrary link is sought.</param>
		public IEnumerable<LinkedTextRange> GetLinkedNotesText(ContentLink link)
		{
			return GetLinkedText(link, LinkedContentTypes.NotesText, this.NotesText);
		}

		/// <summary>
		/// Returns an enumeration of the imported text ranges that have the specified **ContentLink** and that are actually links.
		/// </summary>
		/// <returns>The linked imported text.</returns>
		/// <param name="link">The link subject to be searched for. This may be null if a arbitrary link is sought.</param>
		public IEnumerable<LinkedTextRange> GetLinkedImportedText(ContentLink link)
		{
			return GetLinkedText(link, LinkedContentTypes.ImportedNotesText, this.ImportedNotesText);
		}

		/// <summary>
		/// Returns an enumeration of the scribble items that have the specified **ContentLink** and that are actually links.
		/// </summary>
		/// <returns>The linked paths.</returns>
		/// <param name="link">The link subject to be searched for. This may be null if a arbitrary link is sought.</param>
		public IEnumerable<LinkedAttributedPath> GetLinkedPaths(ContentLink link)
		{
			foreach(var path in this.Scribble.AllAttributedPaths) {
				if(path.Link != null && (path.Link == link || link == null)) {
					yield return new LinkedAttributedPath(this, this.Scribble, path);
				}
			}
		}

		/// <summary>
		/// Returns an enumerator over all content with a selected **ContentLink**, no matter what type of content it is. 
		/// </summary>
		/// <returns>The linked content.</returns>
		/// <param name="link">The link subject to be searched for. This may be null if a arbitrary link is sought.</param>
		public IEnumerable<LinkedContentItem> GetAllLinkedContent(ContentLink link)
		{
			// The content is yielded lazily in this order: chunks, notes text, imported text, then
			// scribble paths and pins.
			foreach(var chunk in GetLinkedChunks(link)) {
				yield return new LinkedChunk(this, chunk);
			}
			foreach(var notesTextItem in GetLinkedNotesText(link)) {
				yield return notesTextItem;
			}
			foreach(var importedItem in GetLinkedImportedText(link)) {
				yield return importedItem;
			}
			foreach(var path in GetLinkedPaths(link)) {
				yield return path;
			}
		}

		/// <summary>
		/// Helper method which searches the contents of the given text store for ranges which have the specified **ContentLink**.
		/// </summary>
		/// <returns>The linked text.</returns>
		/// <param name="link">The link subject to be searched for. This may be null if a arbitrary link is sought.</param>
		/// <param name="type">Type.</param>
		/// <param name="textStore">Text store.</param>
		protected IEnumerable<LinkedTextRange> GetLinkedText(ContentLink link, LinkedContentTypes type, RichTextStoreBase textStore)
		{
			foreach(var kvp in textStore.Attributes.GetAttributeRanges<ContentLink>()) {
				if(kvp.Value != null && (kvp.Value == link || link == null)) {
					yield return new LinkedTextRange(type, this, kvp.Key, kvp.Value);
				}
			}
		}

		#endregion

		#region Chunk List event handling


		/// <summary>
		/// Length is a running total of the chunks' TotalLength. For example, inserting 10s and 5s
		/// chunks gives 15s, and removing the 5s chunk leaves 10s. Change types not handled here
		/// leave Length unchanged.
		/// </summary>
		void chunks_ListChanged(object sender, ListChangedEventArgs<Chunk> e)
		{
			switch(e.ChangeType) {
				case ListChangeType.InsertedItems:
					foreach(var node in e.NewItems) {
						this.Length += node.TotalLength;
					}
					break;
				case ListChangeType.RemovedItems:
					// Once the list is empty, Length is set to zero outright rather than
					// subtracting the removed chunks.
					if(chunks.Count == 0)
						this.Length = TimeUnit.Zero;
					else {
						foreach(var node in e.OldItems) {
							this.Length -= node.TotalLength;
						}
					}
					break;
				case ListChangeType.ReplacedItem:
					this.Length -= e.OldItem.TotalLength;
					this.Length += e.NewItem.TotalLength;
					break;
				default:
					break;
			}
		}
		#endregion

	    #region RichTextStore event handling

	    /// <summary>
	    /// Chained events from the chunks, both text stores and the scribble all pass on through
	    /// OnChainedEvent.
	    /// </summary>
	    private void object_ChainedEvent(object sender, ChainedEventArgs e)
	    {
	        OnChainedEvent(e);
	    }

	    #endregion
	}
}
