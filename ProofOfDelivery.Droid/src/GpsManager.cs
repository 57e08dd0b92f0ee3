/*
 * Tracks whether the device has a GPS fix and the last reported position, and tells subscribers
 * through OnGpsUpdated. Init picks a listener by Android version and registers it for satellite
 * status; Start and Stop then request and remove location updates, and a Start made before Init is
 * remembered in ms_blnShouldStart and carried out by Init. The listeners call back into
 * UpdateStatus, which changes the shared fix state under ms_objSyncRoot and raises the event,
 * while Valid and GetLocation read that state under the same lock. All members are static, so one
 * state serves the whole process.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Provider;
using Android.OS;

using com.valtatia.ProofOfDelivery.DeviceSpecific;

namespace com.valtatia.ProofOfDelivery.Droid
{
    internal class GpsManager
    {
        /// <summary>
        /// Guards ms_blnValid and the two coordinates, so a reader never sees the position of one
        /// update with the validity of another.
        /// </summary>
        private static readonly object ms_objSyncRoot = new object();

        public delegate void OnGpsUpdatedEventHandler(bool blnValid, double dblLongitude, double dblLatitude);
        public static event OnGpsUpdatedEventHandler OnGpsUpdated;

        private static LocationManager              ms_lmLocationManager = null;
        /// <summary>
        /// Only one of the two listeners is created, chosen in Init by SDK level; Start and Stop
        /// test which one is non-null.
        /// </summary>
        private static GpsManagerListener24         ms_gmlListener24    = null;
        private static GpsManagerListener23         ms_gmlListener23    = null;
        private static Activity                     ms_aActivity        = null;
        /// <summary>
        /// Set by Start when it runs before Init, so that Init starts updates itself; cleared by a
        /// Stop made before Init.
        /// </summary>
        private static bool                         ms_blnShouldStart   = false;
        /// <summary>
        /// True while location updates are requested; keeps Start and Stop from requesting or
        /// removing updates twice.
        /// </summary>
        private static bool                         ms_blnActive        = false;
        private static bool                         ms_blnValid         = false;
        /// <summary>
        /// Both coordinates are reset to 0.0 whenever the fix is lost.
        /// </summary>
        private static double                       ms_dblLongitude     = 0.0;
        private static double                       ms_dblLatitude      = 0.0;
        
        private GpsManager() { ; }

        public static bool GpsPresent
        {
            // Before Init there is no activity, so the null-conditional chain gives false.
            get => ms_aActivity?.PackageManager?.HasSystemFeature(PackageManager.FeatureLocationGps) ?? false;
        }

        public static bool GpsEnabled
        {
            // Also false before Init, as there is no LocationManager yet.
            get => ms_lmLocationManager != null ? ms_lmLocationManager.IsProviderEnabled(LocationManager.GpsProvider) : false;
        }

        public static void Init(Activity aActivity)
        {
            ms_aActivity = aActivity;
#pragma warning disable CS0618 // Type or member is obsolete
            ms_lmLocationManager = Application.Context.GetSystemService(Context.LocationService) as LocationManager;
            
            // N is API 24: from there satellite status comes through GnssStatus callbacks, below
            // it through the older GpsStatus listener.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                ms_gmlListener24 = new GpsManagerListener24();

                ms_lmLocationManager.RegisterGnssStatusCallback(ms_gmlListener24);

                // A Start made before Init, such as from OnResume while location permission was
                // still pending, is carried out here.
                if (ms_blnShouldStart)
                {
                    // Tells subscribers the current state at once, before the first location
                    // arrives.
                    SendUpdate();
                    // Zero minimum time and zero minimum distance ask for every update the GPS
                    // provider gives.
                    ms_lmLocationManager.RequestLocationUpdates(LocationManager.GpsProvider, 0, 0, ms_gmlListener24);
                    ms_blnActive = true;
                }
            }
            else
            {
                ms_gmlListener23 = new GpsManagerListener23(ms_lmLocationManager);

                ms_lmLocationManager.AddGpsStatusListener(ms_gmlListener23);

                if (ms_blnShouldStart)
                {
                    SendUpdate();
                    // Below API 24 the provider is picked through a fine-accuracy Criteria rather
                    // than named.
                    ms_lmLocationManager.RequestLocationUpdates(0, 0, new Criteria
                    {
                        Accuracy = Accuracy.Fine
                    }, ms_gmlListener23, null);
                    ms_blnActive = true;
                }
            }
#pragma warning restore CS0618 // Type or member is obsolete            
        }

        public static void EnsureGpsEnabled(Activity aActivity)
        {
            // No dialog when the device lacks GPS, or before Init, when GpsPresent is false.
            if (GpsPresent && !GpsEnabled)
            {
                GpsSettingsDialogFragment gsdfDialogFragment = new GpsSettingsDialogFragment(aActivity);
                gsdfDialogFragment.Show(aActivity.FragmentManager, "GpsDialog");
            }
        }

        public static void Start()
        {
            if (ms_blnActive == false)
            {
                // Without a LocationManager Init has not run yet, so the request is deferred
                // through ms_blnShouldStart.
                if (ms_lmLocationManager != null)
                {
                    SendUpdate();

                    // Each version's listener is registered again as Init registers it.
                    if (ms_gmlListener24 != null)
                    {
                        ms_lmLocationManager.RequestLocationUpdates(LocationManager.GpsProvider, 0, 0, ms_gmlListener24);
                    }
                    else if (ms_gmlListener23 != null)
                    {
                        ms_lmLocationManager.RequestLocationUpdates(0, 0, new Criteria
                        {
                            Accuracy = Accuracy.Fine
                        }, ms_gmlListener23, null);
                    }

                    ms_blnActive = true;
                }
                else
                {
                    ms_blnShouldStart = true;
                }
            }
        }

        /// <summary>
        /// Repeated calls are ignored while inactive; before Init, a Stop cancels a pending Start.
        /// </summary>
        public static void Stop()
        {
            if (ms_blnActive == true || ms_blnShouldStart == true)
            {
                // After Init only the location updates are removed; the satellite status
                // registration made by Init stays in place.
                if (ms_lmLocationManager != null)
                {
                    if (ms_gmlListener24 != null)
                    {
                        ms_lmLocationManager.RemoveUpdates(ms_gmlListener24);
                    }
                    else if (ms_gmlListener23 != null)
                    {
                        ms_lmLocationManager.RemoveUpdates(ms_gmlListener23);
                    }

                    ms_blnActive = false;
                }
                else
                {
                    ms_blnShouldStart = false;
                }
            }
        }

        public static bool Valid
        {
            get
            {
                lock (ms_objSyncRoot)
                {
                    return ms_blnValid;
                }
            }
        }

        public static GpsCoords GetLocation()
        {
            lock (ms_objSyncRoot)
            {
                // Copies the three values under the lock, so validity and coordinates come from
                // the same update.
                return new GpsCoords(ms_blnValid, ms_dblLongitude, ms_dblLatitude);
            }
        }

        private static void SendUpdate()
        {
            // Runs on the caller's thread; when called from UpdateStatus, handlers run while
            // ms_objSyncRoot is held.
            OnGpsUpdated?.Invoke(ms_blnValid, ms_dblLongitude, ms_dblLatitude);
        }

        public static void UpdateStatus(bool blnValid)
        {
            lock (ms_objSyncRoot)
            {
                // Only a change is reported, so false after false raises no event. Example: valid
                // at (12.5, 48.1), then false, raises the event with (false, 0.0, 0.0).
                if (blnValid != ms_blnValid)
                {
                    ms_blnValid = blnValid;

                    if (blnValid == false)
                    {
                        ms_dblLongitude = 0.0;
                        ms_dblLatitude  = 0.0;
                    }

                    SendUpdate();
                }
            }
        }

        public static void UpdateStatus(double dblLongitude, double dblLatitude)
        {
            lock (ms_objSyncRoot)
            {
                // A position always counts as a fix, and every call raises the event, even with
                // coordinates equal to the last ones.
                ms_blnValid     = true;
                ms_dblLongitude = dblLongitude;
                ms_dblLatitude  = dblLatitude;

                SendUpdate();
            }
        }
    }
}
