namespace AudioNote.IO
{
	internal abstract partial class RANFileFormatBase
	{
		/// <summary>
		/// The names RANReader gives the chunk extension records (<see cref="ChunkExtRecord"/>).
		/// </summary>
		public enum ChunkExtPropCat : byte
		{
			Link = ChunkExtRecord.ContentLinkID,
			ChunkFlags = ChunkExtRecord.Flags,
			Speaker = ChunkExtRecord.SpeakerID,
			RecordTime = ChunkExtRecord.RecordDateTimeOffset
		}

		/// <summary>
		/// The names RANReader gives the section extension records (<see cref="SectionExtRecord"/>).
		/// </summary>
		public enum SectionExtPropCat : byte
		{
			LinkedText = SectionExtRecord.LinkedNotesText,
			ImpLinkedText = SectionExtRecord.LinkedImportedText,
			ImpTextDoc = SectionExtRecord.ImportedText,
			Scribble = SectionExtRecord.Scribble,
			ScribbleExt = SectionExtRecord.ScribbleExtRecord
		}

		/// <summary>
		/// The names RANReader gives the metadata extension records (<see cref="MetaExtRecord"/>).
		/// </summary>
		public enum MetadataExtPropCat : byte
		{
			LinkedIds = MetaExtRecord.ContentLinkGUIDs,
			PaneLayout = MetaExtRecord.PaneLayout,
			AudioGain = MetaExtRecord.AudioGain,
			ColourKey = MetaExtRecord.ColourKeys,
			PlaybackEffects = MetaExtRecord.PlaybackEffects,
			PlaybackSpeed = MetaExtRecord.PlaybackSpeed,
			VoiceEffect = MetaExtRecord.VoiceEffect,
			AutoVolumeGain = MetaExtRecord.AutoVolumeGain,
			PDFDocs = MetaExtRecord.PDFDocuments,
			TranscriptionExportHist = MetaExtRecord.TranscriptionExportHistory
		}

		/// <summary>
		/// The names RANReader gives the audio store extension records (<see cref="ExtAudioExtRecord"/>
		/// and <see cref="AudioExtRecord"/>).
		/// </summary>
		public enum AudioStoreExtPropCat : byte
		{
			AudioFileModDateUTC = ExtAudioExtRecord.UTCModifiedTime,
			UnixFullPath = ExtAudioExtRecord.UNIXFullPath,
			UnixRelPath = ExtAudioExtRecord.UNIXRelPath,
			RecordTime = AudioExtRecord.UTCRecordingTime,
			MFCCHeader = AudioExtRecord.MFCCInfo,
			MFCCData = AudioExtRecord.MFCCData
		}

		/// <summary>
		/// The names RANReader gives the scribble extension records (<see cref="ScribbleExtRecord"/>).
		/// </summary>
		public enum ScribbleExtPropCat : byte
		{
			PinExt = ScribbleExtRecord.AttributedPathExtRecords
		}

		/// <summary>
		/// The names RANReader gives the path extension records (<see cref="AttributedPathExtRecord"/>).
		/// </summary>
		public enum PathExtPropCat : byte
		{
			Link = AttributedPathExtRecord.ContentLinkID
		}
	}
}
