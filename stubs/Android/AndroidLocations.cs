// Stand-in for Android.Locations: the location manager with its GPS provider, and the
// callbacks and listeners it feeds from the device input that Handset reports.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;
using Android.Stub;

namespace Android.Locations
{
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2,
    }

    public enum Accuracy
    {
        Fine = 1,
        Coarse = 2,
    }

    public enum GpsEvent
    {
        Started = 1,
        Stopped = 2,
        FirstFix = 3,
        SatelliteStatus = 4,
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras);
    }

    public class GnssStatus : Java.Lang.Object
    {
        private readonly bool[] m_ablnUsedInFix;

        internal GnssStatus(bool[] ablnUsedInFix)
        {
            m_ablnUsedInFix = ablnUsedInFix;
        }

        public int SatelliteCount => m_ablnUsedInFix.Length;

        public bool UsedInFix(int intIndex)
        {
            return m_ablnUsedInFix[intIndex];
        }

        public abstract class Callback : Java.Lang.Object
        {
            public virtual void OnStarted()
            {
            }

            public virtual void OnStopped()
            {
            }

            public virtual void OnSatelliteStatusChanged(GnssStatus status)
            {
            }
        }
    }

    public class GpsSatellite : Java.Lang.Object
    {
        private readonly bool m_blnUsedInFix;

        internal GpsSatellite(bool blnUsedInFix)
        {
            m_blnUsedInFix = blnUsedInFix;
        }

        public bool UsedInFix()
        {
            return m_blnUsedInFix;
        }
    }

    public class GpsStatus : Java.Lang.Object
    {
        private readonly List<Java.Lang.Object> m_lstSatellites;

        internal GpsStatus(IEnumerable<bool> ablnUsedInFix)
        {
            m_lstSatellites = ablnUsedInFix.Select(b => (Java.Lang.Object)new GpsSatellite(b)).ToList();
        }

        public Java.Util.IIterable Satellites => new Java.Util.ListIterable(m_lstSatellites);

        public interface IListener
        {
            void OnGpsStatusChanged([GeneratedEnum] GpsEvent e);
        }
    }

    /// <summary>
    /// One device-wide location manager with a single provider, "gps".
    /// </summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        internal static LocationManager Instance { get; } = new LocationManager();

        internal readonly List<GnssStatus.Callback> m_lstGnssCallbacks = new List<GnssStatus.Callback>();
        internal readonly List<GpsStatus.IListener> m_lstStatusListeners = new List<GpsStatus.IListener>();
        internal readonly List<ILocationListener> m_lstLocationListeners = new List<ILocationListener>();
        internal bool[] m_ablnSatellites = new bool[0];

        public bool IsProviderEnabled(string strProvider)
        {
            // Only "gps" can be enabled here, whereas Android also has other providers, such as
            // "network" and "passive", that can be on.
            return strProvider == GpsProvider && Handset.GpsEnabled;
        }

        public bool RegisterGnssStatusCallback(GnssStatus.Callback cCallback)
        {
            m_lstGnssCallbacks.Add(cCallback);
            return true;
        }

        public bool AddGpsStatusListener(GpsStatus.IListener lListener)
        {
            m_lstStatusListeners.Add(lListener);
            return true;
        }

        public void RequestLocationUpdates(string strProvider, long lngMinTime, float fltMinDistance, ILocationListener llListener)
        {
            // The provider name, minimum time and minimum distance are ignored, so every reported
            // position reaches the listener, whereas Android uses the time and distance to space
            // out updates.
            if (!m_lstLocationListeners.Contains(llListener))
                m_lstLocationListeners.Add(llListener);
        }

        public void RequestLocationUpdates(long lngMinTime, float fltMinDistance, Criteria cCriteria, ILocationListener llListener, Looper lLooper)
        {
            // The criteria and looper are ignored and updates always come from GPS on the thread
            // that reports them, whereas Android picks the provider that best meets the criteria
            // and calls the listener on the given looper.
            RequestLocationUpdates(GpsProvider, lngMinTime, fltMinDistance, llListener);
        }

        public void RemoveUpdates(ILocationListener llListener)
        {
            m_lstLocationListeners.Remove(llListener);
        }

        public GpsStatus GetGpsStatus(GpsStatus gsStatus)
        {
            // The status passed in is ignored and a new one is always returned, whereas Android
            // refills and returns a non-null status.
            return new GpsStatus(m_ablnSatellites);
        }
    }
}
