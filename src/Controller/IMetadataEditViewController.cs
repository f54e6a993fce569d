/*
 * Contract for a metadata editor that raises save and dismissal events with modal form data, and
 * exposes the file path, file size and completion-screen flag.
 */
using System;

using AudioNote.Model;
using AudioNote.Forms;

namespace AudioNote.Controller
{
	internal interface IMetadataEditViewController
	{
		event EventHandler<ModalFormEventArgs> ShouldSaveMetadata;
		event EventHandler<ModalFormEventArgs> Dismissed;

		Metadata Metadata { get; }

		string FilePath { get; set; }
		long? FileSize { get; set; }
		bool ShowCompletionScreen { get; set; }

		void FinishedClosed();
		void FinishedCancelled();
	}
}
