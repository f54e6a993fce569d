/*
 * Connects the recording player to an Android MediaSession so that notification buttons and media
 * buttons can control playback. EnableRemoteControl creates the session and its controller and
 * subscribes to player state, player position and document metadata events. DisableRemoteControl
 * undoes these steps and must come after it. Player and document events push playback state and
 * metadata, including album art taken from the current section's image, then raise
 * PlaybackControlNotificationChanged so that a listener can call GetPlaybackControlNotification
 * again. A notification button sends a broadcast carrying a keycode to
 * RemoteEventsBroadcastReceiver. The receiver calls the current recording's transport controls,
 * and those calls come back through SessionCallbacks to the owning controller.
 */
using System.Drawing;
using AndroidX.Core.Content;
using AudioNote.Controller;
using AudioNote.IO;
using Android.App;
using Android.Media.Session;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AudioNote.Model;
using Android.Content;
using Android.Media;
using AudioNote.Platform.Droid.Activities;
using AudioNote.Platform.Droid.View;
using AudioNote.Util;
using Java.Lang;
using Object = Java.Lang.Object;
using Bitmap = Android.Graphics.Bitmap;
using PlaybackState = Android.Media.Session.PlaybackState;
using AudioNote.Platform.Droid.Util;
using AudioNote.Properties;

namespace AudioNote.Platform.Droid.Controller
{
	internal class RemoteEventsManager : RemoteEventsManagerBase
	{
		#region Member Variables

		/// <summary>
		/// Raised after each metadata update, so listeners can rebuild the notification with the
		/// new title and album art.
		/// </summary>
		public event System.EventHandler PlaybackControlNotificationChanged;

		#endregion

		#region Constructors

		public RemoteEventsManager(ANRecordScreenController owner) : base(owner)
		{
		}

		#endregion

		#region Methods

		#region IDisposable Members

		/// <summary>
		/// Left empty; the session and bitmap are released in DisableRemoteControl instead.
		/// </summary>
		public override void Dispose()
		{
        }

		#endregion

		public MediaController MediaController => m_mediaController;

		public Notification GetPlaybackControlNotification(string notificationChannelId)
		{
			// There is no session before EnableRemoteControl or after DisableRemoteControl, so
			// callers must handle a null notification.
			if (m_session == null)
				return null;

			var accentColour = ContextCompat.GetColor(Application.Context, Resource.Color.accent);

			Notification.Builder builder = GetNotificationBuilder(notificationChannelId)
				.SetSmallIcon(Resource.Drawable.ic_selletor_row_logo)
				.SetVisibility(NotificationVisibility.Public)
				.SetColor(accentColour);

			
			Document document = Owner.Document;
			// The subtext joins lecturer and module. For example, lecturer L and module M give "L
			// - M", module alone gives "M", and neither leaves the content text unset.
			string subtext = "";
			if(document.Metadata.HasLecturer)
			{
				subtext = document.Metadata.Lecturer;
				if(document.Metadata.HasModule)
				{
					subtext += " - ";
				}
			}
			if(document.Metadata.HasModule)
			{
				subtext += document.Metadata.Module;
			}
			if (!string.IsNullOrEmpty(subtext))
				builder.SetContentText(subtext);

			if (document.Metadata.HasTitle)
			{
				builder.SetContentTitle(document.Metadata.Title);
			}
			else
			{
				builder.SetContentTitle(LocStrings.TextAppName);
			}

			if (m_currentAlbumArt != null)
				builder.SetLargeIcon(m_currentAlbumArt);

			// Actions are added in the order previous, play/pause, next, so index 1 is always the
			// play/pause button.
			builder.AddAction(new Notification.Action(Resource.Drawable.baseline_skip_previous_48, Application.Context.Resources.GetString(Resource.String.skip_previous), BuildActionPendingIntent(Keycode.MediaPrevious)));

			// Only the PLAYING state shows pause; paused, stopped or any other state shows play.
			switch (Owner.DocPlayer.State)
			{
				case AudioNote.IO.PlaybackState.PLAYING:
					builder.AddAction(new Notification.Action(Resource.Drawable.baseline_pause_48, Application.Context.Resources.GetString(Resource.String.pause), BuildActionPendingIntent(Keycode.MediaPause)));
					break;
				default:
					builder.AddAction(new Notification.Action(Resource.Drawable.baseline_play_arrow_48, Application.Context.Resources.GetString(Resource.String.play), BuildActionPendingIntent(Keycode.MediaPlay)));
					break;
			}

			builder.AddAction(new Notification.Action(Resource.Drawable.ic_fast_forward_flat, Application.Context.Resources.GetString(Resource.String.skip_forward), BuildActionPendingIntent(Keycode.MediaNext)));

			var style = new Notification.MediaStyle();
			style.SetMediaSession(m_session.SessionToken);
			// Index 1 keeps just the play/pause action visible in the compact notification.
			int[] showActions = { 1 };
			style.SetShowActionsInCompactView(showActions);
			builder.SetStyle(style);

			//the intent here is used to open the app from the notification.
			builder.SetContentIntent(BuildLaunchPendingIntent());

			return builder.Build();
		}

        /// <summary>
        /// Skip-forward target rule: a chunk's content starts at its start time plus its leading
        /// silence. For example, a chunk starting at 10 s with 2 s of silence and a position of 11
        /// s seeks to 12 s. At 15 s it seeks to the next chunk's start plus that chunk's silence.
        /// </summary>
        public virtual void SkipToNextChunk()
        {
            Document doc = Owner.Document;

            //if the recording is stopped, we want to skip forwards from the current position rather than the start
            //of the first chunk
            int chunkIndex = doc.GetAbsChunkIndexAtTime(Owner.DocPlayer.Position);
            TimeUnit chunkEnd = doc.GetChunkStartTime(chunkIndex) + doc.AllChunks[chunkIndex].LeadingSilence;
            if (Owner.DocPlayer.Position < chunkEnd)
            {
                Owner.DocPlayer.Seek(chunkEnd);
                return;
            }

            int nextChunk = (chunkIndex + 1);
            // Past the content start of the last chunk, the seek goes to the end of that chunk's
            // section instead of a next chunk.
            if (nextChunk >= doc.AllChunks.Count)
            {
                int section = doc.GetChunkSection(chunkIndex);
                Owner.DocPlayer.Seek(doc.GetSectionStartTime(section) + doc.Sections[section].Length);
                return;
            }

            TimeUnit pos = doc.GetChunkStartTime(nextChunk);
            pos += doc.AllChunks[nextChunk].LeadingSilence;

            Owner.DocPlayer.Seek(pos);
        }

        /// <summary>
        /// Skip-back target rule. For example, a chunk whose content starts at 12 s and a position
        /// of 12.5 s (less than 1 s past content start) jumps to the previous chunk's content
        /// start, or to zero for chunk 0. At 20 s it goes back to 12 s.
        /// </summary>
        public virtual void SkipToPreviousChunk()
        {
            Document doc = Owner.Document;

            //if the recording is stopped, we want to skip back from the current position. Also, if we've played 1 second
            //into this chunk or less, we want to go to the end of the previous chunk rather than the start of this one
            int chunkIndex = doc.GetAbsChunkIndexAtTime(Owner.DocPlayer.Position);
            TimeUnit chunkEnd = doc.GetChunkStartTime(chunkIndex) + doc.AllChunks[chunkIndex].LeadingSilence;
            if (Owner.DocPlayer.Position < chunkEnd + TimeUnit.FromSecondsDouble(1.0))
            {
                if (chunkIndex == 0)
                {
                    Owner.DocPlayer.Seek(TimeUnit.Zero);
                    return;
                }

                TimeUnit pos = doc.GetChunkStartTime(chunkIndex - 1);
                pos += doc.AllChunks[chunkIndex - 1].LeadingSilence;

                Owner.DocPlayer.Seek(pos);
                return;
            }

            TimeUnit pos2 = doc.GetChunkStartTime(chunkIndex);
            pos2 += doc.AllChunks[chunkIndex].LeadingSilence;

            Owner.DocPlayer.Seek(pos2);
        }

		protected override void EnableRemoteControl()
		{
			// Calling it again while a session exists does nothing, so the event handlers are
			// never subscribed twice.
			if (m_session != null)
				return;

			m_session = new MediaSession(Application.Context, SESSION_NAME);
			m_mediaController = new MediaController(Application.Context, m_session.SessionToken);
			m_session.SetCallback(new SessionCallbacks(this));
			// These flags make the session receive hardware media buttons and transport control
			// calls, including those sent through m_mediaController.
			m_session.SetFlags(MediaSessionFlags.HandlesMediaButtons | MediaSessionFlags.HandlesTransportControls);
			AudioAttributes.Builder bldr = new AudioAttributes.Builder();
			bldr.SetContentType(AudioContentType.Music);
			bldr.SetLegacyStreamType(Stream.Music);
			m_session.SetPlaybackToLocal(bldr.Build());
			// Tapping the session's UI, such as a lock-screen control, opens RecordActivity
			// through the same pending intent as the notification.
			m_session.SetSessionActivity(BuildLaunchPendingIntent());
            m_session.Active = true;

            // These subscriptions must be matched by the removals in DisableRemoteControl.
            Owner.DocPlayer.StateChanged += DocPlayer_StateChanged;
            Owner.DocPlayer.PositionUpdated += DocPlayer_PositionUpdated;
            Owner.Document.MetadataUpdated += Document_MetadataUpdated;
		}

		protected override void DisableRemoteControl()
		{
            // Handlers are removed first so that no player or document event can reach
            // UpdateMetadata after m_session is set to null.
            Owner.DocPlayer.StateChanged -= DocPlayer_StateChanged;
            Owner.DocPlayer.PositionUpdated -= DocPlayer_PositionUpdated;
            Owner.Document.MetadataUpdated -= Document_MetadataUpdated;

			// Dereferences m_session, so this must only follow a successful EnableRemoteControl.
			m_session.Release();
			m_session.Dispose();
			m_session = null;
			// The album art bitmap is owned here, so it is recycled and disposed along with the
			// session.
			if (m_currentAlbumArt != null)
			{
				m_currentAlbumArt.Recycle();
				m_currentAlbumArt.Dispose();
				m_currentAlbumArt = null;
			}
        }

		private Notification.Builder GetNotificationBuilder(string notificationChannelId)
		{
			// Use the default constructor for pre-Oreo builds.
			if(Build.VERSION.SdkInt < BuildVersionCodes.O)
			{
				return new Notification.Builder(Application.Context);
			}
			return new Notification.Builder(Application.Context, notificationChannelId);
		}

		private void OnPlaybackControlNotificationChanged()
		{
			PlaybackControlNotificationChanged?.Invoke(this, new System.EventArgs());
		}

		private PlaybackStateCode ConvertPlaybackStateToPlaybackStateCode(AudioNote.IO.PlaybackState state)
		{
			switch(state)
			{
				case AudioNote.IO.PlaybackState.PAUSED:
					return PlaybackStateCode.Paused;
				case AudioNote.IO.PlaybackState.PLAYING:
					return PlaybackStateCode.Playing;
				case AudioNote.IO.PlaybackState.STOPPED:
				// STOPPED and any unlisted player state both report as Stopped.
				default:
					return PlaybackStateCode.Stopped;
			}
		}

        private PendingIntent BuildActionPendingIntent(Keycode keycode)
        {
            var intent = new Intent(Intent.ActionMediaButton);
            // The intent is made explicit by targeting the receiver class, which is not exported.
            intent.SetClass(Application.Context, typeof(RemoteEventsBroadcastReceiver));
            intent.PutExtra(EmittedBundleKeys.MediaControlAction_KeycodeParcelable,
                new KeycodeParcelable(keycode));
            // Each button gets a fresh request code. Pending intents that differ only in their
            // extras would otherwise be treated as the same one and share a single keycode.
            PendingIntent pi = PendingIntent.GetBroadcast(Application.Context,
                GetNextPendingIntentId(), intent, PendingIntentFlags.Immutable);
            return pi;
        }
        
        private int GetNextPendingIntentId()
        {
            // Counts up from 1, leaving 0 to UI_PENDING_INTENT_ID.
            return m_nextPendingIntentId++;
        }

        private PendingIntent BuildLaunchPendingIntent()
        {
            var intent = new Intent(AndroidUtils.AppContext, typeof(RecordActivity));
            // The fixed request code with UpdateCurrent makes repeated calls reuse the same launch
            // pending intent rather than creating new ones.
            PendingIntent pendingIntent = PendingIntent.GetActivity(AndroidUtils.AppContext, UI_PENDING_INTENT_ID,
                intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            return pendingIntent;
        }

		private void UpdateRemoteControlState()
		{
			PlaybackState.Builder playbackstateBuilder = new PlaybackState.Builder();
			// Declares every transport action the session supports, so that media controls offer
			// seek, skip, play, pause and stop.
			playbackstateBuilder.SetActions(PlaybackState.ActionSeekTo |
					PlaybackState.ActionSkipToNext | PlaybackState.ActionSkipToPrevious |
					PlaybackState.ActionPlay | PlaybackState.ActionPause | PlaybackState.ActionStop );
			// Position is reported in milliseconds together with the current speed, so the system
			// can advance its displayed position on its own between updates.
			playbackstateBuilder.SetState(ConvertPlaybackStateToPlaybackStateCode(Owner.DocPlayer.State),
                Owner.DocPlayer.Position.Milliseconds, Owner.DocPlayer.PlaybackEffects.Speed);
			m_session.SetPlaybackState(playbackstateBuilder.Build());
		}

        private void UpdateMetadata()
        {
            var builder = new MediaMetadata.Builder();

            Document doc = Owner.Document;
            if (doc.Metadata.HasModule)
            {
                builder.PutString(MediaMetadata.MetadataKeyAlbum, doc.Metadata.Module);
            }
            if (doc.Metadata.HasLecturer)
            {
                builder.PutString(MediaMetadata.MetadataKeyArtist, doc.Metadata.Lecturer);
                builder.PutString(MediaMetadata.MetadataKeyAlbumArtist, doc.Metadata.Lecturer);
            }
            if (doc.Metadata.HasTitle)
            {
                builder.PutString(MediaMetadata.MetadataKeyTitle, doc.Metadata.Title);
            }
            else
            {
                builder.PutString(MediaMetadata.MetadataKeyTitle, LocStrings.TextAppName);
            }

            // Duration is the document's total length in milliseconds, not the section's.
            builder.PutLong(MediaMetadata.MetadataKeyDuration, doc.Length.Milliseconds);

            //update album art
            ImageSet image = null;
            int sectionIdx = doc.GetSectionAtTime(Owner.DocPlayer.Position);
            // The section index is range-checked before use, so any index outside Sections simply
            // means no album art.
            if (sectionIdx >= 0 && sectionIdx < doc.Sections.Count)
            {
                image = (ImageSet)doc.Sections[sectionIdx].ImageSet;
            }

            // The old bitmap is kept until the new metadata and the notification change have been
            // published, so nothing still shows a recycled bitmap.
            Bitmap oldImage = m_currentAlbumArt;
            m_currentAlbumArt = null;
            // Without an image, album art stays null and the notification drops its large icon on
            // the next rebuild.
            if (image != null && image.HasImage)
            {
                m_currentAlbumArt = image.GetNativeImage(ThumbnailSizeIdealPx);
                builder.PutBitmap(MediaMetadata.MetadataKeyAlbumArt, m_currentAlbumArt);
            }

            m_session.SetMetadata(builder.Build());
            OnPlaybackControlNotificationChanged();

            if (oldImage != null)
            {
                oldImage.Recycle();
                oldImage.Dispose();
            }
        }

        private void DocPlayer_StateChanged(object sender, System.EventArgs e)
        {
            // Playback state goes first, then metadata, so listeners rebuilding the notification
            // see the new play/pause state.
            UpdateRemoteControlState();

            //this was put in when stuff used to not show up when the player was stopped; hopefully it won't cause trouble.
            UpdateMetadata();
        }

        private void DocPlayer_PositionUpdated(object sender, System.EventArgs e)
        {
            int curSection = Owner.Document.GetSectionAtTime(Owner.DocPlayer.Position);
            // Metadata is refreshed only when playback crosses into another section, which keeps
            // the album art matched to the section without rebuilding on every position tick.
            if (m_lastSection != curSection)
            {
                UpdateMetadata();
                m_lastSection = curSection;
            }
        }

        private void Document_MetadataUpdated(object sender, System.EventArgs e)
        {
            UpdateMetadata();
        }

		#endregion

        #region Member Variables

        /// <summary>
        /// Key shared by BuildActionPendingIntent when writing the keycode and by the receiver when
        /// reading it back.
        /// </summary>
        public class EmittedBundleKeys
        {
            public const string MediaControlAction_KeycodeParcelable = "mediaControlActionKeyCode";
        }

        /// <summary>
        /// Carries a Keycode through a PendingIntent extra by writing it to the parcel as an int.
        /// </summary>
        public class KeycodeParcelable : Java.Lang.Object, IParcelable
        {
            public Keycode Keycode { get; private set; }

            /// <summary>
            /// Android looks up the static CREATOR field to rebuild the object from a parcel; this
            /// exports the creator under that name.
            /// </summary>
            [Java.Interop.ExportField("CREATOR")]
            public static KeycodeParcelableCreator InitialiseCreator()
            {
                return new KeycodeParcelableCreator();
            }

            public KeycodeParcelable(Keycode keycode)
            {
                Keycode = keycode;
            }

            public int DescribeContents()
            {
                return 0;
            }

            public void WriteToParcel(Parcel parcel, [GeneratedEnum] ParcelableWriteFlags flags)
            {
                parcel.WriteInt((int)Keycode);
            }
        }

        public class KeycodeParcelableCreator : Java.Lang.Object, IParcelableCreator
        {
            public Java.Lang.Object CreateFromParcel(Parcel source)
            {
                // Reads the int written by WriteToParcel and casts it back to the Keycode.
                return new KeycodeParcelable((Keycode)source.ReadInt());
            }

            public Java.Lang.Object[] NewArray(int size)
            {
                return new Java.Lang.Object[size];
            }
        }

        #endregion

        #region Constant Members 

		/// <summary>
		/// Tag given to the MediaSession when it is created.
		/// </summary>
		private const string SESSION_NAME = "SelletorRecorderSession";
        /// <summary>
        /// Request code for the launch pending intent. Action pending intents start at 1, so they
        /// never collide with it.
        /// </summary>
        private const int UI_PENDING_INTENT_ID = 0;

        #endregion

        #region Member Variables

		/// <summary>
		/// Holds the current section's album art between UpdateMetadata calls; it is recycled on
		/// replacement and on DisableRemoteControl.
		/// </summary>
		private Bitmap m_currentAlbumArt = null;
		/// <summary>
		/// The size requested from ImageSet.GetNativeImage for album art.
		/// </summary>
		private readonly System.Drawing.Size ThumbnailSizeIdealPx = new System.Drawing.Size(200, 200);
        /// <summary>
        /// Starts at 0, so the first position update inside section 0 does not refresh the
        /// metadata.
        /// </summary>
        private int m_lastSection = 0;
        private int m_nextPendingIntentId = 1;
        private MediaSession m_session;
        private MediaController m_mediaController;

        #endregion

        #region Nested Classes

        /// <summary>
        /// Holds the manager weakly so the session callback does not keep it alive; each callback
        /// does nothing once the manager is gone.
        /// </summary>
        private class SessionCallbacks : MediaSession.Callback
        {
            public SessionCallbacks(RemoteEventsManager owner)
            {
                m_weakOwner = new System.WeakReference<RemoteEventsManager>(owner);
            }

            #region Override MediaSession.Callback Members

            public override void OnPlay()
            {
                RemoteEventsManager owner = null;
                if (m_weakOwner.TryGetTarget(out owner))
                {
                    owner.Owner.StartPlaying();
                }
            }

            public override void OnSeekTo(long pos)
            {
                RemoteEventsManager owner = null;
                if (m_weakOwner.TryGetTarget(out owner))
                {
                    // The session gives the seek target in milliseconds, which is cast to int
                    // before it becomes a TimeUnit.
                    owner.Owner.DocPlayer.Seek(TimeUnit.FromMilliseconds((int)pos));
                }
            }

            public override void OnSkipToNext()
            {
                RemoteEventsManager owner = null;
                if (m_weakOwner.TryGetTarget(out owner))
                {
                    owner.SkipToNextChunk();
					// The session state is pushed straight after the skip so the reported position
					// matches the seek.
					owner.UpdateRemoteControlState();
                }
            }
            
            public override void OnSkipToPrevious()
            {
                RemoteEventsManager owner = null;
                if (m_weakOwner.TryGetTarget(out owner))
                {
                    owner.SkipToPreviousChunk();
					owner.UpdateRemoteControlState();
                }
            }

            public override void OnPause()
            {
                //will there ever be a way to get here via remote control? This is better than linking it to onstop even when it's always an error
                //anyway, but worth keeping an eye out for
                OnStop();
            }

            public override void OnStop()
            {
                RemoteEventsManager owner = null;
                if (m_weakOwner.TryGetTarget(out owner))
                {
                    owner.Owner.Stop();
                }
            }

            #endregion

            private System.WeakReference<RemoteEventsManager> m_weakOwner;
        }

        [BroadcastReceiver(Exported = false)]
        [IntentFilterAttribute(new string[] { "android.intent.action.MEDIA_BUTTON" })]
        public class RemoteEventsBroadcastReceiver : BroadcastReceiver
        {
            // Intents without MEDIA_BUTTON, without the keycode extra, or arriving while no
            // recording is current are dropped.
            public override void OnReceive(Context context, Intent intent)
            {
                if (intent == null || intent.Action != Intent.ActionMediaButton)
                {
                    return;
                }

                if (!intent.HasExtra(EmittedBundleKeys.MediaControlAction_KeycodeParcelable))
                    return;

                KeycodeParcelable keycodeParcelable = intent.GetParcelableExtra<KeycodeParcelable>(EmittedBundleKeys.MediaControlAction_KeycodeParcelable);
                ANRecordScreenController controller = AppControllerBase.SharedInstance.CurrentRecording;

                if (keycodeParcelable == null || controller == null)
                    return;

                // Assumes the current recording's RemoteEventsMan is this Android manager; the
                // cast throws otherwise.
                var manager = (RemoteEventsManager)controller.RemoteEventsMan;

                // Each keycode goes through the session's transport controls into
                // SessionCallbacks; pause therefore ends in Owner.Stop. Any other keycode is
                // ignored.
                switch (keycodeParcelable.Keycode)
                {
                    case Keycode.MediaPlay:
                        manager.MediaController.GetTransportControls().Play();
                        break;
                    case Keycode.MediaPause:
                        manager.MediaController.GetTransportControls().Pause();
                        break;
                    case Keycode.MediaStop:
                        manager.MediaController.GetTransportControls().Stop();
                        break;
                    case Keycode.MediaNext:
                        manager.MediaController.GetTransportControls().SkipToNext();
                        break;
                    case Keycode.MediaPrevious:
                        manager.MediaController.GetTransportControls().SkipToPrevious();
                        break;
                }
            }
        }

        #endregion
    }
}
