/*
 * Android foreground service that shows a notification while recording, or while playback
 * continues in the background. Activities bind to it to reach the service object through
 * RecorderServiceBinder and then assign RecordController. From then on, the controller's
 * StateChanged events post or remove the recording notification, while the playing notification is
 * posted and withdrawn by explicit calls. Both notifications are shown through StartForeground and
 * removed through StopForeground, and the playing one is refreshed through NotificationManager
 * whenever the remote events manager reports a change.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Media;

using AndroidX.Core.App;

using AudioNote.Controller;
using AudioNote.Droid;
using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Platform.Droid.Activities;
using AudioNote.Platform.Droid.Controller;

using System;
using System.Runtime;
using System.Collections.Generic;

using Application = Android.App.Application;
using Debug = System.Diagnostics.Debug;


using AudioNote.Util;
using Android.App.Job;
using AudioNote.Util.SimpleHttpServer;
using AudioNote.Platform.Droid.Util.SimpleHttpServer;

namespace AudioNote.Platform.Droid.Services
{
    /// <summary>
    /// Declares the microphone and media playback foreground types, matching the recording and
    /// playback notifications the service puts in the foreground.
    /// </summary>
    [Service(ForegroundServiceType = ForegroundService.TypeMicrophone | ForegroundService.TypeMediaPlayback)]
    internal class RecorderService : Service
    {
        /// <summary>
        /// Returned from OnBind so a bound client can reach the service object directly; it refuses
        /// a null service.
        /// </summary>
        public class RecorderServiceBinder : Binder
        {
            public RecorderService ServiceInstance { get; private set; }

            public RecorderServiceBinder(RecorderService service)
            {
                if (service == null)
                    throw new ArgumentNullException(nameof(service));
                ServiceInstance = service;
            }
        }

        /// <summary>
        /// Distinct IDs keep the playing and recording notifications from replacing each other.
        /// </summary>
        const int BackgroundPlayingNotificationID = int.MaxValue - 1;
        const int BackgroundRecordingNotificationID = int.MaxValue;
        /// <summary>
        /// Request code passed to PendingIntent.GetActivity; it is unrelated to the notification
        /// IDs even though its value matches one.
        /// </summary>
        const int BackgroundRecordingPendingIntentID = int.MaxValue;

        RecorderServiceBinder m_binder;

        Notification m_backgroundRecordingNotification;
        Notification m_backgroundPlayingNotification;
        ANRecordScreenController m_recordScreenController;

        /// <summary>
        /// Moves the StateChanged subscription from the old controller to the new one, and the
        /// equality check stops a repeated assignment from subscribing twice. The subscription goes
        /// to the inner RecordController present at assignment time.
        /// </summary>
        public ANRecordScreenController RecordController
        {
            get { return m_recordScreenController; }
            set
            {
                if (m_recordScreenController == value)
                    return;

                if (m_recordScreenController != null && m_recordScreenController.RecordController != null)
                    m_recordScreenController.RecordController.StateChanged -= RecordController_StateChanged;
                m_recordScreenController = value;
                if (m_recordScreenController != null && m_recordScreenController.RecordController != null)
                    m_recordScreenController.RecordController.StateChanged += RecordController_StateChanged;
            }
        }
        public Action<IMetadataEditViewController> FinishRecordingActivityStartedHandler { get; set; } = null;

        /// <summary>
        /// Creates a new binder for each bind request, replacing the stored one.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            m_binder = new RecorderServiceBinder(this);
            return m_binder;
        }

        /// <summary>
        /// Repeated calls do nothing once the field is null; the field is cleared before the
        /// foreground notification is removed.
        /// </summary>
        public void CancelBackgroundRecordingNotification()
        {
            if (m_backgroundRecordingNotification != null)
            {
                m_backgroundRecordingNotification = null;

                StopForeground(StopForegroundFlags.Remove);
            }
        }

        /// <summary>
        /// Detaches the change handler before dropping the notification, so later changes are not
        /// re-posted under BackgroundPlayingNotificationID. RecordController must be set whenever a
        /// playing notification exists.
        /// </summary>
        public void CancelBackgroundPlayingNotification()
        {
            if (m_backgroundPlayingNotification == null)
                return;

            RemoteEventsManager rm = RecordController.RemoteEventsMan as RemoteEventsManager;
            if (rm != null)
                rm.PlaybackControlNotificationChanged -= RemoteEventsManager_PlaybackControlNotificationChanged;

            m_backgroundPlayingNotification = null;
            StopForeground(StopForegroundFlags.Remove);
        }

        /// <summary>
        /// Affects only a recording notification that is already posted: it points the tap target
        /// at activityType and re-posts with the same ID, so the shown notification is updated in
        /// place.
        /// </summary>
        public void UpdateBackgroundNotificationActivity(Type activityType)
        {
            if (m_backgroundRecordingNotification != null)
            {
                m_backgroundRecordingNotification.ContentIntent = GetRecordNotificationIntent(activityType);
                StartForeground(BackgroundRecordingNotificationID, m_backgroundRecordingNotification);
            }
        }


        public void PostBackgroundPlayingNotification()
        {
            // This direct cast, unlike the as casts elsewhere, throws when RemoteEventsMan is not
            // a RemoteEventsManager, and it requires RecordController to be set.
            RemoteEventsManager remoteEventsMan = ((RemoteEventsManager)RecordController.RemoteEventsMan);

            m_backgroundPlayingNotification = remoteEventsMan.GetPlaybackControlNotification(
                                                    NotificationsHelper.CHANNEL_ID_NORMAL_PRIORITY
                                                );
            // A null notification means nothing is posted and no change handler is attached; each
            // successful call attaches the handler once more.
            if (m_backgroundPlayingNotification != null)
            {
                StartForeground(BackgroundPlayingNotificationID, m_backgroundPlayingNotification);
                remoteEventsMan.PlaybackControlNotificationChanged += RemoteEventsManager_PlaybackControlNotificationChanged;
            }
        }

        public void PostBackgroundRecordingNotification()
        {
            PendingIntent recordPendingIntent = GetRecordNotificationIntent(typeof(RecordActivity));
            // The notification text is the notification_recording_text format string filled in
            // with the record screen description.
            string text = string.Format(Resources.GetString(Resource.String.notification_recording_text),
                                        Resources.GetString(Resource.String.rec_screen_record_desc));

            NotificationCompat.Builder notifyBuilder = new NotificationCompat.Builder(Application.Context,
                                                                                        NotificationsHelper.CHANNEL_ID_NORMAL_PRIORITY)
                                                        .SetContentTitle(Resources.GetString(Resource.String.notification_recording_title))
                                                        .SetContentText(text)
                                                        .SetSmallIcon(Resource.Drawable.ic_stat_notification_icon)
                                                        .SetContentIntent(recordPendingIntent)

                                                        .SetPriority(NotificationCompat.PriorityLow)
                                                        .SetVisibility(NotificationCompat.VisibilityPublic)
                                                        .SetCategory(NotificationCompat.CategoryService);

            m_backgroundRecordingNotification = notifyBuilder.Build();
            StartForeground(BackgroundRecordingNotificationID, m_backgroundRecordingNotification);
        }

        private PendingIntent GetRecordNotificationIntent(Type activityType)
        {
            //
            // Use a PendingIntent on a notification so that we can jump straight back
            // into the given activity.
            //
            Intent recordIntent = new Intent(this, activityType);
            // SingleTop reuses the activity if it is already on top of its task instead of
            // stacking a new copy.
            recordIntent.AddFlags(ActivityFlags.SingleTop);

            // Setup our specific pending intent.
            PendingIntent recordPendingIntent = PendingIntent.GetActivity(
                this,
                BackgroundRecordingPendingIntentID,
                recordIntent,
                PendingIntentFlags.Immutable | PendingIntentFlags.OneShot
            );

            // Immutable stops the receiver from altering the wrapped intent, and OneShot lets this
            // PendingIntent be sent only once.
            return recordPendingIntent;
        }

        private void RemoteEventsManager_PlaybackControlNotificationChanged(object sender, EventArgs e)
        {
            RemoteEventsManager remoteEventsMan = RecordController.RemoteEventsMan as RemoteEventsManager;
            if (remoteEventsMan != null)
            {
                NotificationManager notifyManager = (NotificationManager)GetSystemService(Context.NotificationService);
                // Notify with the foreground notification's ID replaces its content without
                // another StartForeground call; the notification is rebuilt from the manager each
                // time.
                notifyManager.Notify(BackgroundPlayingNotificationID,
                                     remoteEventsMan.GetPlaybackControlNotification(NotificationsHelper.CHANNEL_ID_NORMAL_PRIORITY));
            }
        }

        private void RecordController_StateChanged(object sender, EventArgs e)
        {
            AudioRecordController recController = (AudioRecordController)sender;
            bool isRecording = recController.State == RecordingState.RECORDING;

            // Every state other than RECORDING removes the notification, and each change into
            // RECORDING builds and posts a new one.
            if (!isRecording)
                CancelBackgroundRecordingNotification();
            else
                PostBackgroundRecordingNotification();
        }
    }
}
