/*
 * Keeps the device and sync settings as named values in one JSON file in the local application
 * data folder. Each property forwards to Get or Set, which use the calling property's name as the
 * JSON key. Get falls back to that property's default when the key is missing or null. Set
 * rewrites the whole file after every change. The file is read once, on first access, and the
 * parsed object is cached; all reads and writes take the same lock.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace com.valtatia.ProofOfDelivery
{
    /// <summary>
    /// The device's settings, kept in a settings file beside the database. Every read and write
    /// takes one lock, so the sync thread can use them too.
    /// </summary>
    internal static class Config
    {
        /// <summary>
        /// Held by both Get and Set around the cached object and the file write, so a Set from one
        /// thread and a Get from another never interleave.
        /// </summary>
        private static readonly object ms_objSyncRoot = new object();
        private static string ms_strSettingsFile;
        private static JObject ms_joValues;

        #region Device
        public static string ApiKey { get { return Get<string>(null); } set { Set(value); } }
        public static string ApiPassword { get { return Get<string>(null); } set { Set(value); } }
        public static string DeviceName { get { return Get<string>(null); } set { Set(value); } }
        public static string CompanyName { get { return Get<string>(null); } set { Set(value); } }
        /// <summary>
        /// Seconds between GPS samples.
        /// </summary>
        public static int GpsSampleInterval { get { return Get(0); } set { Set(value); } }
        /// <summary>
        /// Seconds between GPS uploads.
        /// </summary>
        public static int GpsUploadInterval { get { return Get(0); } set { Set(value); } }
        public static bool ContractorMode { get { return Get(false); } set { Set(value); } }
        public static int VehicleID { get { return Get(0); } set { Set(value); } }
        #endregion

        #region Sync
        public static DateTime DeltaSyncLastDate { get { return Get(DateTime.MinValue); } set { Set(value); } }
        /// <summary>
        /// Reads as true while unset; it is the only setting here whose default is on.
        /// </summary>
        public static bool EnableDeltaSync { get { return Get(true); } set { Set(value); } }
        public static int ApiEmployeesLastUpdateID { get { return Get(0); } set { Set(value); } }
        public static int ApiPaymentTypesLastUpdateID { get { return Get(0); } set { Set(value); } }
        public static int ApiDeltaUpdatedPendingDeliveriesLastID { get { return Get(0); } set { Set(value); } }
        public static int ApiDeltaRemovedPendingDeliveriesLastID { get { return Get(0); } set { Set(value); } }
        public static int ApiReturnNotesTemplateLastUpdateID { get { return Get(0); } set { Set(value); } }
        public static int ApiVehiclesLastUpdateID { get { return Get(0); } set { Set(value); } }
        public static int ApiWarehousesLastUpdateID { get { return Get(0); } set { Set(value); } }
        #endregion

        #region Security
        /// <summary>
        /// Json.NET stores byte arrays as Base64 text in the file and turns that text back into
        /// bytes on read.
        /// </summary>
        public static byte[] SettingsPasswordHash { get { return Get<byte[]>(null); } set { Set(value); } }
        public static byte[] SettingsPasswordSalt { get { return Get<byte[]>(null); } set { Set(value); } }
        #endregion

        #region Private Methods
        private static string SettingsFile
        {
            get
            {
                // Resolved on first use and cached; every later access reuses the same path.
                ms_strSettingsFile = ms_strSettingsFile ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProofOfDelivery.settings.json");
                return ms_strSettingsFile;
            }
        }

        private static JObject Values
        {
            get
            {
                // A missing file gives an empty object, so every Get returns its default until the
                // first Set creates the file. A file that is not valid JSON makes JObject.Parse
                // throw here, on whichever access comes first.
                if (ms_joValues == null)
                    ms_joValues = File.Exists(SettingsFile) ? JObject.Parse(File.ReadAllText(SettingsFile)) : new JObject();
                return ms_joValues;
            }
        }

        /// <summary>
        /// The compiler fills strName with the calling property's name, e.g. "VehicleID", which
        /// becomes the key in the file, so renaming a property leaves its stored value behind under
        /// the old key.
        /// </summary>
        private static T Get<T>(T tDefault, [CallerMemberName] string strName = null)
        {
            lock (ms_objSyncRoot)
            {
                JToken jtValue = Values[strName];
                // A missing key and a stored JSON null both give the default, e.g. an unset
                // GpsSampleInterval reads as 0; ToObject throws if the stored token can't convert
                // to T.
                return (jtValue == null || jtValue.Type == JTokenType.Null) ? tDefault : jtValue.ToObject<T>();
            }
        }

        private static void Set<T>(T tValue, [CallerMemberName] string strName = null)
        {
            lock (ms_objSyncRoot)
            {
                // A null is written as an explicit JSON null rather than removing the key; Get
                // treats both the same.
                Values[strName] = tValue == null ? JValue.CreateNull() : JToken.FromObject(tValue);
                // The whole object is written on every Set, so changing several settings costs one
                // file write each.
                File.WriteAllText(SettingsFile, Values.ToString());
            }
        }
        #endregion
    }
}
