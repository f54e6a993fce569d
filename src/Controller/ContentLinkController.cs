/*
 * Attaches the pending content link of the chunk being recorded to text typed and scribbles drawn
 * while recording. It listens to the document's text and scribble events and reads the link from
 * the record controller, creating it on first use. After the recorder delivers a chunk the link is
 * cleared, so the next access creates a new one. When not recording, edits at the start of a
 * paragraph get a null link instead.
 */
using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Util;

namespace AudioNote.Controller {
    internal class ContentLinkController {
        public AudioRecordController RecordController { get; private set; }
        public AudioNote.Model.Document Document { get; private set; }

        public ContentLinkController(AudioRecordController recordController,
                AudioNote.Model.Document document) {
            RecordController = recordController;
            Document = document;

            Document.TextChanged += Document_TextChanged;
            Document.ScribbleChanged += Document_ScribbleChanged;
        }

        /// <summary>
        /// Creating the link through the controller's setter also raises VirtualChunkUpdated.
        /// </summary>
        private ContentLink RecordingChunkLink {
            get {
                if (RecordController.VirtualChunkLink == null) {
                    RecordController.VirtualChunkLink = new ContentLink();
                }

                return RecordController.VirtualChunkLink;
            }
        }

        /// <summary>
        /// Formatting-only changes are ignored, so only inserted or removed text is considered.
        /// </summary>
        private void Document_TextChanged(object sender,
                RichTextChangedEventArgs e) {
            if (e.IsFormattingChange) {
                return;
            }

            RichTextStoreBase rtStore = (RichTextStoreBase)sender;
            Range affectedRange = e.AffectedRange;

            bool linkStart;
            ContentLink linkValue = null;

            // if attribute type is for some reason already overridden, do
            // nothing
            if (rtStore.OverrideTypingAttributes.ContainsKey(
                    typeof(AudioNote.Model.ContentLink))) {
                linkStart = false;
            }

            // while recording, apply link to all characters after and
            // including the first non-word character
            else if (RecordController.State == RecordingState.RECORDING) {
                // Only a single inserted character can start a link; pastes and deletions never
                // do. Typing 'a' at a paragraph start or after a space links that character.
                // Typing 'b' right after 'a', or typing a space or punctuation mark, does not.
                if (affectedRange.Length == e.LengthChange &&
                        affectedRange.Length == 1) {
                    char c = rtStore.GetSubstring(affectedRange)[0];

                    if (char.IsWhiteSpace(c) || char.IsPunctuation(c)) {
                        linkStart = false;
                    }
                    else if (rtStore.IsAtStartOfParagraph(
                            affectedRange.Start)) {
                        linkStart = true;
                    }
                    else {
                        Range prevChar = new Range(
                            affectedRange.Start - 1, 1);
                        char p = rtStore.GetSubstring(prevChar)[0];

                        if (char.IsWhiteSpace(p)) {
                            linkStart = true;
                        }
                        else {
                            linkStart = false;
                        }
                    }
                }
                else {
                    linkStart = false;
                }

                if (linkStart) {
                    linkValue = RecordingChunkLink;
                }
            }

            // if not recording, set link to null at the start of a paragraph
            // i.e. link to null after pressing enter
            else {
                // When not recording, any text change at a paragraph start clears the link on the
                // affected range.
                if (rtStore.IsAtStartOfParagraph(affectedRange.Start)) {
                    linkStart = true;
                    linkValue = null;
                }
                else {
                    linkStart = false;
                }
            }

            if (linkStart) {
                AttributeSequenceCollection attrSeqs = rtStore.Attributes;

                // Undo recording is suspended around the attribute change and resumed in finally
                // even if it throws.
                attrSeqs.SuspendUndo();

                try {
                    attrSeqs.SetAttributeForRange(affectedRange, linkValue);
                }
                finally {
                    attrSeqs.ResumeUndo();
                }
            }
        }

        private void Document_ScribbleChanged(object sender,
                ListChangedEventArgs<AttributedPath> e) {
            // Only insertions made while recording are linked, and every path in one insertion
            // gets the same link.
            if (e.ChangeType == ListChangeType.Insert &&
                    RecordController.State == RecordingState.RECORDING) {
                foreach (AttributedPath ap in e.NewItems) {
                    ap.Link = RecordingChunkLink;
                }
            }
        }
    }
}
