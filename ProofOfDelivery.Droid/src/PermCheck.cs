/*
 * Queues groups of runtime permissions and asks for them one group at a time, each submission with
 * its own request code. RequestPermissions only adds a group; PerformRequests submits the first
 * queued group, and every later submission is driven from OnRequestPermissionsResult, which the
 * activity must forward to. Each result is offered to all groups, the next group neither granted
 * nor refused is submitted, and when none is left each granted group's success action runs,
 * followed by the completion action. A group may first show its rationale in a Snackbar and ask
 * only when the user taps OK.
 */
using System;
using System.Collections.Generic;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Provider;
using Android.Telephony;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.Design.Widget;
using Android.Views;

using Environment = Android.OS.Environment;

namespace com.valtatia.ProofOfDelivery.Droid
{
    internal class PermCheck
    {
        /// <summary>
        /// Guards the request list and the request code counter.
        /// </summary>
        private static object ms_objSyncRoot = new object();

        /// <summary>
        /// Holds one group's permissions, rationale and success action, and tracks how far its
        /// request got.
        /// </summary>
        private class PermissionsRequest
        {
            /// <summary>
            /// Code of the latest submission; -1 until submitted, so no result matches before that.
            /// </summary>
            private int     m_intRequestIndex;
            private string  m_strRationale;

            private Action<Activity>    m_aOnSuccess;

            private string[]    m_astrPermissions;

            public bool Queried     { get; private set; }
            public bool Requested   { get; private set; }
            public bool Received    { get; private set; }
            public bool Obtained    { get; private set; }

            public PermissionsRequest(string strRationale, Action<Activity> aOnSuccess, string[] astrPermissions)
            {
                m_intRequestIndex   = -1;
                m_strRationale      = strRationale;
                m_aOnSuccess        = aOnSuccess;
                m_astrPermissions   = astrPermissions;
            }

            public void Submit(Activity aActivity)
            {
                int intIndex;
                bool blnShowMsg = false;

                //If there are any permissions to acquire
                for (intIndex = 0; intIndex < m_astrPermissions.Length; ++intIndex)
                {
                    // Only permissions still missing are considered, and a rationale for any one
                    // of them is enough to show the message.
                    if (ContextCompat.CheckSelfPermission(aActivity, m_astrPermissions[intIndex]) != Permission.Granted)
                    {
                        blnShowMsg |= ActivityCompat.ShouldShowRequestPermissionRationale(aActivity, m_astrPermissions[intIndex]);
                    }
                }

                // Every submission takes a fresh code, so a late result from an earlier submission
                // of this group no longer matches.
                m_intRequestIndex = GetNewRequestIndex();

                if (blnShowMsg == true)
                {
                    Queried = true;
                    
                    // The Snackbar stays until tapped; the system request is made only from its OK
                    // action.
                    Snackbar.Make(aActivity.Window.DecorView.FindViewById(global::Android.Resource.Id.Content), 
                        m_strRationale, Snackbar.LengthIndefinite).SetAction("OK", v =>
                        { 
                            Requested = true;
                            ActivityCompat.RequestPermissions(aActivity, m_astrPermissions, m_intRequestIndex);
                        }).Show();
                }
                else
                {
                    Requested = true;
                    ActivityCompat.RequestPermissions(aActivity, m_astrPermissions, m_intRequestIndex);
                }
            }

            public void OnReceived(int intRequestCode, string[] astrPermissions, Permission[] apResults)
            {
                // Results carrying a different code belong to another group and are ignored, as
                // are the empty ones of an interrupted request, which is then asked again.
                if (intRequestCode == m_intRequestIndex && apResults.Length > 0)
                {
                    Received = true;

                    int intIndex;
                    bool blnObtained = true;

                    for (intIndex = 0; intIndex < astrPermissions.Length; ++intIndex)
                    {
                        // One denied permission makes the whole group not obtained. Example:
                        // results Granted, Denied give false.
                        if (apResults[intIndex] != Permission.Granted)
                        {
                            blnObtained = false;
                            break;
                        }
                    }

                    Obtained = blnObtained;
                }
            }

            public void OnComplete(Activity aActivity)
            {
                // A group that was denied or never answered runs nothing.
                if (Obtained == true) { m_aOnSuccess?.Invoke(aActivity); }
            }

            /// <summary>
            /// Denied with no rationale left to show: the user asked not to be asked again, and
            /// a new request would be denied at once.
            /// </summary>
            public bool Refused(Activity aActivity)
            {
                // A group not yet answered, or one granted, is never counted as refused.
                if (Received == false || Obtained == true) { return false; }

                foreach (string strPermission in m_astrPermissions)
                {
                    // A missing permission that may still show a rationale can be asked again.
                    // Example: denied once, it shows a rationale, so false; denied with
                    // don't-ask-again it shows none, so true.
                    if (ContextCompat.CheckSelfPermission(aActivity, strPermission) != Permission.Granted &&
                        ActivityCompat.ShouldShowRequestPermissionRationale(aActivity, strPermission))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        private static List<PermissionsRequest> ms_lstRequests = new List<PermissionsRequest>();
        /// <summary>
        /// Request codes start at 101 and grow by one with each submission.
        /// </summary>
        private static int ms_intCurrentRequestIndex = 101;

        /// <summary>
        /// Replaced on each PerformRequests call and run after the success actions once nothing is
        /// left to ask.
        /// </summary>
        private static Action<Activity> ms_aOnComplete;

        public static bool HasPermissions(params string[] astrPermissions)
        {
            foreach (string strPerm in astrPermissions)
            {
                // Reads MainActivity.Instance, so it must be called after the activity has set it.
                if (ContextCompat.CheckSelfPermission(MainActivity.Instance, strPerm) != Permission.Granted)
                {
                    return false;
                }
            }

            return true;
        }

        public static void RequestPermissions(string[] astrPermissions, string strRationale, Action<Activity> aOnSuccess)
        {
            lock (ms_objSyncRoot)
            {
                // Only queues the group; nothing is asked until PerformRequests or a later result
                // submits it.
                ms_lstRequests.Add(new PermissionsRequest(strRationale, aOnSuccess, astrPermissions));
            }
        }

        public static void PerformRequests(Activity aActivity, Action<Activity> aOnComplete)
        {
            PermissionsRequest prRequest = null;

            ms_aOnComplete = aOnComplete;

            lock (ms_objSyncRoot)
            {
                if (ms_lstRequests.Count > 0)
                {
                    // Only the first group is submitted here; later groups follow from the
                    // results.
                    prRequest = ms_lstRequests[0];
                }
            }

            // Submitted outside the lock; with an empty queue nothing is asked and no completion
            // action runs.
            prRequest?.Submit(aActivity);
        }
                
        public static void OnRequestPermissionsResult(Activity aActivity, int intRequestCode, string[] astrPermissions, Permission[] apResults)
        {
            lock (ms_objSyncRoot)
            {
                foreach (PermissionsRequest prRequest in ms_lstRequests)
                {
                    // Each group compares the code itself, so only the one submitted with it
                    // records the result.
                    prRequest.OnReceived(intRequestCode, astrPermissions, apResults);
                }

                PermissionsRequest prNew = null;

                // The first group not yet granted is submitted next, including one the user just
                // denied, unless the user refused to be asked again.
                foreach (PermissionsRequest prRequest in ms_lstRequests)
                {
                    if (prRequest.Obtained == false && prRequest.Refused(aActivity) == false)
                    {
                        prNew = prRequest;
                        break;
                    }
                }

                if (prNew != null)
                {
                    prNew.Submit(aActivity);
                }
                // ~~~ No more to obtain ~~~
                else
                {
                    // Success actions run only for the groups granted, once none is left to ask.
                    foreach (PermissionsRequest prRequest in ms_lstRequests)
                    {
                        prRequest.OnComplete(aActivity);
                    }
                    
                    ms_aOnComplete?.Invoke(aActivity);
                }
            }
        }

        private static int GetNewRequestIndex()
        {
            int intResult;

            lock (ms_objSyncRoot)
            {
                // Taken under the lock so that two submissions never share a code.
                intResult = ms_intCurrentRequestIndex;
                ++ms_intCurrentRequestIndex;
            }

            return intResult;
        }
    }
}
