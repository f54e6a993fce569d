/*
 * Posts local Android notifications, using per-notification priority before API 26 (O) and
 * notification channels from API 26 on. On API 26 and later, CreateChannels must run before Show,
 * because Show posts to whichever of the two channel IDs its highPriority flag selects, and that
 * channel must already be registered. GetNextNotificationID hands out IDs from one static counter
 * shared by all callers. Posting with an ID that is already showing replaces that notification.
 * Both branches expand the message with BigTextStyle and remove the notification once it is
 * tapped.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AudioNote.Util;


namespace AudioNote.Droid {
    internal class NotificationsHelper {


        public static String				CHANNEL_ID_NORMAL_PRIORITY				        = "com.selletor.selletorrecorder";
        public static String 				CHANNEL_ID_HIGH_PRIORITY		                = "com.selletor.selletorrecorder.highpriority";

        /// <summary>
        /// Process-wide counter that starts again at 0 whenever the process restarts.
        /// </summary>
        static int							nextNotificationID				                = 0;

        public static void CreateChannels()
        {
            // Channels exist only from API 26, so on older versions nothing is registered and Show
            // sets the priority on each notification instead.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O) {

                CreateChannel(CHANNEL_ID_NORMAL_PRIORITY, "General Notifications", NotificationImportance.Low);
                CreateChannel(CHANNEL_ID_HIGH_PRIORITY, "Important Notifications", NotificationImportance.High);
            }
        }

        public static int GetNextNotificationID()
        {
            // Post-increment returns the current value and then advances it, so the IDs run 0, 1,
            // 2 and so on.
            return nextNotificationID++;
        }

        public static void Show(int notificationID, PendingIntent intent, String title, string message, bool highPriority)
        {
            Context context = Application.Context;
            Notification notification;                        

            var bigTextStyle = new Notification.BigTextStyle();
            bigTextStyle.BigText(message);
            
            if (Build.VERSION.SdkInt < BuildVersionCodes.O) {
                
                // SetPriority takes an int, hence the cast of the enum.
                var priority = highPriority ? NotificationPriority.High : NotificationPriority.Low;
                var builder = new Notification.Builder(context)
                                .SetContentTitle(title)
                                .SetContentText(message)
                                .SetSmallIcon(Resource.Drawable.UseImportXarmarin_32)
                                .SetStyle(bigTextStyle)
                                .SetPriority((int)priority)
                                .SetContentIntent(intent)
                                .SetAutoCancel(true);

                notification = builder.Build();
            }
            else {

                // From API 26 on, importance comes from the channel rather than from SetPriority.
                // The small icon also differs between the two branches.
                String channelID = highPriority ? CHANNEL_ID_HIGH_PRIORITY : CHANNEL_ID_NORMAL_PRIORITY;
                var builder = new Notification.Builder(context, channelID)
                                .SetContentTitle(title)
                                .SetContentText(message)
                                .SetSmallIcon(Resource.Drawable.ic_stat_notification)
                                .SetStyle(bigTextStyle)
                                .SetContentIntent(intent)
                                .SetAutoCancel(true);
                
                notification = builder.Build();
            }

            var manager = (NotificationManager)Application.Context.GetSystemService (Context.NotificationService);
            manager.Notify (notificationID, notification);
                        
        }

        static void CreateChannel(String channelID, String channelName, NotificationImportance importance)
        {
            Context context = Application.Context;
            // Public lockscreen visibility shows the full content on the lock screen, and
            // SetShowBadge(false) keeps these notifications off launcher badges.
            var channel = new NotificationChannel (channelID, channelName, importance){LockscreenVisibility = NotificationVisibility.Public};
            channel.SetShowBadge (false);

            var manager = (NotificationManager)context.GetSystemService (Context.NotificationService);
            manager.CreateNotificationChannel (channel);
        }

    }
}
