using System;
using System.Collections.Generic;
using System.IO;
using AudioNote.Model;
using AudioNote.Properties;
using AudioNote.Util;

namespace AudioNote.IO
{
    /// <summary>
    /// Represents a Resonant Audio Notes document file.
    /// </summary>
    /// <remarks>
    /// This implements the newer RAN format, which supports links to external audio media 
    /// in addition to embedded WAV data.
    /// </remarks>
    internal class RANDocumentFile : DocumentFileBase
    {
        /// <summary>
        /// Constructs the object to represent a document.
        /// </summary>
        /// <param name="mobileMode">
        /// true if this object should represent a mobile RAN document,
        /// or false for a desktop RAN document.
        /// </param>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="stream">The stream that provides the file content.</param>
        public RANDocumentFile( bool mobileMode, string fileName, Stream stream )
            : this( mobileMode, fileName, stream, true )
        {
        }

        /// <summary>
        /// Constructs the object to represent a document.
        /// </summary>
        /// <param name="mobileMode">
        /// true if this object should represent a mobile RAN document,
        /// or false for a desktop RAN document.
        /// </param>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="stream">The stream that provides the file content.</param>
        /// <param name="crossPlatform">
        /// true if the RAN file needs to be a cross-platform file, or false
        /// if the file just has to run on the local platform.
        /// </param>
        public RANDocumentFile( bool mobileMode, string fileName, Stream stream, bool crossPlatform )
        {
            // Must be set first, because FormatVersion and FileMagic below read it.
            MobileMode = mobileMode;
            AllowExtract = true;
            AllowCompact = true;
            if( fileName != null )
            {
                fileName = PlatformUtilsBase.SharedInstance.GetFullPath( fileName );
            }
            this.fileName = fileName;
            this.stream = stream;
            // Reader and writer share this stream and its position, so one must be flushed before
            // the other reads or seeks.
            binaryReader = new BinaryReader( stream );
            ranReader = new RANReader( binaryReader, fileName, FormatVersion );
            recoveryMode = false;

            // A read-only stream gets no writer. Every write path checks CanWrite before touching
            // ranWriter.
            if( stream.CanWrite )
            {
                binaryWriter = new BinaryWriter( stream );
                ranWriter = new RANWriter( binaryWriter, fileName, FileMagic, FormatVersion );
                ranWriter.CrossPlatform = crossPlatform;
            }
            else
            {
                binaryWriter = null;
                ranWriter = null;
            }

            writeDocument = null;
            embeddedAudio = new List<EmbedInfo>();
        }


        /// <summary>
        /// True to ignore parts of the save and/or load process that aren't essential.
        /// </summary>
        public bool RecoveryMode
        {
            get { return recoveryMode; }
            set { recoveryMode = value; }
        }


        /// <inheritdoc/>
        public override System.IO.Stream Stream
        {
            get { return stream; }
        }


        /// <inheritdoc/>
        public override IFileFormat FileFormat
        {
            get
            {
                return (MobileMode ? mRANFileFormat.Format : RANFileFormat.MixedFormat);
            }
        }


        /// <inheritdoc/>
        public override string FilePath
        {
            get { return fileName; }
        }


        /// <inheritdoc/>
        public override IProgressiveOperation BeginReadDocument()
        {
            // Skip the header, then see if we have an embedded audio section.  If so, return a progressive operation that
            // extracts it.
            ranReader.RecoveryMode = RecoveryMode;
            // The position is left after the header. CheckForEmbeddedAudio rewinds anyway.
            ranReader.BeginRead();

            try
            {
                return CheckForEmbeddedAudio();
            }
            catch( EndOfStreamException )
            {
                // A file cut short anywhere before the audio length ends up here as a damaged-file
                // error.
                throw new FileFormatException( Resources.ErrFileDamaged );
            }
        }


        /// <inheritdoc/>
        public override void EndReadDocument( Document document )
        {
            try
            {
                // Malformed data surfaces as ArgumentException or EndOfStreamException, and both
                // are reported as a damaged file.
                ReadDocumentContent( document );
            }
            catch( ArgumentException )
            {
                throw new FileFormatException( Resources.ErrFileDamaged );
            }
            catch( EndOfStreamException )
            {
                throw new FileFormatException( Resources.ErrFileDamaged );
            }

            DidReadUnsupportedData = ranReader.DidReadUnsupportedExtData;
            // Records the file's state now, so the next BeginWriteDocument can tell whether
            // something else has written the file since.
            UpdateSavedFileInfo();
        }


        /// <inheritdoc/>
        public override void ReadDocumentInfo( out Model.Metadata metadata,
            out System.Collections.Generic.IList<AudioStore> audioStores )
        {
            // The order in the file is: header, embedded audio (an 8-byte length, then data),
            // metadata, external audio stores. The rest is read only by ReadDocumentText and
            // ReadDocumentContent.
            stream.Seek( 0, SeekOrigin.Begin );
            ranReader.ReadFileHeader();

            ranReader.SkipEmbeddedAudio();

            metadata = new Model.Metadata();
            ranReader.ReadMetadata( metadata, false );

            var tempAudioStores = new Dictionary<ushort, AudioStore>();
            ranReader.ReadExtAudioStores( tempAudioStores );

            // Only the stores are returned; the IDs they had in the file are dropped.
            audioStores = new List<AudioStore>( tempAudioStores.Values );
        }


        /// <inheritdoc/>
        public override Model.Metadata ReadDocumentInfo()
        {
            stream.Seek( 0, SeekOrigin.Begin );
            ranReader.ReadFileHeader();

            ranReader.SkipEmbeddedAudio();

            Model.Metadata metadata = new Model.Metadata();
            ranReader.ReadMetadata( metadata, false );

            return metadata;
        }


        /// <inheritdoc/>
        public override void ReadDocumentText( out Model.Metadata metadata,
            out System.Collections.Generic.IList<AudioStore> audioStores, 
            out string[] powerpointText, out string[] notesText, out string[] importedText )
        {
            // We need to read the header, so we'll just use that method.
            ReadDocumentInfo( out metadata, out audioStores );

            // We can read the other bits from the current stream position.
            notesText = ranReader.ReadSectionNotesText();
            // Relies on the position ReadDocumentInfo leaves, just after the external audio
            // stores. The section count comes from the notes text.
            powerpointText = ranReader.ReadSectionImagesText( notesText.Length );

            /// When using multi-file detaching, the "ImpTxt" property is stored in the RAN only
            /// when the text is different from the CSV file. To restore proper behaviour, text
            /// is read when no notes are available.
            importedText = ranReader.ReadImpTxtFromSectionProperties( notesText.Length );
        }


        /// <inheritdoc/>
        public override IProgressiveOperation BeginWriteDocument( Document document, bool allowClone )
        {
            // This also returns true when nothing was read or saved, or when the change can't be
            // told. Clearing the list then makes GetEmbedActions treat every referenced embedded
            // store as new and embed it again.
            if( CheckFileForExternalChanges() )
            {
            // Discard any temp audio stores because they won't be valid. The newer ones have been saved
            // externally anyway.
            embeddedAudio.Clear();
            }

            // Stored before the CanWrite check, and replaced by a clone further down when allowed.
            writeDocument = document;
            
            // If we cannot write, bail.
            if( !stream.CanWrite )
            {
                throw new NotSupportedException( Resources.ErrReadOnly );
            }

            ranWriter.RecoveryMode = recoveryMode;
            ranWriter.BeginWrite();
            
            // With the list empty and null returned, EndWriteDocument writes a zero-length
            // embedded section, so the saved file holds no embedded audio.
            if( recoveryMode )
            {
                // We don't embed any audio files in recovery mode, we just overwrite the file.

                embeddedAudio.Clear();
                
                return null;
            }
            else
            {
                // See if we need to set up an audio embedding process.

                // Determine which portions of the audio are still referenced.
                var refAudio = GetReferencedEmbeddedAudio( document );

                // Determine what embedding needs to be done.
                bool changed;
                // changed is true whenever anything has to be rewritten: an added, dropped,
                // re-ranged or temp-only store.
                List<EmbedInfo> embedActions = GetEmbedActions( refAudio, out changed );
                if( changed )
                {
                    // Something has changed, so we need to re-embed audio files.

                    // Note: we need to clone the document, so that if the user changes it while we're
                    // in the middle of an operation, we don't end up with an invalid structure and
                    // crash.
                    if( allowClone )
                    {
                        // The clone is what EndWriteDocument writes after the operation runs.
                        // Without it, edits made while embedding would be saved half-done.
                        writeDocument = (Document)document.Clone();
                    }

                    // The caller must run this operation before EndWriteDocument, which reuses the
                    // embedded section it writes.
                    return new EmbedAudioOperation( this, embedActions );
                }
                else
                {
                    // Nothing has changed, so we can write the file normally.
                    return null;
                }
            }
        }


        /// <inheritdoc/>
        public override void EndWriteDocument()
        {
            Document document = writeDocument;

            // Measured before anything is written. A zero-length stream means a new file.
            bool originalFileExists = (stream.Length > 0);
            IList<AudioStore> audioStores = document.GetAudioStores(); // maps from Chunk.AudioIndex to AudioStore

            Dictionary<AudioStore,ushort> storeToID = new Dictionary<AudioStore,ushort>(); // maps from AudioStore to ushort ID
            Dictionary<ushort,AudioStore> idToStore = new Dictionary<ushort,AudioStore>(); // maps from ushort ID to AudioStore

            // Embedded stores keep the IDs they were written with, so the audio segments still
            // point at them.
            foreach( EmbedInfo info in embeddedAudio )
            {
                storeToID[ info.AudioStore ] = info.ID;
                idToStore[ info.ID ] = info.AudioStore;
            }
            for( ushort i = 0; i < audioStores.Count; i++ )
            {
                // Stores not embedded, such as external files, get the lowest free ID.
                if( !storeToID.ContainsKey( audioStores[i] ) )
                {
                    ushort id = GetUnusedAudioStoreID( idToStore );
                    storeToID[ audioStores[i] ] = id;
                    idToStore[ id ] = audioStores[i];
                }
            }

            List<PDFPageRefInfo> pdfsInfo = PDFPageRefInfo.GetPDFPageRefs( document );
            // Pages no chunk references are left out of the written PDF data when extraction
            // succeeds.
            pdfsInfo = GetCompactedPDFPageRefs( pdfsInfo );
            ranWriter.PDFPageReferences = pdfsInfo;

            // For the moment, we just re-save the whole thing.  In the future, we should
            // write just the portion that's changed; this makes us much more robust in
            // the event of a system failure or disk-full condition, though.

            stream.Seek( 0, SeekOrigin.Begin );

            ranWriter.WriteFileHeader();
            // Pushes the header out so that the reader below reads from the right position.
            ranWriter.Flush();

            // If there is no previously-existing document version, then write an empty
            // embedded-audio section (we'll go back to it later when we know how big
            // it is).
            if( originalFileExists && !recoveryMode )
            {
                // The embedded section left by the last save or by EmbedAudioOperation is kept:
                // its length is read and its data skipped.
                long length = binaryReader.ReadInt64();
                stream.Seek( length, SeekOrigin.Current );
            }
            else
            {
                // A new file or recovery mode: an 8-byte zero length marks an empty audio section.
                WriteDummyEmbeddedAudioSection();
            }

            // This order has to match ReadDocumentContent, which reads the same parts in the same
            // order.
            ranWriter.WriteMetadata( document );
            ranWriter.WriteExtAudioStores( idToStore, document );
            ranWriter.WriteNotesPlainText( document );
            ranWriter.WriteSectionImagesText( document );
            ranWriter.WriteAllSectionProperties( document );
            ranWriter.WriteNotesRichText( document );

            Dictionary<AudioStore,AudioMapper> embeddedRanges = new Dictionary<AudioStore,AudioMapper>();

            foreach( EmbedInfo info in embeddedAudio )
            {
                // Only compacted stores have this set. It says where each kept range sits in the
                // compacted audio.
                if( info.ActualEmbeddedRanges != null )
                {
                    embeddedRanges[ info.AudioStore ] = info.ActualEmbeddedRanges;
                }
            }

            ranWriter.WriteAudioSegments( document, storeToID, embeddedRanges );

            ranWriter.Flush();

            stream.Flush();
            // Cuts off whatever remained from a longer earlier version of the file.
            stream.SetLength( stream.Position );
            // Pushes the data through the OS buffers, not just the stream's.
            PlatformUtilsBase.SharedInstance.FlushFileBuffers( stream );

            // Saves the new state, so that the next write doesn't mistake this save for an outside
            // change.
            UpdateSavedFileInfo();

            // Don't keep a reference around.
            ranWriter.PDFPageReferences = new PDFPageRefInfo[] {};
        }


        /// <inheritdoc/>
        public override void UpdateAudioFileLinks( IDictionary<string,string> replacements )
        {
            if( !stream.CanWrite )
            {
                throw new NotSupportedException( Resources.ErrReadOnly );
            }

            string tempOName = PlatformUtilsBase.SharedInstance.GetTempFileName();
            FileStream tempOFile = null;

            try
            {
                // FileMode.Open requires the file to exist already, so the temp name must point to
                // an existing file.
                tempOFile = new FileStream( tempOName, FileMode.Open, FileAccess.ReadWrite );

                // Get the start of the audio file section.  This is also the end of the audio store IDs list, which we 
                // need to update.
                stream.Seek( 0, SeekOrigin.Begin );
                ranReader.ReadFileHeader();
                ranReader.SkipEmbeddedAudio();
                ranReader.ReadMetadata( new Model.Metadata(), true );
                // The start of the external store list, where the new list is written later.
                long originalPosition = stream.Position;

                // Read the audio store IDs list.
                Dictionary<ushort,AudioStore> ids = new Dictionary<ushort,AudioStore>();
                ranReader.ReadExtAudioStores( ids );

                // Back up the original file.
                byte[] buffer = new byte[COPY_BUFFER_SIZE];

                // Copies everything after the store list, so that it can be put back after a list
                // of a different size.
                while( stream.Position < stream.Length )
                {
                    int count = stream.Read( buffer, 0, buffer.Length );
                    tempOFile.Write( buffer, 0, count );
                }

                tempOFile.Flush();

                // See if any of our file paths need replacing, and if so, update them.
                bool changed = false;
                foreach( AudioStore store in ids.Values )
                {
                    ExtFileAudioStore efStore = store as ExtFileAudioStore;
                    if( efStore != null )
                    {
                        // Update file name mapping
                        string newPath = null;

                        if( replacements.TryGetValue( efStore.FullPath, out newPath ) )
                        {
                            // A null replacement leaves that path unchanged.
                            if( newPath != null )
                            {
                                efStore.FullPath = newPath;
                                changed = true;
                            }
                        }
                    }
                }

                // If we made changes, let's rewrite the audio store IDs, then rewrite the original file.
                if( changed )
                {
                    // Seek back to the start of the audio file section.
                    stream.Seek( originalPosition, SeekOrigin.Begin );

                    // Overwrite the audio file list, retaining the same number of bytes.
                    ranWriter.WriteExtAudioStores( ids, null );
                    ranWriter.Flush();

                    // Copy back and truncate to remove any extra data.
                    tempOFile.Seek( 0, SeekOrigin.Begin );

                    while( tempOFile.Position < tempOFile.Length )
                    {
                        int count = tempOFile.Read( buffer, 0, buffer.Length );
                        stream.Write( buffer, 0, count );
                    }

                    stream.Flush();
                    // Truncates whatever the old list and tail left past the new end.
                    stream.SetLength( stream.Position );
                }
            }
            finally
            {
                if( tempOFile != null )
                {
                    tempOFile.Close();
                }
                // Runs after the close, since an open file often can't be deleted; it also runs
                // when an earlier step failed.
                File.Delete( tempOName );
            }
        }


        /// <summary>
        /// Closes the document and any resources used by it.
        /// </summary>
        public override void Close()
        {
            // Unlock the file.
            stream.Close();
        }


        /// <summary>
        /// Frees any unmanaged resources used by the object.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // Close errors are dropped, so that stream.Dispose and base.Dispose still run.
                stream.Close();
            }
            catch { }

            stream.Dispose();

            base.Dispose();
        }
        
        
        /// <summary>
        /// Gets a value indicating whether the file is read-only. This allows
        /// detecting the temp file, which is read-write.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                // Without a path, an existing file and a writable folder, the file counts as
                // read-only, whatever the stream allows.
                bool rval = true;

                // This check doesn't care whether recovery mode is on
                // and the file is writable
                if ( !string.IsNullOrEmpty( this.fileName ) &&
                    File.Exists( this.fileName ) &&
                    IsDirectoryWritable( Path.GetDirectoryName( this.fileName ) ) )
                {
                    // According to this, the recovery file can be read-only.
                    rval = !stream.CanWrite;
                }
                
                return rval;
            }
        }


        /// <summary>
        /// True if this object should represent a mobile RAN document.
        /// </summary>
        public bool MobileMode { get; private set; }

        
        /// <summary>
        /// Gets the file type magic for the current mode (mobile or desktop).
        /// </summary>
        protected byte[] FileMagic
        {
            get
            {
                return (!MobileMode ? RANFileFormat.FILE_MAGIC : mRANFileFormat.FILE_MAGIC );
            }
        }


        /// <summary>
        /// Gets the file format version for the current mode (mobile or desktop).
        /// </summary>
        protected byte[] FormatVersion
        {
            get
            {
                return (!MobileMode ? RANFileFormat.FORMAT_VERSION : mRANFileFormat.FORMAT_VERSION );
            }
        }

        /// <summary>
        /// Allow extraction of embedded audio when reading files, and thus
        /// allow sharing of the extracted audio across multiple documents.
        /// Default value is True.
        /// </summary>
        public bool AllowExtract { get; set; }


        /// <summary>
        /// Allow compacting embedded audio when writing files.
        /// Default value is True.
        /// </summary>
        public bool AllowCompact { get; set; }


        /// <summary>
        /// Writes a zero-length embedded-audio section, which is suitable for a file that has no
        /// embedded audio.
        /// </summary>
        protected void WriteDummyEmbeddedAudioSection()
        {
            // A zero length makes CheckForEmbeddedAudio return null, so no extraction is run on
            // read.
            binaryWriter.Write( (long)0 );
        }


        /// <summary>
        /// Reads and skips the embedded audio data section.
        /// </summary>
        protected void ReadEmbeddedAudioStores( Dictionary<ushort,AudioStore> audioStores )
        {
            long length = binaryReader.ReadInt64();
            stream.Seek( length, SeekOrigin.Current );
        }


        /// <summary>
        /// Updates the in-object record of the saved file info.
        /// </summary>
        protected void UpdateSavedFileInfo()
        {
            if( FilePath == null )
            {
                savedFileInfo = null;
            }
            else
            {
                savedFileInfo = new SavedFileInfo( FilePath );
            }
        }


        protected bool CheckFileForExternalChanges()
        {
            if( FilePath == null || savedFileInfo == null )
            {
                // Unknown counts as changed, which forces all embedded audio to be written again.
                return true;
            }

            SavedFileInfo newFileInfo = new SavedFileInfo( FilePath );
            bool? changed = savedFileInfo.HasChanged( newFileInfo );

            if( changed == null )
            {
                // HasChanged gives null when it can't compare; this is treated like a change.
                return true;
            }

            return changed.Value;
        }

        private IProgressiveOperation CheckForEmbeddedAudio()
        {
            // This can be called multiple times, so don't assume we're at the start of the file.
            stream.Seek( 0, SeekOrigin.Begin );

            ranReader.ReadFileHeader();

            // Determine whether we have an embedded audio section.
            long length = binaryReader.ReadInt64();
            // Zero means no embedded audio; only then is there nothing to extract.
            if( length > 0 )
            {
                return new ExtractAudioOperation( this );
            }
            else
            {
                return null;
            }
        }

        private void ReadDocumentContent( Document document )
        {
            stream.Seek( 0, SeekOrigin.Begin );

            // The whole document is replaced by what is in the file.
            document.Clear();

            // Maps from audio store ID, which is how the RAN tags individual pieces of audio (this is separate from the
            // segment/chunk audio index), to audio store.
            Dictionary<ushort,AudioStore> audioIDs = new Dictionary<ushort,AudioStore>();

            // Seeded with the stores extracted from the embedded section, so that segments can
            // point at them as well as at external files.
            foreach( EmbedInfo info in embeddedAudio )
            {
                audioIDs[ info.ID ] = info.AudioStore;
            }

            // Read the file magic.
            ranReader.ReadFileHeader();

            byte[] magic = (MobileMode ? mRANFileFormat.FILE_MAGIC : RANFileFormat.FILE_MAGIC);
            // A file of the other mode fails here, even though its header was read.
            if( !MiscUtils.ListsEqual( magic, ranReader.ReadFileMagic ) )
            {
                throw new FileFormatException( Resources.ErrIncorrectFormat );
            }

            // We've already extracted any embedded audio, so we can just skip the audio section.
            ranReader.SkipEmbeddedAudio();

            // Read metadata
            ranReader.ReadMetadata( document.Metadata, true );

            // Read indexed audio store list.
            ranReader.ReadExtAudioStores( audioIDs );

            // Now read the actual data for the document.
            string[] notesText = ranReader.ReadSectionNotesText();
            // The notes text sets the section count; every later read relies on it.
            for( int i = 0;  i < notesText.Length;  i++ )
            {
                document.Sections.Add( new Section() );
                document.Sections[i].NotesText.PlainText = notesText[i];
            }

            // One entry per section, but it is used only for sections that have an image.
            string[] powerpointText = ranReader.ReadSectionImagesText( document.Sections.Count );

            foreach( Section section in document.Sections )
            {
                ranReader.ReadSectionProperties( section );
            }
            
            // Unpack rich text attributes
            foreach ( Section section in document.Sections )
            {
                // The LinkedNotesText extension record decides how the rich text is read.
                if ( section.ExtendedData.ContainsKey( (byte)RANFileFormatBase.SectionExtRecord.LinkedNotesText ) )
                {
                    ranReader.ReadRichText( section.NotesText, true );
                }
                else
                {
                    ranReader.ReadRichText( section.NotesText, false );
                }
            }
            
            foreach ( Section section in document.Sections )
            {
                // Must follow the rich text read, which it builds on.
                ranReader.UnpackLinkedText( section );
            }

            for( int i = 0;  i < document.Sections.Count;  i++ )
            {
                Section section = document.Sections[i];
                if( section.HasImage )
                {
                    section.ImageSet.Text = powerpointText[i];
                }
            }

            ranReader.ReadAudioSegments( document, audioIDs );

            // Determine what parts of the audio are embedded.
            Dictionary<EmbeddedAudioStore,AudioMapper> refAudio = GetReferencedEmbeddedAudio( document );
            // Records which ranges of each embedded store are in use, so that an unchanged save
            // can Skip them.
            for( int i = 0;  i < embeddedAudio.Count;  i++ )
            {
                EmbedInfo info = embeddedAudio[i];

                EmbeddedAudioStore embedded = embeddedAudio[i].AudioStore as EmbeddedAudioStore;
                if( embedded != null )
                {
                    // An unreferenced store gets null, which never equals a mapper in
                    // GetEmbedActions.
                    refAudio.TryGetValue( embedded, out info.EmbeddedRanges );
                    // The struct is a copy, so it has to be put back into the list.
                    embeddedAudio[i] = info;
                }
            }
        }


        /// <summary>
        /// Per embedded store, every range [Offset, Offset + Length) used by some chunk. Chunks at
        /// 0–5 and 3–8 both add their ranges to the same mapper.
        /// </summary>
        Dictionary<EmbeddedAudioStore, AudioMapper> GetReferencedEmbeddedAudio( Document document )
        {
            var rval = new Dictionary<EmbeddedAudioStore, AudioMapper>();

            foreach ( Chunk chunk in document.AllChunks )
            {
                AudioSegmentRef segment = chunk.AudioSegment;

                if ( segment.AudioStore is EmbeddedAudioStore )
                {
                    EmbeddedAudioStore embedded = (EmbeddedAudioStore)segment.AudioStore;
                    AudioMapper offsetSet;

                    if ( !rval.TryGetValue( embedded, out offsetSet ) )
                    {
                        offsetSet = new AudioMapper();
                        rval[embedded] = offsetSet;
                    }

                    offsetSet.AddRange( segment.Offset, segment.Offset + segment.Length );
                }
            }

            return rval;
        }


        /// <summary>
        /// Works through embeddedAudio in file order. DoEmbed keeps only a leading run of Skip
        /// entries in place and writes everything from the first other action again.
        /// </summary>
        private List<EmbedInfo> GetEmbedActions( Dictionary<EmbeddedAudioStore,AudioMapper> refAudio, out bool changed )
        {
            List<EmbedInfo> embedActions = new List<EmbedInfo>();
            Dictionary<ushort,AudioStore> ids = new Dictionary<ushort, AudioStore>();

             // We're going to modify this, so have our own copy
            refAudio = new Dictionary<EmbeddedAudioStore, AudioMapper>( refAudio );

            // Default value is false, will be changed if any mobile documents encountered
            changed = false;

            // See which audio stores haven't changed. 
            foreach ( EmbedInfo info in embeddedAudio )
            {
                AudioMapper offsetSet;

                EmbeddedAudioStore embedded = info.AudioStore as EmbeddedAudioStore;

                // If not embedded, skip it
                if (embedded == null)
                {
                    // A store that isn't embedded (a mobile one) can't be written again. So once
                    // any earlier store has changed, it would have to be moved, and this is
                    // refused.
                    if(changed)
                    {
                        throw new InvalidOperationException("Attempted to embed mobile audio store");
                    }
                    EmbedInfo ai = info;
                    ai.Action = EmbedAction.Skip;
                    embedActions.Add(ai);

                    ids[info.ID] = info.AudioStore;
                    continue;
                }

                // See if it's still referenced.
                if( refAudio.TryGetValue( embedded, out offsetSet ) )
                {
                    EmbedInfo ai = info;
                    // Once an earlier store has changed, later ones move in the file, so they are
                    // written again even when their ranges are the same.
                    if (!changed && offsetSet.Equals(info.EmbeddedRanges) )
                    {
                        // It hasn't: there's no work to do.
                        ai.Action = EmbedAction.Skip;
                    }
                    else if ( offsetSet.Equals( info.TempRanges ) )
                    {
                        // It has, but it's only referenced by that temp audio, so we just
                        // need to embed that.
                        ai.Action = EmbedAction.Embed;
                        // Tell all other objects to change, so that they don't think they should skip()
                        changed = true;
                    }
                    else
                    {
                        // It has, so it needs re-embedding/re-compacting.
                        // If we allow compaction, then use it only if the file format is supported.
                        if ( AllowCompact && FormatSupportsCompaction( embedded.Format ) )
                        {    
                            ai.Action = EmbedAction.Compact;
                        }
                        else
                        {
                                ai.Action = EmbedAction.Embed;
                        }
                        changed = true;
                    }
                    ai.EmbeddedRanges = offsetSet;

                    embedActions.Add( ai );
                    ids[ info.ID ] = info.AudioStore;
                    // Whatever is left in refAudio after the loop is a store that wasn't embedded
                    // before.
                    refAudio.Remove( embedded );
                }
                else
                {
                    // It's no longer referenced, so we need to re-compact the file.
                    changed = true;
                }
            }

            // See if any new audio files were added.
            foreach( KeyValuePair<EmbeddedAudioStore,AudioMapper> audio in refAudio )
            {
                // New stores go after the existing ones and get the lowest free ID.
                EmbedInfo info = default( EmbedInfo );

                // Compact the file if compacting is allowed.
                info.Action = (AllowCompact ? EmbedAction.Compact : EmbedAction.Embed);
                info.AudioStore = audio.Key;
                info.EmbeddedRanges = audio.Value;
                info.EndOffset = 0;
                info.FileOffset = 0;
                info.ID = GetUnusedAudioStoreID( ids );
                info.TempRanges = new AudioMapper();

                embedActions.Add( info );
                ids[ info.ID ] = info.AudioStore;
                changed = true;
            }

            return embedActions;
        }

        private ushort GetUnusedAudioStoreID( Dictionary<ushort,AudioStore> audioStores )
        {
            // Tries Count first: with IDs 0, 1 and 2 that gives 3 at once. With IDs 0 and 2, 2 is
            // taken, so the scan finds 1.
            if( audioStores.Count <= ushort.MaxValue && !audioStores.ContainsKey( (ushort)audioStores.Count ) )
            {
                return (ushort)audioStores.Count;
            }
            else
            {
                for( ushort i = 0;  i < ushort.MaxValue;  i++ )
                {
                    if( !audioStores.ContainsKey( i ) )
                    {
                        return i;
                    }
                }
            }

            // This should not be possible as we never have more than 65535 audio stores
            // and SaveAs() dialog will allow only one to be written at a time.
            // However.
            throw new FileFormatException( Resources.ErrMaxAudioFiles );
        }


        List<PDFPageRefInfo> GetCompactedPDFPageRefs( IEnumerable<PDFPageRefInfo> pdfsInfo )
        {
            var rval = new List<PDFPageRefInfo>();

            foreach( PDFPageRefInfo refInfo in pdfsInfo )
            {
                PDFDocumentBase pdfDoc = refInfo.SourcePDFDocument;

                int originalPageCount = pdfDoc.PageCount;
                IList<int> indexes = refInfo.ReferencedPageIndexes;
                PDFPageRefInfo newRefInfo;

                // A count equal to the page count is taken to mean that every page is referenced.
                if( indexes.Count == originalPageCount )
                {
                    // All pages are referenced. 
                    newRefInfo = refInfo;
                }
                else
                {
                    // Not all pages are referenced. We create a new PDFDocumentBase containing only
                    // the pages which we need. We then swap the original source with the new trimmed-down
                    // one. 
                    PDFDocumentBase newPDFDoc = null;

                    try
                    {
                        newPDFDoc = pdfDoc.ExtractPages( indexes );
                    }
                    catch( PDFException ex )
                    {
                        // If extraction fails, this is logged and the full source document is
                        // written instead.
                        Log.SharedInstance.LogException( Log.Severity.WARNING, ex );
                    }

                    if( newPDFDoc == null )
                    {
                        newRefInfo = refInfo;
                    }
                    else
                    {
                        newRefInfo = new PDFPageRefInfo( pdfDoc, indexes, newPDFDoc );
                    }
                }
                // Copied whichever way the reference was made.
                newRefInfo.AvoidCompactedDocument = pdfDoc.AvoidCompactingDocument;
                rval.Add( newRefInfo );
            }

            return rval;
        }


        private bool FormatSupportsCompaction( AudioFormat format )
        {
            return true;
        }


        private string fileName;
        private bool recoveryMode;
        private const int COPY_BUFFER_SIZE = 512 * 1024; // 512KB

        private Stream stream; // We only hold this so that we may ensure it gets closed.
        private BinaryReader binaryReader;
        private BinaryWriter binaryWriter;
        private RANReader ranReader;
        private RANWriter ranWriter;

        private Document writeDocument;

        private enum EmbedAction
        {
            Skip = 0,
            Embed,
            Compact,
        }

        private struct EmbedInfo
        {
            public ushort ID;
            public AudioStore AudioStore;
            public AudioMapper EmbeddedRanges; // may be null
            public AudioMapper ActualEmbeddedRanges; // may be null; only set during embedding
            public AudioMapper TempRanges; // may be null; ignore any range in here
            public long FileOffset; // actual position of the embed during saving; 0 if we don't know it yet
            public long EndOffset; // end of this embedding; 0 if we don't know it yet
            public EmbedAction Action;
        }

        List<EmbedInfo> embeddedAudio; // Always sorted by FileOffset
        SavedFileInfo savedFileInfo;


        /// <inheritdoc Publish="False"/>
        /// <summary>
        /// Helper class to write the embedded audio section, embedding audio chunk-by-chunk.
        /// </summary>
        private class EmbedAudioOperation : ProgressiveOperationBase
        {
            public EmbedAudioOperation( RANDocumentFile owner, List<EmbedInfo> embedActions )
            {
                this.owner = owner;
                this.stream = owner.stream;
                this.binaryReader = owner.binaryReader;
                this.binaryWriter = owner.binaryWriter;
                // The owner's list stays empty until DoEmbed replaces it with the finished actions
                // at its end.
                owner.embeddedAudio.Clear();
                this.embedActions = embedActions;
            }


            public override bool CanCancel
            {
                get { return false; }
            }


            public override void Start()
            {
                // Errors are reported through ErrorOccurred instead of being thrown on the pool
                // thread.
                ThreadBase.QueueThreadPoolWorkItem( delegate( object state )
                {
                    try
                    {
                        DoEmbed();
                    }
                    catch( Exception ex )
                    {
                        OnErrorOccurred( new ExceptionEventArgs( ex ) );
                        return;
                    }
                    OnComplete( new OperationCompletedEventArgs( null ) );
                } );
            }


            public override bool StartSync( out object result )
            {
                result = null;
                DoEmbed();

                return true; // Can't cancel, so...
            }


            public override void Cancel()
            {
            }


            private void DoEmbed()
            {
                // Write the new version of the header.
                binaryWriter.Seek( 0, SeekOrigin.Begin );
                // Rewrites the header first; the embedded section follows right after it.
                owner.ranWriter.WriteFileHeader();
                binaryWriter.Flush();

                // The embedded audio marker goes just after the header.  Reserve space for it, which we're going to
                // fill in after we've written all the data and know how big it is.
                long embeddedAudioLengthPos = stream.Position;
                // Placeholder for the section length, filled in after all the data is written.
                binaryWriter.Write( (long)0 );
                binaryWriter.Flush();

                long startPos = stream.Position;

                // Skip over any regions that we don't want to change.
                int i = embedActions.Count;
                // Data for a leading run of Skip actions is already in place, so writing starts at
                // the last one's EndOffset. If all actions are Skip, nothing is written.
                for( int j = 0;  j < embedActions.Count;  j++ )
                {
                    if( embedActions[j].Action == EmbedAction.Skip )
                    {
                        startPos = embedActions[j].EndOffset;
                    }
                    else
                    {
                        i = j;
                        break;
                    }
                }

                // Seek to just after the last piece we know we don't want to change.
                stream.Seek( startPos, SeekOrigin.Begin );

                for( int j = i;  j < embedActions.Count;  j++ )
                {
                    // Each action left gets an equal share of the progress. From i = 1 of 4
                    // actions, action 2 runs from 1/3 to 2/3.
                    float subStartProgress = (float)( j - i ) / (float)( embedActions.Count - i );
                    float subEndProgress = (float)( (j + 1) - i ) / (float)( embedActions.Count - i );

                    // It's a struct, so we have to pull it out and stick it back in.
                    EmbedInfo info = embedActions[j];
                    EmbedFile( ref info, subStartProgress, subEndProgress );
                    embedActions[j] = info;
                }

                // The 8 is the length field itself. A field at 100 with data ending at 1108 gives
                // 1000.
                long totalEmbeddedSize = stream.Position - embeddedAudioLengthPos - 8;
                stream.Seek( embeddedAudioLengthPos, SeekOrigin.Begin );
                binaryWriter.Write( totalEmbeddedSize );
                binaryWriter.Flush();
                // Leaves the position at the end of the section.
                stream.Seek( totalEmbeddedSize, SeekOrigin.Current );

                // Store this so that the rest of the writing process can access it.
                owner.embeddedAudio = embedActions;
            }


            /// <summary>
            /// Writes range data for a file embedding.
            /// </summary>
            /// <remarks>
            /// This writes all the data and updates our position records as appropriate, but
            /// still leaves our position at the end of the data just written.  We store information
            /// about the actual file position of the temp audio file and the original tempfile path
            /// that was written so that further writing can seek back to where they need to be.
            /// </remarks>
            private void EmbedFile( ref EmbedInfo embedInfo, float progStart, float progEnd )
            {
                bool removeTempFile = false;

                EmbeddedAudioStore embeddedStore = (EmbeddedAudioStore)embedInfo.AudioStore;
                string sourceName = embeddedStore.TempFilePath;

                // Compacting takes the first half of this action's progress and the copy takes the
                // second half.
                if( embedInfo.Action == EmbedAction.Compact )
                {
                    // The extension follows the store's format, so that the exporter writes that
                    // format.
                    string extension = AudioStore.ExtensionFromFormat( embedInfo.AudioStore.Format );
                    sourceName = PlatformUtilsBase.SharedInstance.GetTempFileName( null, extension );
                    CompactFile( ref embedInfo, progStart, (progStart + progEnd) / 2, sourceName );
                    removeTempFile = true;

                    progStart = (progStart + progEnd) / 2;
                }

                // Copy the file over, updating total progress as we go.
                FileStream tempFile = new FileStream( sourceName, FileMode.Open, FileAccess.Read );
                try
                {
                    // Write the file info.
                    embedInfo.FileOffset = stream.Position;

                    // The record layout is ID, format byte, name, extension records, data length,
                    // data. DoExtract reads the same order.
                    binaryWriter.Write( embedInfo.ID );

                    AudioFormat format = embedInfo.AudioStore.Format;
                    if( format == AudioFormat.UNKNOWN || !Enum.IsDefined( typeof( AudioFormat ), format ) )
                    {
                        throw new FileFormatException( Resources.ErrUnsupportedAudioFormat );
                    }

                    binaryWriter.Write( (byte)format );
                    binaryWriter.Write( embedInfo.AudioStore.Name );

                    ExtRecords extRecords = new ExtRecords( embedInfo.AudioStore.ExtendedData );
                    owner.ranWriter.PutAudioStoreExtData( extRecords, embedInfo.AudioStore );
                    owner.ranWriter.WriteExtensionRecords( extRecords );

                    binaryWriter.Write( tempFile.Length );
                    binaryWriter.Flush();

                    // Copy the file.
                    byte[]  buffer = new byte[COPY_BUFFER_SIZE];
                    while( tempFile.Position < tempFile.Length )
                    {
                        int count = tempFile.Read( buffer, 0, buffer.Length );
                        stream.Write( buffer, 0, count );

                        // Progress is linear in the bytes copied within this action's share.
                        Progress = progStart + (float)tempFile.Position / (float)tempFile.Length * ( progEnd - progStart );
                    }

                    // Skip with a known EndOffset lets the next save keep this data where it is.
                    embedInfo.Action = EmbedAction.Skip;
                    embedInfo.EndOffset = stream.Position;
                }
                finally
                {
                    try
                    {
                        tempFile.Close();
                    }
                    catch { } // Just in case it fails, we don't want that to mask any exception that gets thrown here.

                    if( removeTempFile )
                    {
                        // Remove the compacted file
                        try
                        {
                            File.Delete( sourceName );
                        }
                        catch { } // Just in case it fails, we don't want that to mask any exception that gets thrown here.
                    }
                }
            }


            /// <summary>
            /// Writes a compacted version of the designated file that includes the designated
            /// ranges.
            /// </summary>
            private void CompactFile( ref EmbedInfo embedInfo, float progStart, float progEnd, string tempFileName )
            {
                // Create a list of ranges we want to keep.
                var segments = new List<AudioSegmentRef>();
                // Each kept range becomes a segment; the exporter writes them one after another
                // into the temp file.
                foreach( TimeRange range in embedInfo.EmbeddedRanges.Ranges )
                {
                    AudioSegmentRef segment = new AudioSegmentRef( embedInfo.AudioStore, range.Start, range.Length );
                    segments.Add( segment );
                }

                // We're going to basically want to just create a new version of the audio file that
                // contains just those segments.
                var exporter = new AudioExporter( segments, tempFileName, embedInfo.AudioStore.Format, true ) {
                    IgnoreWAVLengthLimit = true,
                    AvoidOverlaps = true };
                object retVal;
                
                exporter.ProgressUpdated += delegate( object sender, EventArgs e )
                {
                    this.Progress = progStart + ( exporter.Progress * (progEnd - progStart) );
                };
                try
                {
                    exporter.StartSync( out retVal );
                }
                finally
                {
                    exporter.Dispose();
                }

                // The exporter's result maps the kept ranges to where they now sit in the
                // compacted audio.
                embedInfo.ActualEmbeddedRanges = (AudioMapper)retVal;
            }


            private RANDocumentFile owner;
            private Stream stream; // We only keep this and the buffers around so that they'll stick around as long as we need them.
            private BinaryReader binaryReader;
            private BinaryWriter binaryWriter;
            private List<EmbedInfo> embedActions;
        }


        /// <inheritdoc Publish="False"/>
        /// <summary>
        /// Helper class to extract Embedded Audio.
        /// </summary>
        private class ExtractAudioOperation : ProgressiveOperationBase
        {
            public ExtractAudioOperation( RANDocumentFile owner )
            {
                this.owner = owner;
                this.stream = owner.stream;
                this.binaryReader = owner.binaryReader;
                this.ranReader = owner.ranReader;
            }


            public override void Start()
            {
                cancelled = false;

                ThreadBase.QueueThreadPoolWorkItem( delegate( object state )
                {
                    try
                    {
                        DoExtract();
                    }
                    catch( Exception ex )
                    {
                        OnErrorOccurred( new ExceptionEventArgs( ex ) );
                        return;
                    }
                    OnComplete( new OperationCompletedEventArgs( null ) );
                } );
            }


            public override bool StartSync( out object result )
            {
                result = null;
                DoExtract();

                // Reports false when Cancel was called, even though the loop went on to the end of
                // the section.
                return !cancelled;
            }


            public override void Cancel()
            {
                cancelled = true;
            }


            /// <summary>
            /// Does all the actual extraction.
            /// </summary>
            /// <remarks>
            /// This must be called with the read position just after an embedded audio length marker.
            /// </remarks>
            private void DoExtract()
            {
                // Built locally and handed to the owner only at the end, so a failure leaves the
                // owner's list as it was.
                var embeddedAudio = new List<EmbedInfo>();

                // Start by rewinding back to the beginning of the file and skip over the file magic.
                stream.Seek( 0, SeekOrigin.Begin );
                ranReader.ReadFileHeader();

                // Read the embedded audio length.
                long totalEmbeddedSize = binaryReader.ReadInt64();

                // Remember where we are now.
                long startPos = stream.Position;

                // Proceed to read all the embedded audio data.  We already know the start of it, so we can know when to
                // stop.
                long endPos = startPos + totalEmbeddedSize;
                // Stops at the end of the section, whose length was read just before.
                while( stream.Position < endPos )
                {
                    // Read the embedded file info.
                    ushort id;
                    AudioFormat format;
                    string name;
                    ExtRecords extRecords;
                    long fileSize;
                    long audioStart;

                    id = binaryReader.ReadUInt16();
                    format = (AudioFormat)binaryReader.ReadByte();
                    name = binaryReader.ReadString();

                    extRecords = new ExtRecords();
                    ranReader.ReadExtensionRecords( extRecords );

                    fileSize = binaryReader.ReadInt64();
                    audioStart = stream.Position;

                    AudioStore store;

                    // Either copies the audio out to a temp file, or leaves it in place and
                    // records where it starts and ends in this file.
                    if ( owner.AllowExtract )
                    {
                        // Get a temp file to save it to.
                        EmbeddedAudioStore embeddedStore = EmbeddedAudioStore.CreateEmptyTempFile( name, format );
                        store = embeddedStore;

                        // Gets the section start and size, so that progress covers the whole
                        // section and not just this file.
                        ExtractFile( embeddedStore, fileSize, startPos, totalEmbeddedSize );
                    }
                    else
                    {
                        // Record info about mobile audio store
                        long embeddedFileEnd = audioStart + fileSize;
                        store = new MobileAudioStore( owner, name, format, audioStart, embeddedFileEnd );

                        // Skips the data so that the next record is read.
                        stream.Seek( fileSize, SeekOrigin.Current );
                    }

                    store.ExtendedData.CopyFrom( extRecords );
                    // Decodes the copied extension records into the store's own settings.
                    ranReader.GetAudioStoreExtData( store.ExtendedData, store );

                    // Keep track of what we did.
                    EmbedInfo info = default( EmbedInfo );

                    info.Action = EmbedAction.Skip;
                    info.ActualEmbeddedRanges = null;
                    info.AudioStore = store;
                    info.EmbeddedRanges = null;
                    // The end of this file's data, which is also where the next record starts.
                    info.EndOffset = stream.Position;
                    info.FileOffset = audioStart;
                    info.ID = id;
                    info.TempRanges = null;

                    embeddedAudio.Add( info );
                }

                owner.embeddedAudio = embeddedAudio;
            }


            /// <summary>
            /// Performs the required work to extract the actual file.
            /// </summary>
            private void ExtractFile( EmbeddedAudioStore embeddedStore, long fileSize, long audioStart, long audioSize )
            {
                string fileName = embeddedStore.TempFilePath;

                // Do the actual copying.
                FileStream fileOut = new FileStream( fileName, FileMode.Create, FileAccess.Write, FileShare.Read );
                try
                {
                    long initialPosition = stream.Position;

                    byte[]  buffer = new byte[COPY_BUFFER_SIZE];
                    long extracted = 0;

                    while( extracted < fileSize )
                    {
                        if( cancelled )
                        {
                            // After a cancel each file's data is skipped, so later records still
                            // parse but are not copied.
                            stream.Seek( initialPosition + fileSize, SeekOrigin.Begin );
                            return;
                        }

                        // Never reads past this file's data, which would eat into the next record.
                        int count = stream.Read( buffer, 0, (int)Math.Min( buffer.Length, (fileSize - extracted) ) );
                        // The stream ended before the stated size, so the file is damaged.
                        if( count == 0 )
                        {
                            throw new FileFormatException( Resources.ErrFileDamaged );
                        }
                        fileOut.Write( buffer, 0, count );

                        extracted += count;

                        // Measured over the whole section. In a 1000-byte section starting at 100,
                        // position 600 gives 0.5.
                        Progress = (float)(stream.Position - audioStart) / (float)audioSize;
                    }
                }
                finally
                {
                    fileOut.Close();
                }
            }


            RANDocumentFile owner;
            Stream stream; // We only keep this and the buffers around so that they'll stick around as long as we need them.
            BinaryReader binaryReader;
            RANReader ranReader;
            bool cancelled; // may be set by thread
        }
    }
}
