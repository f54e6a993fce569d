using System;
using System.Threading.Tasks;

using AudioNote.Controller;
using AudioNote.View.Mobile;
using AudioNote.View.Mobile.Window;

namespace AudioNote.Forms
{
	/// <summary>
	/// Recording screen window. It holds the audio view and its window, and switches between the
	/// notes and images panes through SelectedPane.
	/// </summary>
	internal interface IRecordScreen : IWindow
	{
		RecordingScreenPane SelectedPane { get; set; }
		/// <summary>
		/// Used to toggle animations.
		/// </summary>
		bool AnimationEnabled { get; set; }
		/// <summary>
		/// Is the image thumbnail in the text pane visible.
		/// </summary>
		bool TextPaneImageThumbnailVisible { get; set; }

		AudioView AudioView { get; }
		IAudioViewWindow AudioViewWindow { get; }

		/// <returns><code>true</code> if AudioView dragging, otherwise <code>false</code>.</returns>
		bool AudioViewDragging();

		/// <remarks>Android only.</remarks>
		void PlatformConfigureAudioSession();

		void CleanUp();

		void UpdateToolbarContents();
		void UpdateNavigationTitle(string title);

		/// <returns>Task that returns <see langword="true"/> if recording permission is granted, 
		/// otherwise <see langword="false"/>.</returns>
		Task<bool> RequestRecordingPermission();
		/// <summary>
		/// The controller is handed to completionHandler instead of being returned, so follow-up
		/// work belongs in the callback.
		/// </summary>
		void CreateShowFinishRecordingViewController(Action<IMetadataEditViewController> completionHandler);
		void ShowMetadataEditor();
		void ShowAnnotationSettings();
		void ShowGlanceMode();
		void ShowSlidePicker();
		void ShowSlideDeckPicker();
		void AddImageFromLibrary();
		void AddImageFromCamera();
		void AddImageDecide();
		void StartScribbleEditor();

		/// <summary>
		/// Call in pairs with EndAnimationTransaction.
		/// </summary>
		void BeginAnimationTransaction();
		void EndAnimationTransaction();
	}
}
