// Stand-in for the POD server: HTTP listener, request signing and command dispatch.
// The data file and the change logs kept from it are in ServerData.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PodServer
{
    /// <summary>
    /// Answers the app's API: every request is one JSON POST whose Command field picks the
    /// operation. Requests are served one at a time on a background thread.
    /// </summary>
    public partial class Server : IDisposable
    {
        private const int FULL_DOWNLOAD_BATCH = 100;

        /// <summary>
        /// The salt the app puts between the API password and the time step; must match PoDApi.
        /// </summary>
        private static readonly byte[] ms_abytSalt = new byte[8];

        private readonly int m_intPort;
        private readonly string m_strDataFile;
        private readonly object m_objLock = new object();
        private readonly List<JObject> m_lstUploads = new List<JObject>();
        private HttpListener m_hlListener;
        private Thread m_thrServe;
        private int m_intLastCompletedDeliveryID;
        private int m_intLastReturnedItemID;

        public Server(int intPort, string strDataFile)
        {
            m_intPort = intPort;
            m_strDataFile = strDataFile;
        }

        /// <summary>
        /// Every upload request accepted so far, in order, as the whole request JSON.
        /// </summary>
        public List<JObject> Uploads
        {
            get
            {
                lock (m_objLock)
                {
                    return new List<JObject>(m_lstUploads);
                }
            }
        }

        #region Listener
        /// <summary>
        /// Reads the data file, starts listening and returns at once.
        /// </summary>
        public void Start()
        {
            lock (m_objLock)
            {
                RefreshData();
            }
            m_hlListener = new HttpListener();
            m_hlListener.Prefixes.Add($"http://127.0.0.1:{m_intPort}/");
            m_hlListener.Start();
            m_thrServe = new Thread(ServeLoop) { IsBackground = true, Name = "PodServer" };
            m_thrServe.Start();
        }

        public void Stop()
        {
            HttpListener hlListener = m_hlListener;
            m_hlListener = null;
            if (hlListener != null && hlListener.IsListening)
            {
                hlListener.Stop();
                hlListener.Close();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void ServeLoop(object objState)
        {
            HttpListener hlListener = m_hlListener;
            while (hlListener != null && hlListener.IsListening)
            {
                HttpListenerContext hlcContext;
                try
                {
                    hlcContext = hlListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    string strBody;
                    using (var srReader = new StreamReader(hlcContext.Request.InputStream, new UTF8Encoding(false)))
                    {
                        strBody = srReader.ReadToEnd();
                    }
                    byte[] abytResponse = new UTF8Encoding(false).GetBytes(Handle(strBody).ToString(Formatting.None));
                    hlcContext.Response.StatusCode = 200;
                    hlcContext.Response.ContentType = "application/json";
                    hlcContext.Response.ContentLength64 = abytResponse.Length;
                    hlcContext.Response.OutputStream.Write(abytResponse, 0, abytResponse.Length);
                    hlcContext.Response.Close();
                }
                catch (Exception)
                {
                    // The client went away; serve the next request.
                }
            }
        }

        /// <summary>
        /// Turns one request body into the response envelope. Any exception becomes a refusal.
        /// </summary>
        private JObject Handle(string strBody)
        {
            try
            {
                JObject joRequest = JObject.Parse(strBody);
                JToken jtResult;
                lock (m_objLock)
                {
                    jtResult = Execute(joRequest);
                }
                var joResponse = new JObject { ["Success"] = true, ["ErrorText"] = null };
                if (jtResult != null)
                {
                    joResponse["Result"] = jtResult;
                }
                return joResponse;
            }
            catch (Exception ex)
            {
                return new JObject { ["Success"] = false, ["ErrorText"] = ex.Message };
            }
        }
        #endregion

        #region Commands
        private JToken Execute(JObject joRequest)
        {
            string strCommand = (string)joRequest["Command"];
            RefreshData();

            if (strCommand == "GetTimeDate")
            {
                return DateTime.UtcNow;
            }
            if (strCommand == "ProvisionDevice")
            {
                string strKey = (string)joRequest["Key"];
                JObject joDevice = Devices().FirstOrDefault(jo => strKey != null && (string)jo["ProvisioningKey"] == strKey)
                    ?? throw new InvalidOperationException("Unknown provisioning key");
                return new JObject { ["ApiKey"] = joDevice["ApiKey"], ["ApiPassword"] = joDevice["ApiPassword"], ["DeviceName"] = joDevice["DeviceName"] };
            }

            JObject joSigner = Authenticate(joRequest);
            switch (strCommand)
            {
                case "GetDeviceConfig":
                    return new JObject
                    {
                        ["DeviceName"] = joSigner["DeviceName"],
                        ["CompanyName"] = joSigner["CompanyName"],
                        ["GpsSampleInterval"] = joSigner["GpsSampleInterval"],
                        ["GpsUploadInterval"] = joSigner["GpsUploadInterval"],
                        ["ContractorMode"] = joSigner["ContractorMode"],
                    };
                case "GetLatestUpdateID":
                    return m_intUpdateID;
                case "GetUpdatedPendingDeliveriesCurrentID":
                    return m_lstUpdatedLog.Count;
                case "GetRemovedPendingDeliveriesCurrentID":
                    return m_lstRemovedLog.Count;
                case "GetNumUpdatedPendingDeliveriesDelta":
                    return Math.Max(0, m_lstUpdatedLog.Count - Math.Max(0, (int)joRequest["LastID"]));
                case "GetNumRemovedPendingDeliveriesDelta":
                    return Math.Max(0, m_lstRemovedLog.Count - Math.Max(0, (int)joRequest["LastID"]));
                case "GetUpdatedPendingDeliveriesDelta":
                    return DeltaPage(m_lstUpdatedLog, joRequest, intID => m_dicDeliveries.TryGetValue(intID, out JObject joDelivery) ? joDelivery.DeepClone() : null);
                case "GetRemovedPendingDeliveriesDelta":
                    return DeltaPage(m_lstRemovedLog, joRequest, intID => intID);
                case "GetFullDownloadStart":
                    return FullDownloadBatch(DateTime.MinValue);
                case "GetFullDownloadContinue":
                    return FullDownloadBatch((DateTime)joRequest["LastReceivedDate"]);
                case "UpdatePendingDeliveryCounts":
                    return UpdateCounts(joRequest);
                case "UploadCompletedDelivery":
                case "UploadCompletedDeliveryPhoto":
                case "UploadReturn":
                case "UploadReturnPhoto":
                case "UploadPhoto":
                case "UploadGpsData":
                    return Upload(strCommand, joRequest);
            }

            // The five reference lists share their command names' pattern.
            foreach (TrackedList tlList in m_lstLists)
            {
                if (strCommand == "Get" + tlList.Singular + "List")
                {
                    return new JArray(tlList.Records.Values.Select(jo => jo.DeepClone()));
                }
                if (strCommand == "GetUpdated" + tlList.Plural)
                {
                    int intPrevious = (int)joRequest["PreviousUpdateID"], intCurrent = (int)joRequest["CurrentUpdateID"];
                    return new JArray(tlList.Records.Where(kvp => tlList.UpdateIDs[kvp.Key] > intPrevious && tlList.UpdateIDs[kvp.Key] <= intCurrent)
                        .Select(kvp => kvp.Value.DeepClone()));
                }
                if (strCommand == "GetRemoved" + tlList.Plural)
                {
                    int intPrevious = (int)joRequest["PreviousUpdateID"], intCurrent = (int)joRequest["CurrentUpdateID"];
                    return new JArray(tlList.Removed.Where(tup => tup.UpdateID > intPrevious && tup.UpdateID <= intCurrent).Select(tup => tup.ID));
                }
            }
            throw new InvalidOperationException("Unknown command: " + strCommand);
        }

        /// <summary>
        /// Returns the device that signed the request, or refuses it. The key is accepted for the
        /// current 30-second step of server time and the one either side of it.
        /// </summary>
        private JObject Authenticate(JObject joRequest)
        {
            string strApiKey = (string)joRequest["ApiKey"];
            string strTemporalKey = (string)joRequest["TemporalKey"];
            JObject joDevice = Devices().FirstOrDefault(jo => strApiKey != null && (string)jo["ApiKey"] == strApiKey)
                ?? throw new InvalidOperationException("Unknown API key");

            long lngStep = DateTime.UtcNow.Ticks / (30L * TimeSpan.TicksPerSecond);
            for (long lngTry = lngStep - 1; lngTry <= lngStep + 1; lngTry++)
            {
                if (TemporalKey((string)joDevice["ApiPassword"] ?? "", lngTry) == strTemporalKey)
                {
                    return joDevice;
                }
            }
            throw new InvalidOperationException("Invalid temporal key");
        }

        /// <summary>
        /// Lowercase hex SHA-1 of the ASCII password, the salt and the step's 8 bytes, as PoDApi.GetTemporalKey.
        /// </summary>
        private static string TemporalKey(string strPassword, long lngStep)
        {
            byte[] abytSource = Encoding.ASCII.GetBytes(strPassword).Concat(ms_abytSalt).Concat(BitConverter.GetBytes(lngStep)).ToArray();
            return Convert.ToHexString(SHA1.HashData(abytSource)).ToLowerInvariant();
        }

        /// <summary>
        /// Takes up to Limit log entries after LastID. Delta IDs are log positions counted from 1.
        /// </summary>
        private static JObject DeltaPage(List<int> lstLog, JObject joRequest, Func<int, JToken> fnRecord)
        {
            int intLastID = (int)joRequest["LastID"];
            int intLimit = (int)joRequest["Limit"];
            var jaRecords = new JArray();
            int intNext = Math.Max(0, intLastID);
            for (int intTaken = 0; intTaken < intLimit && intNext < lstLog.Count; intTaken++, intNext++)
            {
                JToken jtRecord = fnRecord(lstLog[intNext]);
                if (jtRecord != null)
                {
                    jaRecords.Add(jtRecord);
                }
                intLastID = intNext + 1;
            }
            return new JObject { ["LastID"] = intLastID, ["Records"] = jaRecords };
        }

        /// <summary>
        /// One batch of the full download: deliveries after dtAfter by OrderDate then ID. A batch
        /// is extended past its size so that it never splits deliveries sharing an OrderDate.
        /// </summary>
        private JArray FullDownloadBatch(DateTime dtAfter)
        {
            List<JObject> lstOrdered = m_dicDeliveries.Values
                .Where(jo => (DateTime)jo["OrderDate"] > dtAfter)
                .OrderBy(jo => (DateTime)jo["OrderDate"]).ThenBy(jo => (int)jo["PendingDeliveryID"]).ToList();
            int intCount = Math.Min(FULL_DOWNLOAD_BATCH, lstOrdered.Count);
            while (intCount > 0 && intCount < lstOrdered.Count && (DateTime)lstOrdered[intCount]["OrderDate"] == (DateTime)lstOrdered[intCount - 1]["OrderDate"])
            {
                intCount++;
            }
            return new JArray(lstOrdered.Take(intCount).Select(jo => jo.DeepClone()));
        }
        #endregion

        #region Uploads
        private JToken UpdateCounts(JObject joRequest)
        {
            int intPendingDeliveryID = (int)joRequest["PendingDeliveryID"];
            m_lstUploads.Add(joRequest);
            if (!m_dicDeliveries.TryGetValue(intPendingDeliveryID, out JObject joDelivery))
            {
                Console.WriteLine($"UpdatePendingDeliveryCounts: unknown pending delivery {intPendingDeliveryID}");
                return false;
            }
            foreach (string strField in new[] { "OrderHookCount", "OrderCartonCount", "OrderTrayCount", "OrderOtherCount" })
            {
                joDelivery[strField] = (int)joRequest[strField];
            }
            m_lstUpdatedLog.Add(intPendingDeliveryID);
            Console.WriteLine($"UpdatePendingDeliveryCounts: pending delivery {intPendingDeliveryID} now {joRequest["OrderCartonCount"]} cartons, {joRequest["OrderHookCount"]} hooks, {joRequest["OrderTrayCount"]} trays, {joRequest["OrderOtherCount"]} other");
            return true;
        }

        private JToken Upload(string strCommand, JObject joRequest)
        {
            JToken jtResult = null;
            string strLine;
            switch (strCommand)
            {
                case "UploadCompletedDelivery":
                {
                    JObject joDelivery = (JObject)joRequest["CompletedDelivery"] ?? throw new InvalidOperationException("CompletedDelivery missing");
                    int intPendingDeliveryID = (int)joDelivery["PendingDeliveryID"];
                    jtResult = ++m_intLastCompletedDeliveryID;
                    if (m_dicDeliveries.Remove(intPendingDeliveryID))
                    {
                        m_lstRemovedLog.Add(intPendingDeliveryID);
                    }
                    strLine = $"server ID {jtResult} for pending delivery {intPendingDeliveryID}, {(joDelivery["DeliveredItems"] as JArray)?.Count ?? 0} items";
                    break;
                }
                case "UploadCompletedDeliveryPhoto":
                {
                    JObject joPhoto = (JObject)joRequest["CompletedDeliveryPhoto"] ?? throw new InvalidOperationException("CompletedDeliveryPhoto missing");
                    int intServerID = (int)joPhoto["CompletedDeliveryID"];
                    if (intServerID < 1 || intServerID > m_intLastCompletedDeliveryID)
                    {
                        throw new InvalidOperationException($"Unknown completed delivery {intServerID}");
                    }
                    strLine = $"photo for completed delivery {intServerID}";
                    break;
                }
                case "UploadReturn":
                {
                    JObject joReturn = (JObject)joRequest["ReturnedItem"] ?? throw new InvalidOperationException("ReturnedItem missing");
                    jtResult = ++m_intLastReturnedItemID;
                    strLine = $"server ID {jtResult}, {(joReturn["ReturnedItems"] as JArray)?.Count ?? 0} items";
                    break;
                }
                case "UploadReturnPhoto":
                {
                    JObject joPhoto = (JObject)joRequest["ReturnedItemPhoto"] ?? throw new InvalidOperationException("ReturnedItemPhoto missing");
                    int intServerID = (int)joPhoto["ReturnedItemID"];
                    if (intServerID < 1 || intServerID > m_intLastReturnedItemID)
                    {
                        throw new InvalidOperationException($"Unknown returned item {intServerID}");
                    }
                    strLine = $"photo for return {intServerID}";
                    break;
                }
                case "UploadPhoto":
                {
                    JObject joPhoto = (JObject)joRequest["Photo"] ?? throw new InvalidOperationException("Photo missing");
                    strLine = $"photo from employee {joPhoto["EmployeeID"]}, invoice {joPhoto["InvoiceNumber"]}";
                    break;
                }
                default:
                {
                    JArray jaEntries = (JArray)joRequest["GpsEntries"] ?? throw new InvalidOperationException("GpsEntries missing");
                    strLine = $"{jaEntries.Count} entries";
                    break;
                }
            }
            m_lstUploads.Add(joRequest);
            Console.WriteLine(strCommand + ": " + strLine);
            return jtResult;
        }
        #endregion
    }
}
