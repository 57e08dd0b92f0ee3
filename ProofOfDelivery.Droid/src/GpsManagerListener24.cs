/*
 * Feeds GpsManager on API 24 and up: as a GnssStatus callback it follows GNSS start, stop and
 * satellite status, and as a location listener it passes each new position on. It behaves like the
 * pre-24 listener, but reads satellites from the GnssStatus it is handed rather than querying the
 * LocationManager.
 */
using System;
using Android.Locations;
using Android.OS;
using Android.Content;
using Android.App;
using Android.Runtime;

using Object = Java.Lang.Object;

namespace com.valtatia.ProofOfDelivery.Droid
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Interoperability", "CA1416:Validate platform compatibility", Justification = "<Pending>")]
    internal class GpsManagerListener24 : GnssStatus.Callback, ILocationListener
    {
        public override void OnStarted()
        {
            GpsManager.Start();
        }

        public override void OnStopped()
        {
            GpsManager.Stop();
        }

        public override void OnSatelliteStatusChanged(GnssStatus gsStatus)
        {
            bool blnValid = false;

            // Valid once any satellite is used in the fix; a status with zero satellites gives
            // false.
            for (int intIndex = 0; intIndex < gsStatus.SatelliteCount; ++intIndex)
            {
                if (gsStatus.UsedInFix(intIndex) == true)
                {
                    blnValid = true;
                    break;
                }
            }

            OnFixChanged(blnValid);
        }

        public void OnProviderDisabled(string provider) { ; }

        public void OnProviderEnabled(string provider) { ; }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
            if (provider.Equals(LocationManager.GpsProvider))
            {
#pragma warning disable CS0618 // Type or member is obsolete
                // Only the GPS provider's status changes the fix; any value but Available clears
                // it.
                OnFixChanged(status == Availability.Available);
#pragma warning restore CS0618 // Type or member is obsolete
            }
        }

        public void OnLocationChanged(Location location)
        {
            GpsManager.UpdateStatus(location.Longitude, location.Latitude);
        }

        private void OnFixChanged(bool blnValid)
        {
            GpsManager.UpdateStatus(blnValid);
        }
    }
}
