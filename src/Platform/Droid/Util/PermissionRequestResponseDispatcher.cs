/*
 * Hands out integer request codes and maps each one to a callback, so the Activity's
 * permission-result callback can be routed back to whoever asked. PerformActionWithPermissions
 * requests only the permissions not yet granted, through a self-removing handler. If nothing is
 * missing, it calls the action immediately with true. RequestPermission wraps the same flow in a
 * Task.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;

namespace AudioNote.Platform.Droid.Util
{
    internal class PermissionRequestResponseDispatcher
    {
        public delegate void PermissionResultHandlerDelegate(string[] permissions, Permission[] grantResults);

        Dictionary<int, PermissionResultHandlerDelegate> m_handlerMap;
        /// <summary>
        /// Only ever incremented, so each handler added through this instance gets a new code; the
        /// starting value lets callers keep these codes apart from other request-code ranges.
        /// </summary>
        int m_nextFreeRequestId;

        public PermissionRequestResponseDispatcher(int startingRequestId = 0)
        {
            m_handlerMap = new Dictionary<int, PermissionResultHandlerDelegate>();
            m_nextFreeRequestId = startingRequestId;
        }

        /// <summary>
        /// Unknown codes return false so the caller can try another dispatcher; the handler is not
        /// removed here.
        /// </summary>
        public bool OnRequestPermissionResult(int requestId, string[] permissions, Permission[] grantResults)
        {
            if (m_handlerMap.ContainsKey(requestId))
            {
                m_handlerMap[requestId](permissions, grantResults);
                return true;
            }
            return false;
        }

        public int AddRequestHandler(PermissionResultHandlerDelegate handler)
        {
            int requestId = NextRequestId();
            m_handlerMap.Add(requestId, handler);
            return requestId;
        }

        public bool RemoveRequestHandler(int handlerId)
        {
            return m_handlerMap.Remove(handlerId);
        }

        public void PerformActionWithPermission(string permission, Activity context, Action<bool> action)
        {
            PerformActionWithPermissions(new[] { permission }, context, action);
        }

        public System.Threading.Tasks.Task<bool> RequestPermission(string permission, Activity context)
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            // If every permission is already granted, the action runs synchronously and the
            // returned task is already complete.
            PerformActionWithPermission(permission, context, (granted) =>
            {
                tcs.SetResult(granted);
            });
            return tcs.Task;
        }

        public void PerformActionWithPermissions(IEnumerable<string> permissions, Activity context, Action<bool> action)
        {
            int handlerId;

            // Filter request to those permissions that haven't been granted already
            var neededPermissions = new List<string>();
            foreach (var permission in permissions)
            {
                if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(context, permission) != Permission.Granted)
                {
                    neededPermissions.Add(permission);
                }
            }

            if (neededPermissions.Count > 0)
            {
                // Set before the lambda captures it; the real id is assigned before
                // RequestPermissions is called, so the callback sees the right id when it removes
                // itself.
                handlerId = -1;
                handlerId = AddRequestHandler((requestedPermissions, grantResults) =>
                {
                    RemoveRequestHandler(handlerId);
                    foreach (Permission permission in grantResults)
                    {
                        // Any denial gives false. An empty grantResults, as when the request is
                        // cancelled, also gives false through the Length check. For example,
                        // [Granted, Denied] gives false and [Granted, Granted] gives true.
                        if (permission == Permission.Denied)
                        {
                            action(false);
                            return;
                        }
                    }
                    action(grantResults.Length > 0);
                });

                AndroidX.Core.App.ActivityCompat.RequestPermissions(context, neededPermissions.ToArray(), handlerId);
            }
            else
            {
                action(true);
            }
        }

        int NextRequestId()
        {
            return m_nextFreeRequestId++;
        }
    }
}
