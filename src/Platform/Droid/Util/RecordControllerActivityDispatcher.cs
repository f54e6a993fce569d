using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using AudioNote.Controller;
using AudioNote.Model;
using AudioNote.Platform.Droid.Activities;
using AudioNote.Platform.Droid.Model;
using AudioNote.Platform.Droid.View;
using AudioNote.View;

namespace AudioNote.Platform.Droid.Util
{
    /// <summary>
    /// An ActivityRequestResponseDispatcher specifically for a ANRecordScreenController and an
    /// ANRecordScreenView. Allows the controller to launch the RecordingInfoActivity from an
    /// Android-specific implementation of myILaunchActivity, gather the response and hand it
    /// back to the controller.
    /// </summary>
    class RecordControllerActivityDispatcher : ActivityRequestResponseDispatcher
    {
        /// <summary>
        /// These are weak references, so the controller and the activity may be collected and these
        /// getters can then return null.
        /// </summary>
        WeakReference m_weakRecordScreenController;
        WeakReference m_weakParent;
        // map of operation and request code to give each request for each operation a unique ID
        Dictionary<string, int> m_callerRequestIdMap;
        // store pending activity results if we try to hand these back before the controller is set
        List<KeyValuePair<int, Intent>> m_pendingResults;

        public ANRecordScreenController RecordScreenController
        {
            get { return m_weakRecordScreenController.Target as ANRecordScreenController; }
            set {
                // Setting the same controller again replays nothing; only a change to a non-null
                // value flushes pending results.
                if(RecordScreenController != value)
                {
                    m_weakRecordScreenController.Target = value;
                    // pass any pending activity results to the controller
                    if(value != null) ProcessPendingActivityResults();
                }
            }
        }

        public RecordControllerActivityDispatcher(Activity parent, int startingRequestID = 0) : base(startingRequestID)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            m_pendingResults = new List<KeyValuePair<int, Intent>>();
            m_weakRecordScreenController = new WeakReference(null);
            m_weakParent = new WeakReference(parent);

            m_callerRequestIdMap = new Dictionary<string, int>();
            // IDs are allocated here once, and the Show methods look them up by these exact keys.
            m_callerRequestIdMap.Add("ShowMetadataEditor", AddRequestHandler(HandleMetadataUpdate));
            m_callerRequestIdMap.Add("ShowAnnotationSettings", AddRequestHandler(HandleAnnotationSettingsResultID));
        }

        /// <summary>
        /// Handle response from activity based on original requestID. Before
        /// we hand back to the controller, if it's not set, store the result
        /// to be passed to the controller once it is set.
        /// </summary>
        /// <param name="requestID"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool OnActivityResult(int requestID, Intent data)
        {
            if (RecordScreenController != null)
            {
                // Without a controller the result is queued and reported as handled, so the caller
                // does not treat it as unknown.
                return base.OnActivityResult(requestID, data);
            }
            else
            {
                // controller is not set - store and return true
                KeyValuePair<int, Intent> val = new KeyValuePair<int, Intent>(requestID, data);
                // Results are replayed later in the order they arrived.
                m_pendingResults.Add(val);
                return true;
            }
        }

        /// <summary>
        /// Launches RecordingInfoActivity (metadata editor) from an Android-specific
        /// implementation of myILaunchActivity
        /// </summary>
        public void ShowMetadataEditor()
        {
            Activity parent = Parent;
            // Both Show methods read from RecordScreenController, so it must be set before either
            // is called.
            MetadataParcelable parcelable = new MetadataParcelable(RecordScreenController.Document.Metadata);
            Intent intent = new Intent(parent, typeof(RecordingInfoActivity));
            intent.PutExtra("metadataParcel", parcelable);
            parent.StartActivityForResult(intent, m_callerRequestIdMap["ShowMetadataEditor"]);
        }

        /// <summary>
        /// Launches AnnotationSettingsActivity (annotation settings) from an Android-specific
        /// implementation of myILaunchActivity
        /// </summary>
        public void ShowAnnotationSettings()
        {
            Activity parent = Parent;
            MetadataParcelable parcelable = new MetadataParcelable(RecordScreenController.Document.Metadata);
            Intent intent = new Intent(parent, typeof(AnnotationSettingsActivity));
            intent.PutExtra("metadataParcel", parcelable);
            intent.PutExtra("GlanceModeChunkColour_ColourKeyEntryParcelable", new ColourKeyEntryParcelable(RecordScreenController.GlanceModeChunkColour));
            // Recording-only settings are shown whenever the controller is not in playback mode.
            intent.PutExtra("ShowRecordingOnlySettings", !RecordScreenController.IsInPlaybackMode);

            parent.StartActivityForResult(intent, m_callerRequestIdMap["ShowAnnotationSettings"]);
        }

        Activity Parent => m_weakParent.Target as Activity;

        void HandleAnnotationSettingsResultID(Intent data)
        {
            // Metadata is applied before the chunk colour from the same result.
            HandleMetadataUpdate(data);
            var parcelable = data.GetParcelableExtra<ColourKeyEntryParcelable>("GlanceModeChunkColour_ColourKeyEntryParcelable");
            RecordScreenController.GlanceModeChunkColour = parcelable.ColourKeyEntry;
        }

        void HandleMetadataUpdate(Intent data)
        {
            var parcelable = data.GetParcelableExtra<MetadataParcelable>("metadataParcel");
            Metadata metadata = parcelable.MetadataObject;
            // Fields are copied onto the existing Metadata object rather than replacing it, so
            // anything holding that object sees the update.
            RecordScreenController.Document.Metadata.Title = metadata.Title;
            RecordScreenController.Document.Metadata.Module = metadata.Module;
            RecordScreenController.Document.Metadata.Lecturer = metadata.Lecturer;
            RecordScreenController.Document.Metadata.DateTime = metadata.DateTime;
            RecordScreenController.Document.Metadata.ColourKey = metadata.ColourKey;
        }

        /// <summary>
        /// Dispatches pending activity results to the base class for handling
        /// </summary>
        private void ProcessPendingActivityResults()
        {
            foreach (var pendingActivityResult in m_pendingResults)
            {
                // This calls base directly and bypasses the override's queueing, because a
                // non-null controller has just been set.
                base.OnActivityResult(pendingActivityResult.Key, pendingActivityResult.Value);
            }
            // The list is cleared after the loop so it is not modified during enumeration.
            m_pendingResults.Clear();
        }
    }
}
