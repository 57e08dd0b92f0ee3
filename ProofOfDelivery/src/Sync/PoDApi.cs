/*
 * Sends client requests to the Proof of Delivery server as JSON POSTs and turns the JSON replies
 * into model objects. Each public method builds a request descriptor that names a command, usually
 * adds Config.ApiKey and a time-based key from GetTemporalKey, and hands it to Execute. Execute
 * serializes the descriptor, posts it through ExecuteString, parses a JsonResponse and throws
 * ApiException when Success is false. GetTemporalKey keeps static clock state: it samples server
 * time through a GetTimeDate request, reuses that sample for up to thirty minutes, and hashes the
 * password, the salt and the 30-second step of the estimated server time. CurrentUpdateID is set
 * by SyncUpdateID and closes the window of the single-argument Updated/Removed lookups, so
 * SyncUpdateID should run before them.
 */
using com.valtatia.ProofOfDelivery.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using static System.Math;

namespace com.valtatia.ProofOfDelivery.Sync
{
    /// <summary>
    /// All members are static, so the clock sample, its validity flag and CurrentUpdateID are
    /// shared by every caller in the process.
    /// </summary>
    internal static class PoDApi
    {
        /// <summary>
        /// Proof of Delivery server address, unless the environment variable POD_API_URL names
        /// another.
        /// </summary>
        private const string API_URL = @"https://pod-server.example/API/MobileApiJson.ashx";

        /// <summary>
        /// An arbitrary sequence of bytes added to the hash as a sort of invisible
        /// password. Placeholder value; must match the server's salt.
        /// </summary>
        private static readonly byte[] ms_abytSalt = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        };

        /// <summary>
        /// Descriptor of a request to the server. Serialized to JSON.
        /// </summary>
        private class JsonRequest
        {
            /// <summary>
            /// Serialized by Json.NET as the property Command; each public method below passes a
            /// fixed command string here.
            /// </summary>
            public string Command { get; }

            public JsonRequest(string strCommand)
            {
                Command = strCommand;
            }
        }

        /// <summary>
        /// Used only by ProvisionDevice: it carries a provisioning key in place of ApiKey and
        /// TemporalKey, so no time-based hash goes with it.
        /// </summary>
        private class JsonRequestProvision : JsonRequest
        {
            public string Key { get; }

            public JsonRequestProvision(string strCommand, string strKey) : base(strCommand)
            {
                Key = strKey;
            }
        }

        /// <summary>
        /// Base of every authenticated request; ApiKey comes from Config.ApiKey and TemporalKey
        /// from GetTemporalKey, which is an empty string when no API password is configured.
        /// </summary>
        private class JsonRequestKey : JsonRequest
        {
            public string ApiKey { get; }
            public string TemporalKey { get; }

            public JsonRequestKey(string strCommand, string strApiKey, string strTemporalKey) : base(strCommand)
            {
                ApiKey = strApiKey;
                TemporalKey = strTemporalKey;
            }
        }
        /// <summary>
        /// Used by GetNumUpdatedPendingDeliveriesDelta and GetNumRemovedPendingDeliveriesDelta;
        /// beyond the keys only LastID is sent.
        /// </summary>
        private class JsonRequestKeyDeltaCount : JsonRequestKey
        {
            public int LastID { get; }

            public JsonRequestKeyDeltaCount(string strCommand, string strApiKey, string strTemporalKey, int intLastID) : base(strCommand, strApiKey, strTemporalKey)
            {
                LastID = intLastID;
            }
        }

        /// <summary>
        /// Used by the two paged delta downloads; LastID and Limit are sent exactly as given, with
        /// no range check on this side.
        /// </summary>
        private class JsonRequestKeyDeltaRecords : JsonRequestKey
        {
            public int LastID { get; }
            public int Limit { get; }

            public JsonRequestKeyDeltaRecords(string strCommand, string strApiKey, string strTemporalKey, int intLastID, int intLimit) : base(strCommand, strApiKey, strTemporalKey)
            {
                LastID = intLastID;
                Limit = intLimit;
            }
        }

        /// <summary>
        /// Carries the update-ID window for the Updated/Removed lookups. The single-argument
        /// overloads fill CurrentUpdateID from the static property, and the two-argument overloads
        /// take it from the caller.
        /// </summary>
        private class JsonRequestKeyUpdate : JsonRequestKey
        {
            public int PreviousUpdateID { get; }
            public int CurrentUpdateID { get; }

            public JsonRequestKeyUpdate(string strCommand, string strApiKey, string strTemporalKey, int intPreviousUpdateID, int intCurrentUpdateID) : base(strCommand, strApiKey, strTemporalKey)
            {
                PreviousUpdateID = intPreviousUpdateID;
                CurrentUpdateID = intCurrentUpdateID;
            }
        }

        /// <summary>
        /// Used by GetSinglePendingDelivery to name one delivery by its ID.
        /// </summary>
        private class JsonRequestSinglePendingDelivery : JsonRequestKey
        {
            public int PendingDeliveryID { get; }

            public JsonRequestSinglePendingDelivery(string strCommand, string strApiKey, string strTemporalKey, int intPendingDeliveryID) : base(strCommand, strApiKey, strTemporalKey)
            {
                PendingDeliveryID = intPendingDeliveryID;
            }
        }

        /// <summary>
        /// Shared by the range, updated and removed pending-delivery calls; both bounds are sent as
        /// given, and nothing here checks that the first is not above the last.
        /// </summary>
        private class JsonRequestRangePendingDelivery : JsonRequestKey
        {
            public int FirstPendingDeliveryID { get; }
            public int LastPendingDeliveryID { get; }

            public JsonRequestRangePendingDelivery(string strCommand, string strApiKey, string strTemporalKey, int intFirstPendingDeliveryID, int intLastPendingDeliveryID) : base(strCommand, strApiKey, strTemporalKey)
            {
                FirstPendingDeliveryID = intFirstPendingDeliveryID;
                LastPendingDeliveryID = intLastPendingDeliveryID;
            }
        }

        /// <summary>
        /// Used by GetFullDownloadContinue; the DateTime is written in Json.NET's default date
        /// format.
        /// </summary>
        private class JsonRequestDatedPendingDelivery : JsonRequestKey
        {
            public DateTime LastReceivedDate { get; }

            public JsonRequestDatedPendingDelivery(string strCommand, string strApiKey, string strTemporalKey, DateTime dtLastReceivedDate) : base(strCommand, strApiKey, strTemporalKey)
            {
                LastReceivedDate = dtLastReceivedDate;
            }
        }

        /// <summary>
        /// UpdatePendingDeliveryCounts builds this from a PendingDelivery, so only the warehouse,
        /// the delivery ID and the four counts are sent, not the whole record.
        /// </summary>
        private class JsonRequestPendingDeliveryUpdateCounts : JsonRequestKey
        {
            public int WarehouseID { get; }
            public int PendingDeliveryID { get; }
            public int OrderHookCount { get; }
            public int OrderCartonCount { get; }
            public int OrderTrayCount { get; }
            public int OrderOtherCount { get; }

            public JsonRequestPendingDeliveryUpdateCounts(string strCommand, string strApiKey, string strTemporalKey, int intWarehouseID, int intPendingDeliveryID, int intOrderHookCount, int intOrderCartonCount, int intOrderTrayCount, int intOrderOtherCount) : base(strCommand, strApiKey, strTemporalKey)
            {
                WarehouseID = intWarehouseID;
                PendingDeliveryID = intPendingDeliveryID;
                OrderHookCount = intOrderHookCount;
                OrderCartonCount = intOrderCartonCount;
                OrderTrayCount = intOrderTrayCount;
                OrderOtherCount = intOrderOtherCount;
            }
        }

        /// <summary>
        /// The model object is embedded whole; what reaches the server depends on the public
        /// properties of CompletedDelivery.
        /// </summary>
        private class JsonRequestCompletedDelivery : JsonRequestKey
        {
            public CompletedDelivery CompletedDelivery { get; }

            public JsonRequestCompletedDelivery(string strCommand, string strApiKey, string strTemporalKey, CompletedDelivery cdCompletedDelivery) : base(strCommand, strApiKey, strTemporalKey)
            {
                CompletedDelivery = cdCompletedDelivery;
            }
        }

        /// <summary>
        /// Embeds the whole photo object, the same way as the completed delivery above.
        /// </summary>
        private class JsonRequestCompletedDeliveryPhoto : JsonRequestKey
        {
            public CompletedDeliveryPhoto CompletedDeliveryPhoto { get; }

            public JsonRequestCompletedDeliveryPhoto(string strCommand, string strApiKey, string strTemporalKey, CompletedDeliveryPhoto cdpPhoto) : base(strCommand, strApiKey, strTemporalKey)
            {
                CompletedDeliveryPhoto = cdpPhoto;
            }
        }

        /// <summary>
        /// Embeds the whole ReturnedItem, so its public properties decide the JSON sent.
        /// </summary>
        private class JsonRequestReturnedItem : JsonRequestKey
        {
            public ReturnedItem ReturnedItem { get; }

            public JsonRequestReturnedItem(string strCommand, string strApiKey, string strTemporalKey, ReturnedItem riReturnedItem) : base(strCommand, strApiKey, strTemporalKey)
            {
                ReturnedItem = riReturnedItem;
            }
        }

        /// <summary>
        /// Embeds the whole ReturnedItemPhoto for UploadReturnPhoto.
        /// </summary>
        private class JsonRequestReturnedItemPhoto : JsonRequestKey
        {
            public ReturnedItemPhoto ReturnedItemPhoto { get; }

            public JsonRequestReturnedItemPhoto(string strCommand, string strApiKey, string strTemporalKey, ReturnedItemPhoto ripPhoto) : base(strCommand, strApiKey, strTemporalKey)
            {
                ReturnedItemPhoto = ripPhoto;
            }
        }

        /// <summary>
        /// Embeds the whole Photo for UploadPhoto.
        /// </summary>
        private class JsonRequestPhoto : JsonRequestKey
        {
            public Photo Photo { get; }

            public JsonRequestPhoto(string strCommand, string strApiKey, string strTemporalKey, Photo pPhoto) : base(strCommand, strApiKey, strTemporalKey)
            {
                Photo = pPhoto;
            }
        }

        /// <summary>
        /// The entries go out as a single JSON array in one request, so the whole batch succeeds or
        /// fails together.
        /// </summary>
        private class JsonRequestGpsEntries : JsonRequestKey
        {
            public GpsEntry[] GpsEntries { get; }

            public JsonRequestGpsEntries(string strCommand, string strApiKey, string strTemporalKey, GpsEntry[] ageEntries) : base(strCommand, strApiKey, strTemporalKey)
            {
                GpsEntries = ageEntries;
            }
        }

        /// <summary>
        /// Descriptor of a response from the server. Parsed from JSON
        /// </summary>
        private class JsonResponse
        {
            /// <summary>
            /// Json.NET sets this from the reply; when the property is missing it stays false, and
            /// Execute then throws ApiException.
            /// </summary>
            public bool Success { get; set; }

            /// <summary>
            /// Becomes the ApiException message when Success is false; it is null if the reply
            /// omits it.
            /// </summary>
            public string ErrorText { get; set; }
        }

        /// <summary>
        /// The new() constraint lets Result start as a fresh T. When a reply has no Result
        /// property, callers get an empty object or list instead of null, or 0 and false for int
        /// and bool.
        /// </summary>
        private class JsonResponse<T> : JsonResponse where T : new()
        {
            public T Result { get; set; } = new T();
        }

        private static DateTime ms_dtServerTimestamp;                       //Server time as measured by the server
        private static DateTime ms_dtSampleTimestamp;                       //Device UTC time when the sample was taken on the device
        /// <summary>
        /// True once a server time sample exists. ResyncCrypto clears it, and so does
        /// GetTemporalKey when the sample is thirty minutes old, which forces a fresh GetTimeDate
        /// request.
        /// </summary>
        private static bool ms_blnTimestampValid;
        /// <summary>
        /// Closes the window of the single-argument Updated/Removed methods; it stays 0 until
        /// SyncUpdateID has run.
        /// </summary>
        public static int CurrentUpdateID { get; private set; }

        /// <summary>
        /// Only clears the flag; the stored timestamps are overwritten on the next GetTemporalKey
        /// call.
        /// </summary>
        public static void ResyncCrypto()
        {
            ms_blnTimestampValid = false;
        }

        /// <summary>
        /// Call before the single-argument Updated/Removed methods so that their window ends at the
        /// server's latest update ID.
        /// </summary>
        public static async Task SyncUpdateID()
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            CurrentUpdateID = (await Execute<int>(new JsonRequestKey("GetLatestUpdateID", strApiKey, strTemporalKey))).Result;
        }

        /// <summary>
        /// Sends neither an API key nor a temporal key; GetTemporalKey builds the same request
        /// itself instead of calling this method.
        /// </summary>
        public static async Task<DateTime> GetTimeDate()
        {
            return (await Execute<DateTime>(new JsonRequest("GetTimeDate"))).Result;
        }

        /// <summary>
        /// Like every keyed method below, this reads Config.ApiKey and computes a fresh temporal
        /// key on each call; the key changes with the 30-second step, so it is not cached.
        /// </summary>
        public static async Task<List<Warehouse>> GetWarehouseList()
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<Warehouse>>(new JsonRequestKey("GetWarehouseList", strApiKey, strTemporalKey))).Result;
        }

        /// <summary>
        /// The window runs from the caller's ID to the static CurrentUpdateID. For example, once
        /// SyncUpdateID has stored 120, passing 100 sends PreviousUpdateID 100 and CurrentUpdateID
        /// 120.
        /// </summary>
        public static async Task<List<Warehouse>> GetUpdatedWarehouses(int intPreviousUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<Warehouse>>(new JsonRequestKeyUpdate("GetUpdatedWarehouses", strApiKey, strTemporalKey, intPreviousUpdateID, CurrentUpdateID))).Result;
        }

        /// <summary>
        /// Same as the overload above, except that the caller supplies the upper end of the window
        /// instead of the static value.
        /// </summary>
        public static async Task<List<Warehouse>> GetUpdatedWarehouses(int intPreviousUpdateID, int intCurrentUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<Warehouse>>(new JsonRequestKeyUpdate("GetUpdatedWarehouses", strApiKey, strTemporalKey, intPreviousUpdateID, intCurrentUpdateID))).Result;
        }

        /// <summary>
        /// Uses the same window as GetUpdatedWarehouses(int); the reply is a list of integers,
        /// which is empty when the reply has no Result.
        /// </summary>
        public static async Task<List<int>> GetRemovedWarehouses(int intPreviousUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<int>>(new JsonRequestKeyUpdate("GetRemovedWarehouses", strApiKey, strTemporalKey, intPreviousUpdateID, CurrentUpdateID))).Result;
        }

        public static async Task<List<int>> GetRemovedWarehouses(int intPreviousUpdateID, int intCurrentUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<int>>(new JsonRequestKeyUpdate("GetRemovedWarehouses", strApiKey, strTemporalKey, intPreviousUpdateID, intCurrentUpdateID))).Result;
        }

        /// <summary>
        /// Vehicles, payment types, employees and return-notes templates follow the same pattern of
        /// full list, updated and removed as warehouses, and differ only in command name and result
        /// type.
        /// </summary>
        public static async Task<List<Vehicle>> GetVehicleList()
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<Vehicle>>(new JsonRequestKey("GetVehicleList", strApiKey, strTemporalKey))).Result;
        }

        public static async Task<List<Vehicle>> GetUpdatedVehicles(int intPreviousUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<Vehicle>>(new JsonRequestKeyUpdate("GetUpdatedVehicles", strApiKey, strTemporalKey, intPreviousUpdateID, CurrentUpdateID))).Result;
        }

        public static async Task<List<Vehicle>> GetUpdatedVehicles(int intPreviousUpdateID, int intCurrentUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<Vehicle>>(new JsonRequestKeyUpdate("GetUpdatedVehicles", strApiKey, strTemporalKey, intPreviousUpdateID, intCurrentUpdateID))).Result;
        }

        public static async Task<List<int>> GetRemovedVehicles(int intPreviousUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<int>>(new JsonRequestKeyUpdate("GetRemovedVehicles", strApiKey, strTemporalKey, intPreviousUpdateID, CurrentUpdateID))).Result;
        }

        public static async Task<List<int>> GetRemovedVehicles(int intPreviousUpdateID, int intCurrentUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<int>>(new JsonRequestKeyUpdate("GetRemovedVehicles", strApiKey, strTemporalKey, intPreviousUpdateID, intCurrentUpdateID))).Result;
        }

        public static async Task<List<PaymentType>> GetPaymentTypeList()
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<PaymentType>>(new JsonRequestKey("GetPaymentTypeList", strApiKey, strTemporalKey))).Result;
        }

        public static async Task<List<PaymentType>> GetUpdatedPaymentTypes(int intPreviousUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<PaymentType>>(new JsonRequestKeyUpdate("GetUpdatedPaymentTypes", strApiKey, strTemporalKey, intPreviousUpdateID, CurrentUpdateID))).Result;
        }

        public static async Task<List<PaymentType>> GetUpdatedPaymentTypes(int intPreviousUpdateID, int intCurrentUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<PaymentType>>(new JsonRequestKeyUpdate("GetUpdatedPaymentTypes", strApiKey, strTemporalKey, intPreviousUpdateID, intCurrentUpdateID))).Result;
        }

        public static async Task<List<int>> GetRemovedPaymentTypes(int intPreviousUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<int>>(new JsonRequestKeyUpdate("GetRemovedPaymentTypes", strApiKey, strTemporalKey, intPreviousUpdateID, CurrentUpdateID))).Result;
        }

        public static async Task<List<int>> GetRemovedPaymentTypes(int intPreviousUpdateID, int intCurrentUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<int>>(new JsonRequestKeyUpdate("GetRemovedPaymentTypes", strApiKey, strTemporalKey, intPreviousUpdateID, intCurrentUpdateID))).Result;
        }

        public static async Task<List<Employee>> GetEmployeeList()
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<Employee>>(new JsonRequestKey("GetEmployeeList", strApiKey, strTemporalKey))).Result;
        }

        public static async Task<List<Employee>> GetUpdatedEmployees(int intPreviousUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<Employee>>(new JsonRequestKeyUpdate("GetUpdatedEmployees", strApiKey, strTemporalKey, intPreviousUpdateID, CurrentUpdateID))).Result;
        }

        public static async Task<List<Employee>> GetUpdatedEmployees(int intPreviousUpdateID, int intCurrentUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<Employee>>(new JsonRequestKeyUpdate("GetUpdatedEmployees", strApiKey, strTemporalKey, intPreviousUpdateID, intCurrentUpdateID))).Result;
        }

        public static async Task<List<int>> GetRemovedEmployees(int intPreviousUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<int>>(new JsonRequestKeyUpdate("GetRemovedEmployees", strApiKey, strTemporalKey, intPreviousUpdateID, CurrentUpdateID))).Result;
        }

        public static async Task<List<int>> GetRemovedEmployees(int intPreviousUpdateID, int intCurrentUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<int>>(new JsonRequestKeyUpdate("GetRemovedEmployees", strApiKey, strTemporalKey, intPreviousUpdateID, intCurrentUpdateID))).Result;
        }

        public static async Task<List<ReturnNotesTemplate>> GetReturnNotesTemplateList()
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<ReturnNotesTemplate>>(new JsonRequestKey("GetReturnNotesTemplateList", strApiKey, strTemporalKey))).Result;
        }

        public static async Task<List<ReturnNotesTemplate>> GetUpdatedReturnNotesTemplates(int intPreviousUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<ReturnNotesTemplate>>(new JsonRequestKeyUpdate("GetUpdatedReturnNotesTemplates", strApiKey, strTemporalKey, intPreviousUpdateID, CurrentUpdateID))).Result;
        }

        public static async Task<List<ReturnNotesTemplate>> GetUpdatedReturnNotesTemplates(int intPreviousUpdateID, int intCurrentUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<ReturnNotesTemplate>>(new JsonRequestKeyUpdate("GetUpdatedReturnNotesTemplates", strApiKey, strTemporalKey, intPreviousUpdateID, intCurrentUpdateID))).Result;
        }

        public static async Task<List<int>> GetRemovedReturnNotesTemplates(int intPreviousUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<int>>(new JsonRequestKeyUpdate("GetRemovedReturnNotesTemplates", strApiKey, strTemporalKey, intPreviousUpdateID, CurrentUpdateID))).Result;
        }

        public static async Task<List<int>> GetRemovedReturnNotesTemplates(int intPreviousUpdateID, int intCurrentUpdateID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<int>>(new JsonRequestKeyUpdate("GetRemovedReturnNotesTemplates", strApiKey, strTemporalKey, intPreviousUpdateID, intCurrentUpdateID))).Result;
        }

        //Full Sync outward
        public static async Task<List<int>> GetPendingDeliveryIDs()
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<int>>(new JsonRequestKey("GetPendingDeliveryIDs", strApiKey, strTemporalKey))).Result;
        }

        /// <summary>
        /// Returns a new, empty PendingDelivery rather than null if the reply carries no Result.
        /// </summary>
        public static async Task<PendingDelivery> GetSinglePendingDelivery(int intPendingDeliveryID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<PendingDelivery>(new JsonRequestSinglePendingDelivery("GetSinglePendingDelivery", strApiKey, strTemporalKey, intPendingDeliveryID))).Result;
        }

        /// <summary>
        /// Both bounds go to the server unchanged; the server's reply alone decides which
        /// deliveries come back.
        /// </summary>
        public static async Task<List<PendingDelivery>> GetRangePendingDelivery(int intFirstPendingDeliveryID, int intLastPendingDeliveryID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<PendingDelivery>>(new JsonRequestRangePendingDelivery("GetRangePendingDelivery", strApiKey, strTemporalKey, intFirstPendingDeliveryID, intLastPendingDeliveryID))).Result;
        }

        /// <summary>
        /// Uses the same range descriptor as GetRangePendingDelivery and differs only in the
        /// command string.
        /// </summary>
        public static async Task<List<PendingDelivery>> GetUpdatedPendingDeliveries(int intFirstPendingDeliveryID, int intLastPendingDeliveryID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<PendingDelivery>>(new JsonRequestRangePendingDelivery("GetUpdatedPendingDeliveries", strApiKey, strTemporalKey, intFirstPendingDeliveryID, intLastPendingDeliveryID))).Result;
        }

        /// <summary>
        /// Returns integer IDs for the given range, an empty list when the reply has no Result.
        /// </summary>
        public static async Task<List<int>> GetRemovedPendingDeliveries(int intFirstPendingDeliveryID, int intLastPendingDeliveryID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<int>>(new JsonRequestRangePendingDelivery("GetRemovedPendingDeliveries", strApiKey, strTemporalKey, intFirstPendingDeliveryID, intLastPendingDeliveryID))).Result;
        }

        /// <summary>
        /// Unlike its neighbours, this reads Config.ApiKey after awaiting the temporal key; the
        /// values sent are the same unless the configuration changes during that await.
        /// </summary>
        public static async Task<List<PendingDelivery>> GetFullDownloadStart()
        {
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<PendingDelivery>>(new JsonRequestKey("GetFullDownloadStart", Config.ApiKey, strTemporalKey))).Result;
        }

        /// <summary>
        /// The date is sent as given, with no conversion to UTC on this side.
        /// </summary>
        public static async Task<List<PendingDelivery>> GetFullDownloadContinue(DateTime dtLastReceivedDate)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<List<PendingDelivery>>(new JsonRequestDatedPendingDelivery("GetFullDownloadContinue", strApiKey, strTemporalKey, dtLastReceivedDate))).Result;
        }

        /// <summary>
        /// The argument is read only after the temporal key has been obtained, so a null delivery
        /// fails after that network call. A false result comes back when the server returns false
        /// or omits Result, while Success false throws instead.
        /// </summary>
        public static async Task<bool> UpdatePendingDeliveryCounts(PendingDelivery pdDelivery)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<bool>(new JsonRequestPendingDeliveryUpdateCounts("UpdatePendingDeliveryCounts", strApiKey, strTemporalKey, pdDelivery.WarehouseID, pdDelivery.PendingDeliveryID, pdDelivery.OrderHookCount, pdDelivery.OrderCartonCount, pdDelivery.OrderTrayCount, pdDelivery.OrderOtherCount))).Result;
        }

        /// <summary>
        /// Returns the server's integer for changes after intLastID, or 0 when the reply has no
        /// Result.
        /// </summary>
        public static async Task<int> GetNumUpdatedPendingDeliveriesDelta(int intLastID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<int>(new JsonRequestKeyDeltaCount("GetNumUpdatedPendingDeliveriesDelta", strApiKey, strTemporalKey, intLastID))).Result;
        }

        /// <summary>
        /// Takes no arguments beyond the keys and returns a single integer from the server.
        /// </summary>
        public static async Task<int> GetUpdatedPendingDeliveriesCurrentID()
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<int>(new JsonRequestKey("GetUpdatedPendingDeliveriesCurrentID", strApiKey, strTemporalKey))).Result;
        }

        /// <summary>
        /// When the reply has no Result, the caller gets a DeltaRecords with LastID 0 and an empty
        /// Records list.
        /// </summary>
        public static async Task<DeltaRecords<PendingDelivery>> GetUpdatedPendingDeliveriesDelta(int intLastID, int intLimit)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<DeltaRecords<PendingDelivery>>(new JsonRequestKeyDeltaRecords("GetUpdatedPendingDeliveriesDelta", strApiKey, strTemporalKey, intLastID, intLimit))).Result;
        }

        /// <summary>
        /// Removal counterpart of GetNumUpdatedPendingDeliveriesDelta, sent with the same
        /// descriptor.
        /// </summary>
        public static async Task<int> GetNumRemovedPendingDeliveriesDelta(int intLastID)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<int>(new JsonRequestKeyDeltaCount("GetNumRemovedPendingDeliveriesDelta", strApiKey, strTemporalKey, intLastID))).Result;
        }

        /// <summary>
        /// Removal counterpart of GetUpdatedPendingDeliveriesCurrentID.
        /// </summary>
        public static async Task<int> GetRemovedPendingDeliveriesCurrentID()
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<int>(new JsonRequestKey("GetRemovedPendingDeliveriesCurrentID", strApiKey, strTemporalKey))).Result;
        }

        /// <summary>
        /// The page holds integer IDs instead of deliveries; a missing Result gives LastID 0 and an
        /// empty list.
        /// </summary>
        public static async Task<DeltaRecords<int>> GetRemovedPendingDeliveriesDelta(int intLastID, int intLimit)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<DeltaRecords<int>>(new JsonRequestKeyDeltaRecords("GetRemovedPendingDeliveriesDelta", strApiKey, strTemporalKey, intLastID, intLimit))).Result;
        }

        /// <summary>
        /// Returns the integer Result of the upload, or 0 when the reply omits it.
        /// </summary>
        public static async Task<int> UploadCompletedDelivery(CompletedDelivery cdCompletedDelivery)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<int>(new JsonRequestCompletedDelivery("UploadCompletedDelivery", strApiKey, strTemporalKey, cdCompletedDelivery))).Result;
        }

        /// <summary>
        /// Uses the non-generic Execute, so only Success and ErrorText are read from the reply; a
        /// failure throws ApiException.
        /// </summary>
        public static async Task UploadCompletedDeliveryPhoto(CompletedDeliveryPhoto cdpPhoto)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            await Execute(new JsonRequestCompletedDeliveryPhoto("UploadCompletedDeliveryPhoto", strApiKey, strTemporalKey, cdpPhoto));
        }

        /// <summary>
        /// Returns the server's integer Result, or 0 when the reply has no Result.
        /// </summary>
        public static async Task<int> UploadReturn(ReturnedItem riReturn)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<int>(new JsonRequestReturnedItem("UploadReturn", strApiKey, strTemporalKey, riReturn))).Result;
        }

        /// <summary>
        /// Like the other photo uploads, it returns nothing and throws ApiException on failure.
        /// </summary>
        public static async Task UploadReturnPhoto(ReturnedItemPhoto ripPhoto)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            await Execute(new JsonRequestReturnedItemPhoto("UploadReturnPhoto", strApiKey, strTemporalKey, ripPhoto));
        }

        /// <summary>
        /// Same flow as the other photo uploads, with the Photo embedded whole.
        /// </summary>
        public static async Task UploadPhoto(Photo pPhoto)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            await Execute(new JsonRequestPhoto("UploadPhoto", strApiKey, strTemporalKey, pPhoto));
        }

        /// <summary>
        /// Sends only the provisioning key, with no API key or temporal key, so it does not depend
        /// on Config.ApiPassword or the clock sample.
        /// </summary>
        public static async Task<DeviceProvisionData> ProvisionDevice(string strKey)
        {
            return (await Execute<DeviceProvisionData>(new JsonRequestProvision("ProvisionDevice", strKey))).Result;
        }

        /// <summary>
        /// All entries travel in one request; an ApiException means the server reported failure for
        /// the whole batch.
        /// </summary>
        public static async Task UploadGpsData(GpsEntry[] ageEntries)
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            await Execute(new JsonRequestGpsEntries("UploadGpsData", strApiKey, strTemporalKey, ageEntries));
        }

        /// <summary>
        /// Returns a new, empty DeviceParameters when the reply has no Result.
        /// </summary>
        public static async Task<DeviceParameters> GetDeviceConfig()
        {
            string strApiKey = Config.ApiKey;
            string strTemporalKey = await GetTemporalKey();
            return (await Execute<DeviceParameters>(new JsonRequestKey("GetDeviceConfig", strApiKey, strTemporalKey))).Result;
        }

        /// <summary>
        /// Main authentication function: synchronizes the device and server clocks
        /// and hashes the password with the server time in 30-second steps.
        /// </summary>
        private static async Task<string> GetTemporalKey()
        {
            // A null or empty password turns hashing off: the request carries an empty temporal
            // key and no time request is made.
            if (Config.ApiPassword == null || Config.ApiPassword.Length == 0)
            {
                //Not using hashing or authentication
                return string.Empty;
            }

            if (ms_blnTimestampValid)
            {
                // Abs makes a device clock moved backwards count too; a sample more than thirty
                // minutes away from device time in either direction is dropped, which limits how
                // long device clock drift can skew the estimate.
                if (Abs((DateTime.UtcNow - ms_dtSampleTimestamp).TotalSeconds) >= 30D * 60D)
                {
                    ms_blnTimestampValid = false;
                }
            }

            if (!ms_blnTimestampValid)
            {
                // GetTimeDate carries no keys, so this call cannot recurse back into
                // GetTemporalKey.
                ms_dtServerTimestamp = (await Execute<DateTime>(new JsonRequest("GetTimeDate"))).Result;
                // Device time is read after the reply arrives, so the estimate lags true server
                // time by the reply's travel time.
                ms_dtSampleTimestamp = DateTime.UtcNow;

                // Set only after both timestamps are stored; if the request throws, the flag stays
                // false and the next call tries again.
                ms_blnTimestampValid = true;
            }

            // Estimated server time is the sampled server time plus the device time elapsed since
            // sampling. For example, server 12:00:00 sampled at device 09:00:00, with the device
            // now at 09:00:45, gives 12:00:45.
            DateTime dtServerUtc = ms_dtServerTimestamp + (DateTime.UtcNow - ms_dtSampleTimestamp);
            // Dividing ticks by 30 seconds (300,000,000 ticks) gives the step number, so the key
            // changes every 30 seconds. For example, 900,000,000 and 1,199,999,999 ticks both give
            // step 3. The long becomes 8 bytes in the machine's byte order.
            byte[] abytDate = BitConverter.GetBytes(dtServerUtc.Ticks / (30L * TimeSpan.TicksPerSecond));
            // Encoding.ASCII replaces characters outside ASCII with '?', so such passwords hash as
            // if they contained question marks.
            byte[] abytPassword = Encoding.ASCII.GetBytes(Config.ApiPassword);

            // The bytes are laid out as password, then salt, then the 8-byte step; changing this
            // order changes the digest.
            byte[] abytSource = new byte[abytPassword.Length + ms_abytSalt.Length + abytDate.Length];
            Array.Copy(abytPassword, 0, abytSource, 0, abytPassword.Length);
            Array.Copy(ms_abytSalt, 0, abytSource, abytPassword.Length, ms_abytSalt.Length);
            Array.Copy(abytDate, 0, abytSource, abytPassword.Length + ms_abytSalt.Length, abytDate.Length);

            byte[] abytHashed;
            // SHA-1 yields a 20-byte digest.
            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                abytHashed = sha1.ComputeHash(abytSource);
            }

            // BitConverter gives "AB-CD-..."; removing the dashes and lowering the case yields 40
            // lowercase hex characters.
            return BitConverter.ToString(abytHashed, 0, abytHashed.Length).Replace("-", "").ToLower();
        }

        private static async Task Execute(JsonRequest jrRequest)
        {
            // Only the body is parsed; failure is signalled by the Success flag inside it, and
            // ErrorText becomes the exception message.
            var jrResult = JsonConvert.DeserializeObject<JsonResponse>(
                await ExecuteString(JsonConvert.SerializeObject(jrRequest)));
            if (!jrResult.Success)
            {
                throw new ApiException(jrResult.ErrorText);
            }
        }

        /// <summary>
        /// Returns the whole response; each public caller reads .Result from it.
        /// </summary>
        private static async Task<JsonResponse<T>> Execute<T>(JsonRequest jrRequest) where T : new()
        {
            var jrResult = JsonConvert.DeserializeObject<JsonResponse<T>>(
                await ExecuteString(JsonConvert.SerializeObject(jrRequest)));
            if (!jrResult.Success)
            {
                throw new ApiException(jrResult.ErrorText);
            }
            return jrResult;
        }

        private static async Task<string> ExecuteString(string strRequest)
        {
            // One encoder both encodes the request and decodes the reply as UTF-8.
            var eEncoder = new UTF8Encoding(false);
            byte[] abytData = eEncoder.GetBytes(strRequest);

            byte[] abytResponse;

            // The environment variable is read on every call, so a change takes effect on the next
            // request. The same URI serves as both BaseAddress and the request target.
            var uriBase = new Uri(Environment.GetEnvironmentVariable("POD_API_URL") ?? API_URL);
            // A new client is created for each request and disposed when the method returns.
            using var httpclient = new HttpClient() { BaseAddress = uriBase };
            httpclient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
            // When the 60-second timeout expires, SendAsync raises TaskCanceledException, which
            // the catch below turns into a WebException.
            httpclient.Timeout = TimeSpan.FromSeconds(60D);

            // The content is raw bytes; no Content-Type header is set on it here.
            using var httpmessage = new HttpRequestMessage(
                HttpMethod.Post, uriBase)
            {
                Content = new ByteArrayContent(abytData)
            };

            try
            {
                using HttpResponseMessage hrmResponse = await httpclient.SendAsync(httpmessage);
                // The body is read whatever the HTTP status; only the JSON Success flag, checked
                // in Execute, decides failure.
                abytResponse = await hrmResponse.Content.ReadAsByteArrayAsync();
            }
            catch (TaskCanceledException)
            {
                // Every TaskCanceledException, timeout or not, becomes this WebException; other
                // exceptions such as HttpRequestException pass through unchanged.
                throw new WebException("Timeout connecting to server.");
            }

            return eEncoder.GetString(abytResponse, 0, abytResponse.Length);
        }

        /// <summary>
        /// Download container for Delta functions
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public class DeltaRecords<T> where T : new()
        {
            /// <summary>
            /// Set from the reply alongside Records; it stays 0 if the reply omits it.
            /// </summary>
            public int LastID { get; set; }
            /// <summary>
            /// Starts as an empty list, so a reply without Records still gives a non-null list.
            /// </summary>
            public List<T> Records { get; set; } = new List<T>();
        }
    }
}
