/*
 * Runs the sync manager against a TestServer and checks what reaches the local database and what
 * is uploaded. Synced prepares a provisioned device that has done one reset download, after an
 * optional edit of the server data. The tests then change TestServer.Data, call Save and trigger a
 * sync through Driver.RunSync. Delivery builds one server delivery row, DeliveryIDs reads the
 * local delivery IDs in order, and Uploads filters the server's received requests by command. The
 * tests cover stage order and threading, delta and full downloads, uploads and their clearing, GPS
 * entries, the age cutoff and recovery after failed syncs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using com.valtatia.ProofOfDelivery;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.DeviceSpecific;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Sync;

namespace ProofOfDelivery.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// A provisioned device after its first, reset, download from the server.
        /// </summary>
        private static TestServer Synced(Action<JObject> aEditData = null)
        {
            TestServer tsServer = new TestServer();
            // The edit runs before Start and before the first sync, so that download already
            // contains it.
            aEditData?.Invoke(tsServer.Data);
            tsServer.Start();
            Driver.Fresh();
            tsServer.Provision();
            Driver.RunSync(SyncManager.TriggerResetSync);
            return tsServer;
        }

        /// <summary>
        /// intDaysAgo goes into OrderDaysAgo, which the cleanup test varies to place orders on
        /// either side of 14 days. The other fields are fixed or built from intID; for example, 7
        /// gives INV-7.
        /// </summary>
        private static JObject Delivery(int intID, int intDaysAgo) => new JObject
        {
            ["PendingDeliveryID"] = intID, ["WarehouseID"] = 1, ["VehicleID"] = 1, ["OrderDaysAgo"] = intDaysAgo, ["Priority"] = 1,
            ["CompanyName"] = "Company " + intID, ["DeliveryAddress"] = "", ["Instructions"] = "", ["OrderNumber"] = "ORD-" + intID,
            ["InvoiceNumber"] = "INV-" + intID, ["OrderCartonCount"] = 1, ["OrderHookCount"] = 0, ["OrderTrayCount"] = 0, ["OrderOtherCount"] = 0, ["SignatureRequired"] = true,
        };

        private static int[] DeliveryIDs() => Driver.OnMain(() => PodDatabase.PendingDeliveries.Select(pd => pd.PendingDeliveryID).OrderBy(i => i).ToArray());

        private static IEnumerable<JObject> Uploads(TestServer tsServer, string strCommand) => tsServer.Server.Uploads.Where(jo => (string)jo["Command"] == strCommand);

        [Fact]
        public void TheFirstSyncFillsEveryTableOnTheMainThreadAndShowsEachStage()
        {
            using TestServer tsServer = new TestServer().Start();
            Driver.Fresh();
            tsServer.Provision();
            Label lblStatus = Driver.Named<Label>("lblSyncStatus");
            List<string> lstTexts = new List<string>();
            List<bool> lstOffMain = new List<bool>();

            Driver.RunSync(() =>
            {
                // The reset and both handlers run on the main thread before the sync is triggered,
                // so the label and the Employees collection are watched from this sync's first
                // change.
                Driver.OnMain(() =>
                {
                    PodDatabase.ResetDatabase();
                    lblStatus.PropertyChanged += (sender, e) => { if (e.PropertyName == "Text") lstTexts.Add(lblStatus.Text); };
                    // Device.IsInvokeRequired is true when the code runs off the main thread, so
                    // any recorded true means Employees changed off it.
                    PodDatabase.Employees.CollectionChanged += (sender, e) => lstOffMain.Add(Device.IsInvokeRequired);
                });
                SyncManager.TriggerResetSync();
            });

            // An empty status marks the end of the sync; empty texts are also filtered out of the
            // stage list below.
            Driver.WaitFor(() => lblStatus.Text == string.Empty);
            Assert.Equal(new[] { 2, 2, 2, 3, 3, 6 }, Driver.OnMain(() => new[] { PodDatabase.Employees.Count, PodDatabase.Warehouses.Count, PodDatabase.Vehicles.Count,
                PodDatabase.PaymentTypes.Count, PodDatabase.ReturnNotesTemplates.Count, PodDatabase.PendingDeliveries.Count }));
            Assert.Equal(2, Driver.OnMain(() => Driver.Named<ListView>("lvUsers").ItemsSource.Cast<Employee>().Count()));
            Assert.Equal(new[] { "Syncing device settings", "Syncing warehouses", "Syncing employees", "Syncing vehicles", "Syncing payment types",
                "Syncing return notes", "Syncing pending deliveries", "Delivery cleanup" }, lstTexts.Where(t => t != string.Empty));
            Assert.NotEmpty(lstOffMain);
            Assert.DoesNotContain(true, lstOffMain);
        }

        [Fact]
        public void ChangesToTheServersDataArriveByDeltaSyncAndByForceSync()
        {
            using TestServer tsServer = Synced();
            // The last IDs are captured so the assertions below can show that the delta sync
            // advanced each of them.
            int intEmployeesID = Config.ApiEmployeesLastUpdateID, intUpdatedID = Config.ApiDeltaUpdatedPendingDeliveriesLastID, intRemovedID = Config.ApiDeltaRemovedPendingDeliveriesLastID;
            // Removing index 5 drops delivery 6 and Delivery(7, 0) adds delivery 7, which gives
            // deliveries 1 to 5 and 7 locally.
            tsServer.Data["Employees"][1]["Name"] = "Robert Keller";
            ((JArray)tsServer.Data["Vehicles"]).RemoveAt(1);
            ((JArray)tsServer.Data["PendingDeliveries"]).RemoveAt(5);
            ((JArray)tsServer.Data["PendingDeliveries"]).Add(Delivery(7, 0));
            tsServer.Save();

            Driver.RunSync(SyncManager.TriggerUploadDownload);

            Assert.Contains("Robert Keller", Driver.OnMain(() => PodDatabase.Employees.Select(e => e.Name).ToList()));
            Assert.Equal(new[] { 1 }, Driver.OnMain(() => PodDatabase.Vehicles.Select(v => v.VehicleID).ToArray()));
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 7 }, DeliveryIDs());
            Assert.True(Config.ApiEmployeesLastUpdateID > intEmployeesID);
            Assert.True(Config.ApiDeltaUpdatedPendingDeliveriesLastID > intUpdatedID);
            Assert.True(Config.ApiDeltaRemovedPendingDeliveriesLastID > intRemovedID);

            tsServer.Data["Warehouses"][0]["Name"] = "North Depot East";
            tsServer.Save();
            // Force Sync is started from the side menu, and RunSync wraps it as it wraps the
            // direct triggers.
            Driver.RunSync(() => Driver.TapMenu("Force Sync"));

            Assert.Contains("North Depot East", Driver.OnMain(() => PodDatabase.Warehouses.Select(w => w.Name).ToList()));
        }

        [Fact]
        public void MoreThan500PendingDeliveryChangesMakeADeltaSyncAFullDownload()
        {
            using TestServer tsServer = Synced();
            // Delivery 999 exists only on the device; its absence afterwards shows that the
            // download replaced the local rows.
            Driver.Add(PodDatabase.PendingDeliveries, new PendingDelivery { PendingDeliveryID = 999, VehicleID = 1, OrderDate = DateTime.UtcNow, CompanyName = "", DeliveryAddress = "", Instructions = "", OrderNumber = "", InvoiceNumber = "" });
            // IDs 100 to 600 are 501 new deliveries, one more than 500.
            for (int intID = 100; intID < 601; ++intID)
                ((JArray)tsServer.Data["PendingDeliveries"]).Add(Delivery(intID, 1));
            tsServer.Save();

            Driver.RunSync(SyncManager.TriggerUploadDownload);

            // The 6 deliveries from the first sync plus the 501 added give 507.
            Assert.Equal(507, DeliveryIDs().Length);
            Assert.DoesNotContain(999, DeliveryIDs());
        }

        [Fact]
        public void UploadsSendCountsDeliveriesReturnsAndPhotosOnceAndClearThem()
        {
            using TestServer tsServer = Synced();
            byte[] abytImage = { 1, 2, 3 };
            GpsCoords gcHere = new GpsCoords(true, 2.5, 51.5);
            Driver.OnMain(() =>
            {
                PodDatabase.PendingDeliveries.First(pd => pd.PendingDeliveryID == 2).OrderCartonCount = 9;
                PodDatabase.PendingDeliveries.First(pd => pd.PendingDeliveryID == 2).CountsUpdated = true;
                PodDatabase.PendingDeliveries.Save();
                CompletedDelivery cdDelivery = new CompletedDelivery(PodDatabase.PendingDeliveries.First(pd => pd.PendingDeliveryID == 1));
                cdDelivery.DeliveredItems = new ObservableCollection<CompletedDeliveryItem> { new CompletedDeliveryItem("A1") };
                cdDelivery.CompletedDeliveryPhotos.Add(new CompletedDeliveryPhoto(abytImage, gcHere));
                cdDelivery.CompletedDeliveryPhotos.Add(new CompletedDeliveryPhoto(abytImage, gcHere));
                PodDatabase.CompletedDeliveries.Add(cdDelivery);
                ReturnedItem riReturn = new ReturnedItem { WarehouseID = 1, ReturnedItems = new ObservableCollection<ReturnedItemItem> { new ReturnedItemItem("R1") } };
                riReturn.ReturnedItemPhotos = new ObservableCollection<ReturnedItemPhoto> { new ReturnedItemPhoto(abytImage, gcHere) };
                PodDatabase.ReturnedItems.Add(riReturn);
                PodDatabase.Photos.Add(new Photo(1, 1, gcHere, abytImage) { InvoiceNumber = "INV-9" });
            });

            // TriggerUpload is called directly, and the wait below polls until every uploaded
            // local row is cleared and the counts flag is reset.
            SyncManager.TriggerUpload();

            Driver.WaitFor(() => PodDatabase.CompletedDeliveries.Count == 0 && PodDatabase.ReturnedItems.Count == 0 && PodDatabase.Photos.Count == 0
                && !PodDatabase.PendingDeliveries.First(pd => pd.PendingDeliveryID == 2).CountsUpdated);
            // A further sync follows, so the Single calls in the checks below show that nothing
            // was sent twice.
            Driver.RunSync(SyncManager.TriggerUploadDownload);
            Assert.Equal(9, (int)Uploads(tsServer, "UpdatePendingDeliveryCounts").Single()["OrderCartonCount"]);
            Assert.Equal(new[] { "A1" }, Uploads(tsServer, "UploadCompletedDelivery").Single()["CompletedDelivery"]["DeliveredItems"].Values<string>());
            // Each of the two photos is uploaded as its own request, and both carry
            // CompletedDeliveryID 1.
            Assert.Equal(new[] { 1, 1 }, Uploads(tsServer, "UploadCompletedDeliveryPhoto").Select(jo => (int)jo["CompletedDeliveryPhoto"]["CompletedDeliveryID"]));
            Assert.Equal(new[] { "R1" }, Uploads(tsServer, "UploadReturn").Single()["ReturnedItem"]["ReturnedItems"].Values<string>());
            Assert.Equal(1, (int)Uploads(tsServer, "UploadReturnPhoto").Single()["ReturnedItemPhoto"]["ReturnedItemID"]);
            Assert.Equal("INV-9", (string)Uploads(tsServer, "UploadPhoto").Single()["Photo"]["InvoiceNumber"]);
            // Completing delivery 1 removes it from the pending list after the sync.
            Assert.DoesNotContain(1, DeliveryIDs());
        }

        [Fact]
        public void GpsEntriesAreSampledWithTheSignedInEmployeeUploadedAndRemoved()
        {
            using TestServer tsServer = Synced();
            // The GPS samples carry the signed-in employee, here employee 2.
            Driver.OnMain(() => AppGlobals.LogIn(PodDatabase.Employees.First(e => e.EmployeeID == 2)));
            // Short intervals make samples and an upload happen within the wait below.
            Config.GpsSampleInterval = 1;
            Config.GpsUploadInterval = 1;

            Driver.WaitFor(() => Uploads(tsServer, "UploadGpsData").Any(), 30);

            Assert.Equal(2, (int)Uploads(tsServer, "UploadGpsData").First()["GpsEntries"][0]["EmployeeNumber"]);
            // Sampling is slowed to 3600 so that no new entries arrive and the next upload can
            // empty the table.
            Config.GpsSampleInterval = 3600;
            Driver.WaitFor(() => PodDatabase.GpsEntries.Count == 0, 30);
        }

        [Fact]
        public void PendingDeliveriesMoreThan14DaysOldAreRemoved()
        {
            using TestServer tsServer = Synced(joData =>
            {
                ((JArray)joData["PendingDeliveries"]).Add(Delivery(20, 15));
                ((JArray)joData["PendingDeliveries"]).Add(Delivery(21, 13));
            });

            // Delivery 20, at 15 days old, is gone and delivery 21, at 13 days old, stays, along
            // with the six server deliveries.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 21 }, DeliveryIDs());
        }

        [Fact]
        public void WithARefusedKeyOrTheServerStoppedLocalDataStaysAndTheNextSyncSucceeds()
        {
            using TestServer tsServer = Synced();
            tsServer.Data["Employees"][0]["Name"] = "Alice Moran";
            tsServer.Save();

            // A wrong API password makes the full sync fail: the six deliveries stay and the
            // employee keeps its old local name.
            Config.ApiPassword = "not the password";
            Driver.RunSync(SyncManager.TriggerFullSync);
            Assert.Equal(6, DeliveryIDs().Length);
            Assert.Contains("Alice Morgan", Driver.OnMain(() => PodDatabase.Employees.Select(e => e.Name).ToList()));

            // Provision is called again before the server is stopped, so this failure comes from
            // the stopped server rather than the password.
            tsServer.Provision();
            tsServer.Server.Stop();
            Driver.RunSync(SyncManager.TriggerUploadDownload);
            Assert.Equal(6, DeliveryIDs().Length);
            Assert.Equal(2, Driver.OnMain(() => PodDatabase.Employees.Count));

            // Once the server is restarted, the same sync brings the rename down.
            tsServer.Start();
            Driver.RunSync(SyncManager.TriggerUploadDownload);
            Assert.Contains("Alice Moran", Driver.OnMain(() => PodDatabase.Employees.Select(e => e.Name).ToList()));
        }
    }
}
