/*
 * Feeds GpsManager on devices below API 24, through the deprecated GpsStatus listener interface as
 * well as ILocationListener. Satellite status events decide whether a fix exists, provider status
 * changes can set or clear it, and each new location passes its coordinates to
 * GpsManager.UpdateStatus. The started and stopped events call GpsManager.Start and Stop, whose
 * flags keep a repeated call from doing anything.
 */
using Android.Locations;
using Android.OS;
using Android.Runtime;

using Java.Util;

using Java.Lang;

using Object = Java.Lang.Object;
using Math = System.Math;

namespace com.valtatia.ProofOfDelivery.Droid
{
#pragma warning disable CS0618 // Type or member is obsolete
    internal class GpsManagerListener23 : Object, ILocationListener, GpsStatus.IListener
#pragma warning restore CS0618 // Type or member is obsolete
    {
        /// <summary>
        /// Needed to fetch the current GpsStatus when a satellite status event arrives, since the
        /// event itself carries no data.
        /// </summary>
        private LocationManager m_lmManager;

        public GpsManagerListener23(LocationManager lmManager)
        {
            m_lmManager = lmManager;
        }

#pragma warning disable CS0618 // Type or member is obsolete
        public void OnGpsStatusChanged([GeneratedEnum] GpsEvent e)
#pragma warning restore CS0618 // Type or member is obsolete
        {
            switch (e)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                // Start returns at once when updates are already active, so this does nothing
                // after a normal start.
                case GpsEvent.Started:
#pragma warning restore CS0618 // Type or member is obsolete
                    GpsManager.Start();
                    break;

#pragma warning disable CS0618 // Type or member is obsolete
                case GpsEvent.Stopped:
#pragma warning restore CS0618 // Type or member is obsolete
                    GpsManager.Stop();
                    break;

#pragma warning disable CS0618 // Type or member is obsolete
                // No action: the fix is reported through satellite status and location events
                // instead.
                case GpsEvent.FirstFix:
#pragma warning restore CS0618 // Type or member is obsolete
                    break;

#pragma warning disable CS0618 // Type or member is obsolete
                case GpsEvent.SatelliteStatus:
#pragma warning restore CS0618 // Type or member is obsolete
                    bool blnValid = false;
#pragma warning disable CS0618 // Type or member is obsolete
                    // Passing null makes the manager return a new GpsStatus instead of filling an
                    // existing one.
                    GpsStatus gsStatus = m_lmManager.GetGpsStatus(null);
#pragma warning restore CS0618 // Type or member is obsolete

                    if (gsStatus != null)
                    {
                        // Both Java wrappers are disposed after the scan, releasing their
                        // references.
                        using (IIterable itSatellites = gsStatus.Satellites)
                        using (IIterator itIterator = itSatellites.Iterator())
                        {
                            while (itIterator.HasNext)
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                // The fix counts as valid as soon as one satellite is used in it,
                                // and the scan stops there; with no satellites at all it stays
                                // false.
                                if (itIterator.Next() is GpsSatellite gssInfo)
                                {
                                    if (gssInfo.UsedInFix() == true)
                                    {
                                        blnValid = true;
                                        break;
                                    }
                                }
#pragma warning restore CS0618 // Type or member is obsolete
                            }
                        }
                    }
                    else
                    {
                        // When no status can be read, the fix is taken as valid rather than
                        // cleared.
                        blnValid = true;
                    }

                    OnFixChanged(blnValid);
                    break;
            }
        }

        public void OnProviderDisabled(string provider) { ; }
        public void OnProviderEnabled(string provider) { ; }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
            if (provider.Equals(LocationManager.GpsProvider))
            {
#pragma warning disable CS0618 // Type or member is obsolete
                // Only the GPS provider counts: Available sets the fix, OutOfService and
                // TemporarilyUnavailable clear it.
                OnFixChanged(status == Availability.Available);
#pragma warning restore CS0618 // Type or member is obsolete
            }
        }

        public void OnLocationChanged(Location location)
        {
            // Each location sets the fix and its coordinates, whatever the satellite status last
            // said.
            GpsManager.UpdateStatus(location.Longitude, location.Latitude);
        }

        private void OnFixChanged(bool blnValid)
        {
            GpsManager.UpdateStatus(blnValid);
        }
    }
}
