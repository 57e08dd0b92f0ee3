// Stand-in for Android.Content and Android.Content.PM: contexts, intents, broadcasts, the
// package manager and permission results.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Stub;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string LocationService = "location";

        internal static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> ms_lstReceivers = new List<(BroadcastReceiver, IntentFilter)>();

        public string PackageName => Handset.PackageName;

        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();

        /// <summary>
        /// The app's cache folder, beside its data.
        /// </summary>
        public Java.IO.File CacheDir
        {
            get
            {
                string strPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "cache");
                System.IO.Directory.CreateDirectory(strPath);
                return new Java.IO.File(strPath);
            }
        }

        public Java.Lang.Object GetSystemService(string strName)
        {
            // Only the location service name gives a service here and any other name gives null,
            // whereas Android returns a service for each of its system service names.
            return strName == LocationService ? Locations.LocationManager.Instance : null;
        }

        public Intent RegisterReceiver(BroadcastReceiver brReceiver, IntentFilter ifFilter)
        {
            lock (ms_lstReceivers)
            {
                ms_lstReceivers.Add((brReceiver, ifFilter));
            }
            // Always returns null, even when a sticky broadcast matches the filter, whereas
            // Android returns that sticky intent.
            return null;
        }

        /// <summary>
        /// Each receiver whose filter names the action gets the intent on the main thread.
        /// </summary>
        public void SendBroadcast(Intent iIntent)
        {
            List<BroadcastReceiver> lstReceivers;
            lock (ms_lstReceivers)
            {
                lstReceivers = ms_lstReceivers.Where(r => r.Filter.Action == iIntent.Action).Select(r => r.Receiver).ToList();
            }
            foreach (BroadcastReceiver brReceiver in lstReceivers)
            {
                Looper.MainLooper.Post(() => brReceiver.OnReceive(this, iIntent));
            }
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        public string Action { get; }

        public IntentFilter(string strAction)
        {
            Action = strAction;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        GrantWriteUriPermission = 2,
    }

    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, object> m_dicExtras = new Dictionary<string, object>();

        public string Action { get; }

        public ActivityFlags Flags { get; private set; }

        public Intent(string strAction)
        {
            Action = strAction;
        }

        public Intent PutExtra(string strName, string strValue)
        {
            m_dicExtras[strName] = strValue;
            return this;
        }

        public Intent PutExtra(string strName, Net.Uri uValue)
        {
            m_dicExtras[strName] = uValue;
            return this;
        }

        public Intent AddFlags(ActivityFlags afFlags)
        {
            Flags |= afFlags;
            return this;
        }

        public string GetStringExtra(string strName)
        {
            return m_dicExtras.TryGetValue(strName, out object objValue) ? objValue as string : null;
        }

        internal Net.Uri GetUriExtra(string strName)
        {
            return m_dicExtras.TryGetValue(strName, out object objValue) ? objValue as Net.Uri : null;
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public int Which { get; }

        public DialogClickEventArgs(int intWhich)
        {
            Which = intWhich;
        }
    }
}

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureLocationGps = "android.hardware.location.gps";

        public bool HasSystemFeature(string strFeature)
        {
            // Only the GPS feature can be reported present, whereas Android answers for every
            // feature the device declares.
            return strFeature == FeatureLocationGps && Handset.HasGps;
        }
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
    }
}
