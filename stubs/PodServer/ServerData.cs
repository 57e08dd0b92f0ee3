// Stand-in for the POD server: the data file and the state and change logs kept from it.
// Each re-read is diffed against the previous file contents, and only the differences are
// applied, so the effects of uploads stay on records the file did not change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.valtatia.ProofOfDelivery.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PodServer
{
    public partial class Server
    {
        /// <summary>
        /// One reference list (warehouses, employees...): the records as sent, the update ID of
        /// each, and the removals with the update ID they were recorded under.
        /// </summary>
        private class TrackedList
        {
            public string Singular;
            public string Plural;
            public string IDField;
            public SortedDictionary<int, JObject> Records = new SortedDictionary<int, JObject>();
            public Dictionary<int, int> UpdateIDs = new Dictionary<int, int>();
            public List<(int UpdateID, int ID)> Removed = new List<(int UpdateID, int ID)>();
        }

        private readonly List<TrackedList> m_lstLists = new[] { "Warehouse", "Employee", "Vehicle", "PaymentType", "ReturnNotesTemplate" }
            .Select(strName => new TrackedList { Singular = strName, Plural = strName + "s", IDField = strName + "ID" }).ToList();

        private string m_strLastText;
        private JObject m_joLastFile;
        private int m_intUpdateID;
        private readonly SortedDictionary<int, JObject> m_dicDeliveries = new SortedDictionary<int, JObject>();

        /// <summary>
        /// Pending delivery IDs in log order; an entry's delta ID is its position counted from 1.
        /// </summary>
        private readonly List<int> m_lstUpdatedLog = new List<int>();
        private readonly List<int> m_lstRemovedLog = new List<int>();

        #region Data file
        /// <summary>
        /// Re-reads the data file when its text has changed since the last read. Call under the lock.
        /// </summary>
        private void RefreshData()
        {
            string strText = File.ReadAllText(m_strDataFile);
            if (strText == m_strLastText)
            {
                return;
            }
            // Dates are left as text so records go out exactly as the file has them.
            JObject joFile = JsonConvert.DeserializeObject<JObject>(strText, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
                ?? throw new InvalidDataException("Data file is empty");

            foreach (TrackedList tlList in m_lstLists)
            {
                Diff(tlList.Plural, tlList.IDField, joFile,
                    (intID, joRecord) =>
                    {
                        tlList.Records[intID] = tlList.Singular == "Employee" ? BuildEmployee(joRecord) : (JObject)joRecord.DeepClone();
                        tlList.UpdateIDs[intID] = ++m_intUpdateID;
                    },
                    intID =>
                    {
                        tlList.Records.Remove(intID);
                        tlList.UpdateIDs.Remove(intID);
                        tlList.Removed.Add((++m_intUpdateID, intID));
                    });
            }

            Diff("PendingDeliveries", "PendingDeliveryID", joFile,
                (intID, joRecord) =>
                {
                    m_dicDeliveries[intID] = BuildDelivery(joRecord);
                    m_lstUpdatedLog.Add(intID);
                },
                intID =>
                {
                    // A delivery an upload already removed is not logged a second time.
                    if (m_dicDeliveries.Remove(intID))
                    {
                        m_lstRemovedLog.Add(intID);
                    }
                });

            m_joLastFile = joFile;
            m_strLastText = strText;
        }

        /// <summary>
        /// Compares one list of the new file with the previous file by ID and reports each added or
        /// changed record, then each removed ID.
        /// </summary>
        private void Diff(string strList, string strIDField, JObject joFile, Action<int, JObject> actChanged, Action<int> actRemoved)
        {
            Dictionary<int, JObject> dicOld = ListByID(m_joLastFile, strList, strIDField);
            Dictionary<int, JObject> dicNew = ListByID(joFile, strList, strIDField);
            foreach (KeyValuePair<int, JObject> kvpNew in dicNew)
            {
                if (!dicOld.TryGetValue(kvpNew.Key, out JObject joOld) || !JToken.DeepEquals(joOld, kvpNew.Value))
                {
                    actChanged(kvpNew.Key, kvpNew.Value);
                }
            }
            foreach (int intID in dicOld.Keys.Where(intID => !dicNew.ContainsKey(intID)).ToList())
            {
                actRemoved(intID);
            }
        }

        private static Dictionary<int, JObject> ListByID(JObject joFile, string strList, string strIDField)
        {
            var dicRecords = new Dictionary<int, JObject>();
            if (joFile?[strList] is JArray jaRecords)
            {
                foreach (JObject joRecord in jaRecords.OfType<JObject>())
                {
                    dicRecords[(int)joRecord[strIDField]] = joRecord;
                }
            }
            return dicRecords;
        }

        private IEnumerable<JObject> Devices()
        {
            return (m_joLastFile?["Devices"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();
        }

        /// <summary>
        /// Builds the app's Employee, so the app can check the password against the hash. A new
        /// random salt is made each time, so this runs only for new or changed records.
        /// </summary>
        private static JObject BuildEmployee(JObject joRecord)
        {
            int intEmployeeID = (int)joRecord["EmployeeID"];
            string strName = (string)joRecord["Name"];
            string strPassword = (string)joRecord["Password"];
            Employee empEmployee = strPassword == null
                ? new Employee { EmployeeID = intEmployeeID, Name = strName, PasswordHash = new byte[0], PasswordSalt = new byte[0] }
                : new Employee(intEmployeeID, strName, strPassword);
            return JObject.FromObject(empEmployee);
        }

        /// <summary>
        /// The delivery as sent: OrderDaysAgo becomes OrderDate, today's UTC midnight less that many days.
        /// </summary>
        private static JObject BuildDelivery(JObject joRecord)
        {
            var joDelivery = (JObject)joRecord.DeepClone();
            int intDaysAgo = (int?)joDelivery["OrderDaysAgo"] ?? 0;
            joDelivery.Remove("OrderDaysAgo");
            joDelivery["OrderDate"] = DateTime.UtcNow.Date.AddDays(-intDaysAgo);
            return joDelivery;
        }
        #endregion
    }
}
