// The stand-in's device side: what a phone and its user would do to the app. A host or a test
// launches the activity, reports positions, satellites and engine state, answers permission
// requests, presses snackbar and dialog buttons and sees the page on screen.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Support.Design.Widget;
using Xamarin.Forms;

namespace Android.Stub
{
    public static class Handset
    {
        private static (Activity Activity, string[] Permissions, int RequestCode)? ms_prPending;

        public static string PackageName { get; private set; }

        public static bool HasGps { get; set; } = true;

        /// <summary>
        /// Whether the GPS provider is switched on in the location settings.
        /// </summary>
        public static bool GpsEnabled { get; set; } = true;

        public static bool ShowRationale { get; set; }

        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

        /// <summary>
        /// The user's answer to every permission request, or null to leave each request waiting
        /// for AnswerPermissionRequest.
        /// </summary>
        public static Permission? PermissionAnswer { get; set; } = Permission.Granted;

        public static string[] PendingPermissionRequest => ms_prPending?.Permissions;

        public static List<Intent> StartedActivities { get; } = new List<Intent>();

        public static Snackbar Snackbar { get; internal set; }

        public static AlertDialog Dialog { get; internal set; }

        /// <summary>
        /// The page on screen.
        /// </summary>
        public static Page Screen { get; internal set; }

        /// <summary>
        /// Starts the app's process anew and the activity in it on the main thread: OnCreate, then
        /// OnResume. The app's data folder exists from then on, as after an install.
        /// </summary>
        public static T Launch<T>(string strPackageName) where T : Activity, new()
        {
            PackageName = strPackageName;
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create);
            return OnMain(() =>
            {
                Context.ms_lstReceivers.Clear();
                LocationManager.Instance.m_lstGnssCallbacks.Clear();
                LocationManager.Instance.m_lstStatusListeners.Clear();
                LocationManager.Instance.m_lstLocationListeners.Clear();
                T tActivity = new T();
                tActivity.OnCreate(null);
                tActivity.OnResume();
                return tActivity;
            });
        }

        public static void Pause(Activity aActivity)
        {
            OnMain(aActivity.OnPause);
        }

        public static void Resume(Activity aActivity)
        {
            OnMain(aActivity.OnResume);
        }

        public static T OnMain<T>(Func<T> fnWork)
        {
            return Looper.MainLooper.Run(fnWork);
        }

        public static void OnMain(Action aWork)
        {
            Looper.MainLooper.Run(() => { aWork(); return 0; });
        }

        public static void SendBroadcast(Intent iIntent)
        {
            global::Android.App.Application.Context.SendBroadcast(iIntent);
        }

        /// <summary>
        /// A position from the GPS provider, while it is on, to every listener asking for updates.
        /// </summary>
        public static void ReportLocation(double dblLatitude, double dblLongitude)
        {
            OnMain(() =>
            {
                if (GpsEnabled)
                {
                    foreach (ILocationListener llListener in LocationManager.Instance.m_lstLocationListeners.ToList())
                        llListener.OnLocationChanged(new Location { Latitude = dblLatitude, Longitude = dblLongitude });
                }
            });
        }

        /// <summary>
        /// The satellites in view, each used in the fix or not, to the GNSS callbacks and the GPS
        /// status listeners.
        /// </summary>
        public static void ReportSatellites(params bool[] ablnUsedInFix)
        {
            OnMain(() =>
            {
                LocationManager.Instance.m_ablnSatellites = ablnUsedInFix;
                foreach (GnssStatus.Callback cCallback in LocationManager.Instance.m_lstGnssCallbacks.ToList())
                    cCallback.OnSatelliteStatusChanged(new GnssStatus(ablnUsedInFix));
                foreach (GpsStatus.IListener lListener in LocationManager.Instance.m_lstStatusListeners.ToList())
                    lListener.OnGpsStatusChanged(GpsEvent.SatelliteStatus);
            });
        }

        public static void ReportEngine(bool blnStarted)
        {
            OnMain(() =>
            {
                foreach (GnssStatus.Callback cCallback in LocationManager.Instance.m_lstGnssCallbacks.ToList())
                {
                    if (blnStarted) cCallback.OnStarted(); else cCallback.OnStopped();
                }
                foreach (GpsStatus.IListener lListener in LocationManager.Instance.m_lstStatusListeners.ToList())
                    lListener.OnGpsStatusChanged(blnStarted ? GpsEvent.Started : GpsEvent.Stopped);
            });
        }

        public static void PressSnackbarAction()
        {
            Snackbar sbSnackbar = Snackbar;
            Snackbar = null;
            OnMain(() => sbSnackbar.OnAction(null));
        }

        public static void PressDialogButton(bool blnPositive)
        {
            AlertDialog adDialog = Dialog;
            Dialog = null;
            OnMain(() => (blnPositive ? adDialog.OnPositive : adDialog.OnNegative)?.Invoke(adDialog, new DialogClickEventArgs(blnPositive ? -1 : -2)));
        }

        /// <summary>
        /// The user answers the waiting permission request; the activity hears it on the main
        /// thread.
        /// </summary>
        public static void AnswerPermissionRequest(Permission pAnswer)
        {
            var prRequest = ms_prPending.Value;
            ms_prPending = null;
            Looper.MainLooper.Post(() =>
            {
                if (pAnswer == Permission.Granted)
                    GrantedPermissions.UnionWith(prRequest.Permissions);
                prRequest.Activity.OnRequestPermissionsResult(prRequest.RequestCode, prRequest.Permissions, prRequest.Permissions.Select(p => pAnswer).ToArray());
            });
        }

        /// <summary>
        /// The waiting permission request is interrupted; the activity hears empty arrays.
        /// </summary>
        public static void InterruptPermissionRequest()
        {
            var prRequest = ms_prPending.Value;
            ms_prPending = null;
            Looper.MainLooper.Post(() => prRequest.Activity.OnRequestPermissionsResult(prRequest.RequestCode, new string[0], new Permission[0]));
        }

        internal static void RequestPermissions(Activity aActivity, string[] astrPermissions, int intRequestCode)
        {
            ms_prPending = (aActivity, astrPermissions, intRequestCode);
            if (PermissionAnswer.HasValue)
                AnswerPermissionRequest(PermissionAnswer.Value);
        }
    }
}
