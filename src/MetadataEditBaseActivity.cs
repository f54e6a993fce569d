/*
 * Base activity for editing a recording's title, module and lecturer, keeping three EditText
 * controls and a Metadata object in sync in both directions. OnCreate creates the Metadata and
 * subscribes to its PropertyChanged event. After a subclass sets its content view it calls
 * ConnectControls, which finds the controls, hooks their AfterTextChanged events and fills them
 * from the Metadata. Typed edits reach the Metadata through CopyMetadataFromUI, and model changes
 * come back through Metadata_PropertyChanged and CopyMetadataToUI. The m_updatingMetadata flag
 * stops a write on one side from echoing back to the other.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

using AudioNote.Controller;
using AudioNote.Model;
using AudioNote.Util;
using AudioNote.Forms;

namespace AudioNote
{
	abstract class MetadataEditBaseActivity : AudioNote.Platform.Droid.Activities.AbstractActivity, IMetadataEditViewController
	{
		public event EventHandler<ModalFormEventArgs> ShouldSaveMetadata;
		public event EventHandler<ModalFormEventArgs> Dismissed;

		/// <summary>
		/// Created once in OnCreate and never replaced, so the PropertyChanged subscription made
		/// there stays on the same instance.
		/// </summary>
		Metadata m_metadata;

		/// <summary>
		/// UI flag that we update a field -> trigger propertychanged on Metadata -> which causes ui to change etc.
		/// </summary>
		protected bool m_updatingMetadata = false;



		#region Controls

		protected Android.Widget.TextView m_fileSizeTextView;
		protected Android.Widget.TextView m_recordingTimeTextView;

		protected Android.Widget.EditText m_titleEditText;
		protected Android.Widget.EditText m_topicEditText;
		protected Android.Widget.EditText m_speakerEditText;

		#endregion

		public abstract void FinishedClosed ();

		public abstract void FinishedCancelled ();

		#region Properties and events

		public Metadata Metadata { get { return m_metadata; } }

		public String FilePath { get; set; }

		public long? FileSize { get; set; }

		public bool ShowCompletionScreen { get; set; }
		#endregion

		#region Activity callbacks

		/// <summary>
		/// While this is false the control fields are still null, so both copy methods return
		/// early.
		/// </summary>
		bool m_controlsConnected = false;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// Set after base.OnCreate, so a subclass that wants a different value must change it
			// after calling the base method.
			this.ShowCompletionScreen = true;

			this.m_metadata = new Metadata();



			// Change events raised before ConnectControls has run are dropped by the guard in
			// CopyMetadataToUI, and ConnectControls then catches up with a full copy.
			this.m_metadata.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(Metadata_PropertyChanged);
		}

		#endregion

		/// <summary>
		/// The ContentView has loaded and availble controls can be connected
		/// </summary>
		protected void ConnectControls()
		{
			// Returning on repeat calls stops the handlers from being attached twice, which would
			// copy every edit twice.
			if (m_controlsConnected)
				return;

			this.m_fileSizeTextView = FindViewById<TextView>(AudioNote.Platform.Droid.Resource.Id.FileSizeTextView);
			this.m_recordingTimeTextView = FindViewById<TextView>(AudioNote.Platform.Droid.Resource.Id.RecordingTimeTextView);

			this.m_titleEditText = FindViewById<EditText>(AudioNote.Platform.Droid.Resource.Id.NoteTitleEditText);
			this.m_topicEditText = FindViewById<EditText>(AudioNote.Platform.Droid.Resource.Id.NoteModuleEditText);
			this.m_speakerEditText = FindViewById<EditText>(AudioNote.Platform.Droid.Resource.Id.NoteLecturerEditText);

			this.m_titleEditText.AfterTextChanged += new EventHandler<AfterTextChangedEventArgs>(EditText_AfterTextChanged);
			this.m_topicEditText.AfterTextChanged += new EventHandler<AfterTextChangedEventArgs>(EditText_AfterTextChanged);
			this.m_speakerEditText.AfterTextChanged += new EventHandler<AfterTextChangedEventArgs>(EditText_AfterTextChanged);

			m_controlsConnected = true;

			// This runs after the flag is set, because CopyMetadataToUI does nothing while the
			// flag is false. Setting Text raises AfterTextChanged, which writes the same values
			// back into Metadata; the echo stops there because m_updatingMetadata is then true.
			CopyMetadataToUI();
		}

		/// <summary>
		/// An ui metadata text valued changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void EditText_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
		{
			CopyMetadataFromUI((EditText)sender);
		}

		#region Delegate events

		/// <summary>
		/// Returns true only if at least one handler was attached and invoked. It does not report
		/// whether anything was saved.
		/// </summary>
		protected bool OnShouldSaveMetadata(ModalFormEventArgs e)
		{
			if (this.ShouldSaveMetadata != null)
				this.ShouldSaveMetadata(this, e);
			else
				return false;

			return true;
		}

		protected bool OnDismissed(ModalFormEventArgs e)
		{
			if (this.Dismissed != null)
				this.Dismissed(this, e);
			else
				return false;

			return true;
		}
		#endregion

		#region Supporting 	 methods
		/// <summary>
		/// Update UI from metadata
		/// </summary>
		protected void CopyMetadataToUI()
		{
            CopyMetadataToUI(null);
		}

		/// <summary>
		/// Update UI from metadata to specified control
		/// </summary>
		protected void CopyMetadataToUI(Metadata.Tags? tag)
		{
            if (!m_controlsConnected)
                return;

            // A null tag refreshes every control, while a specific tag refreshes only its own
            // control; for example, Tags.Module updates just m_topicEditText. The date uses the
            // current culture's short date and time pattern ("g").
            if (!tag.HasValue || tag.Equals(Metadata.Tags.Title))
			    this.m_titleEditText.Text = this.Metadata.Title;

			if (!tag.HasValue || tag.Equals(Metadata.Tags.Module))
			    this.m_topicEditText.Text = this.Metadata.Module;

			if (!tag.HasValue || tag.Equals(Metadata.Tags.Lecturer))
			    this.m_speakerEditText.Text = this.Metadata.Lecturer;

			if (!tag.HasValue || tag.Equals(Metadata.Tags.DateTime))
			    this.m_recordingTimeTextView.Text = this.Metadata.DateTime.ToString("g");
		}

		/// <summary>
		/// Update Metadata object from UI
		/// </summary>
		protected void CopyMetadataFromUI(EditText field)
		{
			if (!m_controlsConnected)
				return; 

			// Only copy if we are not already updating the metadata
			if (!this.m_updatingMetadata)
			{
				// Set before writing the model so that the PropertyChanged events this triggers do
				// not write back into the control being edited.
				this.m_updatingMetadata = true;

				try
				{
					// A null field copies all three text values. The date is display-only and
					// never flows back.
					if (field == null || field == this.m_titleEditText)
						this.Metadata.Title = this.m_titleEditText.Text;

					if (field == null || field == this.m_topicEditText)
						this.Metadata.Module = this.m_topicEditText.Text;

					if (field == null || field == this.m_speakerEditText)
						this.Metadata.Lecturer = this.m_speakerEditText.Text;
				}
				finally
				{
					// Cleared in finally, so a throwing setter cannot leave syncing switched off
					// in both directions.
					this.m_updatingMetadata = false;
				}
			}
		}

		/// <summary>
		/// Handle Metadata change events
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Metadata_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only copy if we are not already updating the metadata
			if (!this.m_updatingMetadata)
			{
	            // A Tag that is not a Metadata.Tags becomes null, which refreshes every control.
	            var tag = e.Tag as Metadata.Tags?;
				CopyMetadataToUI(tag);
			}
		}

		#endregion
	}
}
