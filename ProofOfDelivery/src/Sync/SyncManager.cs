using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading;
using com.valtatia.ProofOfDelivery.DeviceSpecific;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Database;

namespace com.valtatia.ProofOfDelivery.Sync
{
    internal static class SyncManager
    {
        #region Internal Enum
        public enum SyncStage
        {
            Idle,
            UploadingPendingDeliveryCounts,
            UploadingCompletedDeliveries,
            UploadingReturnedItems,
            UploadingPhotos,
            UploadingGpsEntries,
            DownloadingDeviceSettings,
            DownloadingWarehouses,
            DownloadingEmployees,
            DownloadingVehicles,
            DownloadingPaymentTypes,
            DownloadingReturnNoteTemplates,
            DownloadingPendingDeliveries,
            RemovingOldDeliveries,
        }
        #endregion

        #region Constants
        const int DOWNLOAD_LIMIT = 100;          // Number of records to download at a time when using delta sync
        const int TIMER_SECONDS = 300;           // Delay between repeat syncs, in seconds
        const int DELIVERY_LIFETIME_DAYS = 14;   // Delivery lifetime in days
        #endregion

        #region Events and Member Properties
        public delegate void SyncStageChangedEventHandler(SyncStage ssStage);
        public static event SyncStageChangedEventHandler SyncStageChanged;
        private static SyncStage ms_ssCurrentStage = SyncStage.Idle;
        private static object ms_objSyncRoot = new object();

        public static SyncStage CurrentStage
        {
            get
            {
                lock (ms_objSyncRoot)
                {
                    return ms_ssCurrentStage;
                }
            }
        }
        #endregion

        #region Class Data Members
        private static AutoResetEvent ms_areTriggerGpsUpload;
        private static AutoResetEvent ms_areTriggerUpload;
        private static AutoResetEvent ms_areTriggerDownload;
        private static AutoResetEvent ms_areTriggerFullSync;
        private static AutoResetEvent ms_areTriggerResetSync;
        private static bool ms_blnInitialized;
        private static System.Threading.Timer ms_tSyncTimer;
        private static System.Threading.Timer ms_tGpsTimer;

        private static DateTime ms_dtLastGpsSampleUTC;
        private static DateTime ms_dtLastGpsUploadUTC;

        private static SemaphoreSlim ms_ssSync;
        #endregion

        #region Public Methods
        /// <summary>
        /// Calling this again does nothing. It must run before any Trigger method or ResyncAll is
        /// called.
        /// </summary>
        public static void Init()
        {
            if (!ms_blnInitialized)
            {
                Log.Info("Online sync: initializing");

                ms_ssSync = new SemaphoreSlim(1);

                // On first sync, set up triggers to always do a complete sync first.
                if (Config.DeltaSyncLastDate == DateTime.MinValue)
                {
                    // Reset the last update ID's to 0 to force a full sync the first time we sync.
                    Config.ApiEmployeesLastUpdateID = 0;
                    Config.ApiPaymentTypesLastUpdateID = 0;
                    Config.ApiDeltaUpdatedPendingDeliveriesLastID = 0;
                    Config.ApiDeltaRemovedPendingDeliveriesLastID = 0;
                    Config.ApiReturnNotesTemplateLastUpdateID = 0;
                    Config.ApiVehiclesLastUpdateID = 0;
                    Config.ApiWarehousesLastUpdateID = 0;

                    // Set up the triggers
                    ms_areTriggerGpsUpload = new AutoResetEvent(false);
                    ms_areTriggerUpload = new AutoResetEvent(false);
                    ms_areTriggerDownload = new AutoResetEvent(false);
                    ms_areTriggerFullSync = new AutoResetEvent(false);
                    // Every trigger is an AutoResetEvent, so several Set calls made before the
                    // thread wakes count as a single request.
                    ms_areTriggerResetSync = new AutoResetEvent(true);     // Set reset trigger, so we do our initial sync. after a complete reset.
                }
                else
                {
                    // Not first run, so normal sync triggers
                    ms_areTriggerGpsUpload = new AutoResetEvent(false);
                    ms_areTriggerUpload = new AutoResetEvent(false);
                    ms_areTriggerDownload = new AutoResetEvent(true);      // Set delta download trigger, so we do our initial sync.
                    ms_areTriggerFullSync = new AutoResetEvent(false);
                    ms_areTriggerResetSync = new AutoResetEvent(false);
                }

                // Create the sync thread
                ThreadPool.QueueUserWorkItem((state) => { SyncThread(); });

                // Set the last GPS sample/upload date to now.
                ms_dtLastGpsSampleUTC = DateTime.UtcNow;
                ms_dtLastGpsUploadUTC = DateTime.UtcNow;

                // Create the timers.
                ms_tSyncTimer = new System.Threading.Timer(SyncTimerProc, null, TimeSpan.FromSeconds(TIMER_SECONDS), TimeSpan.FromSeconds(TIMER_SECONDS));
                ms_tGpsTimer = new System.Threading.Timer(GpsTimerProc, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));

                Log.Info("Online sync: initialization complete");
                // The flag is set only once setup has finished. Until Init has run, the Trigger
                // methods use null events.
                ms_blnInitialized = true;
            }
        }

        public static void TriggerUpload()
        {
            Log.Info("Online sync: Upload requested");
            ms_areTriggerUpload.Set();
        }

        public static void TriggerUploadDownload()
        {
            Log.Info("Online sync: Upload and delta download requested");
            ms_areTriggerDownload.Set();
        }

        public static void TriggerFullSync()
        {
            Log.Info("Online sync: Upload and full download requested");
            ms_areTriggerFullSync.Set();
        }

        public static void TriggerResetSync()
        {
            Log.Info("Online sync: Complete reset download requested");
            ms_areTriggerResetSync.Set();
        }

        /// <summary>
        /// Zeroing the stored update IDs means the next delta sync downloads everything. This also
        /// queues a full sync right away.
        /// </summary>
        public static void ResyncAll()
        {
            // Reset the last update ID's to 0 to force a full sync.
            Config.ApiEmployeesLastUpdateID = 0;
            Config.ApiPaymentTypesLastUpdateID = 0;
            Config.ApiDeltaUpdatedPendingDeliveriesLastID = 0;
            Config.ApiDeltaRemovedPendingDeliveriesLastID = 0;
            Config.ApiReturnNotesTemplateLastUpdateID = 0;
            Config.ApiVehiclesLastUpdateID = 0;
            Config.ApiWarehousesLastUpdateID = 0;

            ms_areTriggerFullSync.Set();
        }

        /// <summary>
        /// Returns the text shown for each stage. Idle and any unlisted stage map to an empty
        /// string.
        /// </summary>
        public static string StageNameFromEnum(SyncStage ssStage)
        {
            switch (ssStage)
            {
                case SyncStage.Idle:
                    return string.Empty;

                case SyncStage.UploadingPendingDeliveryCounts:
                    return "Syncing pending delivery counts";

                case SyncStage.UploadingCompletedDeliveries:
                    return "Syncing completed deliveries";

                case SyncStage.UploadingPhotos:
                    return "Syncing photos";

                case SyncStage.UploadingReturnedItems:
                    return "Syncing returns";

                case SyncStage.UploadingGpsEntries:
                    return "Uploading GPS data";

                case SyncStage.DownloadingWarehouses:
                    return "Syncing warehouses";

                case SyncStage.DownloadingEmployees:
                    return "Syncing employees";

                case SyncStage.DownloadingVehicles:
                    return "Syncing vehicles";

                case SyncStage.DownloadingPaymentTypes:
                    return "Syncing payment types";

                case SyncStage.DownloadingReturnNoteTemplates:
                    return "Syncing return notes";

                case SyncStage.DownloadingPendingDeliveries:
                    return "Syncing pending deliveries";

                case SyncStage.DownloadingDeviceSettings:
                    return "Syncing device settings";

                case SyncStage.RemovingOldDeliveries:
                    return "Delivery cleanup";

                default:
                    return string.Empty;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Runs every 5 seconds. It does nothing unless an API key is configured.
        /// </summary>
        private static void GpsTimerProc(object obj)
        {
            // Only do this if we have defined an API key.
            try
            {
                if (Config.ApiKey != null && Config.ApiKey.Length > 0)
                {
                    // Sample GPS at the sampling interval.
                    if (ms_dtLastGpsSampleUTC + TimeSpan.FromSeconds(Config.GpsSampleInterval) <= DateTime.UtcNow)
                    {
                        // Get GPS co-ordinates from the device.
                        GpsCoords gcCoords = Droid.GpsManager.GetLocation();

                        // Increment the last sample time.
                        ms_dtLastGpsSampleUTC += TimeSpan.FromSeconds(Config.GpsSampleInterval);

                        // Save it to the database
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                // A value of -1 is stored when no employee is signed in.
                                int intEmployeeID = -1;

                                if (AppGlobals.Employee != null)
                                    intEmployeeID = AppGlobals.Employee.EmployeeID;

                                PodDatabase.GpsEntries.Add(new GpsEntry(DateTime.UtcNow, intEmployeeID, (decimal)gcCoords.Latitude, (decimal)gcCoords.Longitude));
                                PodDatabase.GpsEntries.Save();
                            }
                            catch
                            {
                            }
                        });
                    }

                    // Trigger an upload at the upload interval.
                    if (ms_dtLastGpsUploadUTC + TimeSpan.FromSeconds(Config.GpsUploadInterval) <= DateTime.UtcNow)
                    {
                        // Increment the last upload time.
                        ms_dtLastGpsUploadUTC += TimeSpan.FromSeconds(Config.GpsUploadInterval);

                        Log.Info("Online sync: GPS timer - upload requested");
                        ms_areTriggerGpsUpload.Set();

                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs every 300 seconds and only chooses which sync to request. It never runs a sync
        /// itself.
        /// </summary>
        private static void SyncTimerProc(object obj)
        {
            // If we've never synced before, do full sync. If reset sync is enabled, do a full reset sync.
            if (Config.DeltaSyncLastDate == DateTime.MinValue)
            {
                Log.Info("Online sync: Sync timer - first sync requested");
                // Since this is the very first sync, ensure that we reset the last updateids.
                Config.ApiEmployeesLastUpdateID = 0;
                Config.ApiPaymentTypesLastUpdateID = 0;
                Config.ApiDeltaUpdatedPendingDeliveriesLastID = 0;
                Config.ApiDeltaRemovedPendingDeliveriesLastID = 0;
                Config.ApiReturnNotesTemplateLastUpdateID = 0;
                Config.ApiVehiclesLastUpdateID = 0;
                Config.ApiWarehousesLastUpdateID = 0;

                ms_areTriggerFullSync.Set();
            }
            else
            {
                // If delta sync is enabled, and we've done a full sync in the last 24 hours, trigger a delta sync.
                if (Config.EnableDeltaSync)
                {
                    // TimeSpan.Days counts whole days only, so a delta sync is chosen while less
                    // than 24 hours have passed since the last full sync. For example, 23h59m
                    // gives 0 and a delta sync runs, while 24h gives 1 and a full sync runs.
                    if (((DateTime.UtcNow - Config.DeltaSyncLastDate).Days == 0))
                    {
                        Log.Info("Online sync: Sync timer - delta sync requested");
                        ms_areTriggerDownload.Set();
                    }
                    else
                    {
                        Log.Info("Online sync: Sync timer - full sync requested");
                        ms_areTriggerFullSync.Set();
                    }
                }
                else
                {
                    Log.Info("Online sync: Sync timer - full sync requested");
                    ms_areTriggerFullSync.Set();
                }
            }
        }

        /// <summary>
        /// The stage changes and the event fires under the lock, so handlers see the stages in
        /// order. A handler runs on the sync thread while the lock is held.
        /// </summary>
        private static void SetSyncStage(SyncStage ssStage)
        {
            lock (ms_objSyncRoot)
            {
                ms_ssCurrentStage = ssStage;
                // CurrentStage also takes this lock, so a handler that waits on another thread
                // reading CurrentStage would deadlock.
                SyncStageChanged?.Invoke(ssStage);
            }
        }

        private static void SyncThread()
        {
            while (true)
            {
                try
                {
                    SetSyncStage(SyncStage.Idle);

                    // WaitAny returns the lowest index among signalled handles, so this array
                    // order is the priority: reset beats full sync, full beats delta, delta beats
                    // plain upload, and a GPS upload runs only when nothing else is pending.
                    // DoSync switches on these same indexes, so the two must be reordered
                    // together.
                    int intTriggerIndex = WaitHandle.WaitAny(new WaitHandle[]
                    {
                        ms_areTriggerResetSync,
                        ms_areTriggerFullSync,
                        ms_areTriggerDownload,
                        ms_areTriggerUpload,
                        ms_areTriggerGpsUpload
                    });

                    // Clearing the other sync triggers after the wait folds requests that arrived
                    // together into the one chosen sync, so a full sync does not run again
                    // straight after as a delta. The GPS trigger is not cleared here and stays set
                    // for the next pass.
                    ms_areTriggerUpload.Reset();
                    ms_areTriggerDownload.Reset();
                    ms_areTriggerFullSync.Reset();
                    ms_areTriggerResetSync.Reset();

                    // Use the same date/time for the entire sync. Good for ensuring records deleted more than 14
                    // days ago.
                    DateTime dtNow = DateTime.UtcNow;

                    // Perform the sync process
                    DoSync(intTriggerIndex, dtNow).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                }
            }
        }

        private async static System.Threading.Tasks.Task DoSync(int intTriggerIndex, DateTime dtNow)
        {
            // Ensure only one sync can happen at once (for safety).
            try
            {
                // The semaphore allows one holder, so only one DoSync runs at a time. The release
                // in finally runs even when the wait itself throws.
                await ms_ssSync.WaitAsync();

                switch (intTriggerIndex)
                {
                    case 0:     // Reset sync trigger
                        Log.Info("Online sync: Performing complete reset download");

                        await DoDownloadDeviceSettings();
                        await DoDownloadWarehouses(true);
                        await DoDownloadEmployees(true);
                        await DoDownloadVehicles(true);
                        await DoDownloadPaymentTypes(true);
                        await DoDownloadReturnNoteTemplates(true);
                        await DoDownloadPendingDeliveries(true);
                        RemoveOldDeliveries(dtNow);
                        
                        // Only reset and full syncs move DeltaSyncLastDate. That starts a new
                        // 24-hour window in which the timer asks for delta syncs.
                        Config.DeltaSyncLastDate = dtNow;

                        break;

                    case 1:     // Full sync trigger
                        Log.Info("Online sync: Performing upload and full download");

                        await DoUploadPendingDeliveriesCounts();
                        await DoUploadCompletedDeliveries();
                        await DoUploadReturnedItems();
                        await DoUploadPhotos();

                        await DoDownloadDeviceSettings();
                        await DoDownloadWarehouses(true);
                        await DoDownloadEmployees(true);
                        await DoDownloadVehicles(true);
                        await DoDownloadPaymentTypes(true);
                        await DoDownloadReturnNoteTemplates(true);
                        await DoDownloadPendingDeliveries(true);
                        RemoveOldDeliveries(dtNow);

                        Config.DeltaSyncLastDate = dtNow;

                        break;

                    case 2:     // Delta sync trigger
                        Log.Info("Online sync: Performing upload and delta download");

                        await DoUploadPendingDeliveriesCounts();
                        await DoUploadCompletedDeliveries();
                        await DoUploadReturnedItems();
                        await DoUploadPhotos();

                        await DoDownloadDeviceSettings();
                        await DoDownloadWarehouses(false);
                        await DoDownloadEmployees(false);
                        await DoDownloadVehicles(false);
                        await DoDownloadPaymentTypes(false);
                        await DoDownloadReturnNoteTemplates(false);
                        await DoDownloadPendingDeliveries(false);
                        RemoveOldDeliveries(dtNow);

                        // Do not update DeltaSyncLastDate - so we get another delta sync before timeout, unless timeout
                        // requests a full sync.
                        break;

                    case 3:     // Upload trigger
                        Log.Info("Online sync: Performing upload");

                        await DoUploadPendingDeliveriesCounts();
                        await DoUploadCompletedDeliveries();
                        await DoUploadReturnedItems();
                        await DoUploadPhotos();

                        // Do not update DeltaSyncLastDate - so we get another delta sync before timeout, unless timeout
                        // requests a full sync.
                        break;

                    case 4:     // GPS upload trigger
                        Log.Info("Online sync: Performing GPS upload");
                        await UploadGps();

                        // Do not update DeltaSyncLastDate - so we get another delta sync before timeout, unless timeout
                        // requests a full sync.
                        break;
                }
                Log.Info("Online sync: Sync cycle complete");
            }
            catch (Exception ex)
            {
                Log.Error("Online sync: Error in sync: " + ex.Message);
            }
            finally
            {
                ms_ssSync.Release();    // Release the semaphore.
            }
        }

        private static async System.Threading.Tasks.Task UploadGps()
        {
            Log.Info("Online sync: Uploading GPS data");

            try
            {
                List<GpsEntry> lstGpsEntries = new List<GpsEntry>();
                lstGpsEntries.AddRange(PodDatabase.GpsEntries);

                if (lstGpsEntries.Count > 0)
                {
                    SetSyncStage(SyncStage.UploadingGpsEntries);

                    // Upload the GPS data
                    await PoDApi.UploadGpsData(lstGpsEntries.ToArray());
                }

                // Remove the uploaded GPS entries.
                Device.BeginInvokeOnMainThread(() =>
                {
                    PodDatabase.GpsEntries.RemoveAll(lstGpsEntries);
                });
            }
            catch (Exception)
            {
            }
        }

        private static async System.Threading.Tasks.Task DoUploadPendingDeliveriesCounts()
        {
            Log.Info("Online sync: Syncing updated pending delivery counts");

            try
            {
                List<PendingDelivery> lstPendingDeliveries = new List<PendingDelivery>();

                // Get all pending deliveries where the count was updated at least once.
                foreach (PendingDelivery pdDelivery in PodDatabase.PendingDeliveries)
                {
                    if (pdDelivery.CountsUpdated)
                    {
                        lstPendingDeliveries.Add(pdDelivery);
                    }
                }

                // Upload only delivery item counts that have been updated.
                if (lstPendingDeliveries.Count > 0)
                {
                    SetSyncStage(SyncStage.UploadingPendingDeliveryCounts);

                    foreach (PendingDelivery pdDelivery in lstPendingDeliveries)
                    {
                        try
                        {
                            // The flag is cleared only when the server confirms, so a failed or
                            // rejected count is sent again on the next sync.
                            if (await PoDApi.UpdatePendingDeliveryCounts(pdDelivery))
                                pdDelivery.CountsUpdated = false;
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Online sync: Error uploading updated count. " + ex.GetType().Name + ": " + ex.Message);
                            continue;
                        }
                    }
                }

                // Save any changes (in case some counts updated).
                Device.BeginInvokeOnMainThread(() =>
                {
                    PodDatabase.PendingDeliveries.Save();
                });
            }
            catch (Exception ex)
            {
            }
        }

        private static async System.Threading.Tasks.Task DoUploadCompletedDeliveries()
        {
            Log.Info("Online sync: Syncing completed deliveries");

            try
            {
                // Create a temporary list, and copy to that (so we aren't accessing database objects directly)
                List<CompletedDelivery> lstDeliveries = new List<CompletedDelivery>();
                lstDeliveries.AddRange(PodDatabase.CompletedDeliveries);

                // Create an empty list to record completed deliveries
                List<int> lstCompleted = new List<int>();

                if (lstDeliveries.Count > 0)
                {
                    SetSyncStage(SyncStage.UploadingCompletedDeliveries);

                    int intDeliveryIndex = 0;
                    // Successful items are removed from the working list and failed ones are
                    // stepped past, so every item is tried exactly once per pass.
                    while (intDeliveryIndex < lstDeliveries.Count)
                    {
                        CompletedDelivery cdDelivery = lstDeliveries[intDeliveryIndex];

                        // Upload the delivery record itself:
                        try
                        {
                            // Upload the delivery record itself, and get the server-side record id
                            int intCompletedDeliveryID = await PoDApi.UploadCompletedDelivery(cdDelivery);

                            // Upload the delivery photos for the server's record id
                            List<CompletedDeliveryPhoto> lstDeliveryPhotos = new List<CompletedDeliveryPhoto>();
                            lstDeliveryPhotos.AddRange(cdDelivery.CompletedDeliveryPhotos);

                            // Remove successful uploads from inner loop list
                            int intPhotoIndex = 0;
                            while (intPhotoIndex < lstDeliveryPhotos.Count)
                            {
                                try
                                {
                                    // Each photo is tied to the server-side ID returned for its
                                    // delivery, not to the local ID. A photo that fails is skipped
                                    // and not retried on this pass.
                                    lstDeliveryPhotos[intPhotoIndex].ServerCompletedDeliveryID = intCompletedDeliveryID;
                                    await PoDApi.UploadCompletedDeliveryPhoto(lstDeliveryPhotos[intPhotoIndex]);
                                    lstDeliveryPhotos.RemoveAt(intPhotoIndex);
                                }
                                catch
                                {
                                    intPhotoIndex++;
                                }
                            }
                            // The delivery counts as done once its own record uploads, even if
                            // some of its photos failed.
                            lstDeliveries.RemoveAt(intDeliveryIndex);
                            lstCompleted.Add(cdDelivery.CompletedDeliveryID);
                        }
                        catch
                        {
                            intDeliveryIndex++;
                        }
                    }
                }

                // Remove from database
                Device.BeginInvokeOnMainThread(() =>
                {
                    PodDatabase.CompletedDeliveries.RemoveAll(lstCompleted);
                });
            }
            catch (Exception ex)
            {
            }
        }

        private static async System.Threading.Tasks.Task DoUploadReturnedItems()
        {
            Log.Info("Online sync: Syncing returned items");

            try
            {
                // Create a temporary list, and copy to that (so we aren't accessing database objects directly)
                List<ReturnedItem> lstReturns = new List<ReturnedItem>();
                lstReturns.AddRange(PodDatabase.ReturnedItems);

                // Create an empty list to record completed deliveries
                List<int> lstCompleted = new List<int>();

                if (lstReturns.Count > 0)
                {
                    SetSyncStage(SyncStage.UploadingReturnedItems);

                    int intReturnIndex = 0;
                    while (intReturnIndex < lstReturns.Count)
                    {
                        ReturnedItem riReturn = lstReturns[intReturnIndex];

                        // Upload the delivery record itself:
                        try
                        {
                            // Upload the return record itself, and get the server-side record id
                            int intReturnedItemID = await PoDApi.UploadReturn(riReturn);

                            // Upload the return photos for the server's record id
                            List<ReturnedItemPhoto> lstReturnPhotos = new List<ReturnedItemPhoto>();
                            lstReturnPhotos.AddRange(riReturn.ReturnedItemPhotos);

                            // Remove successful uploads from inner loop list
                            int intPhotoIndex = 0;
                            while (intPhotoIndex < lstReturnPhotos.Count)
                            {
                                try
                                {
                                    lstReturnPhotos[intPhotoIndex].ServerReturnedItemID = intReturnedItemID;
                                    await PoDApi.UploadReturnPhoto(lstReturnPhotos[intPhotoIndex]);
                                    lstReturnPhotos.RemoveAt(intPhotoIndex);
                                }
                                catch (Exception ex)
                                {
                                    intPhotoIndex++;
                                }
                            }
                            lstReturns.RemoveAt(intReturnIndex);
                            lstCompleted.Add(riReturn.ReturnedItemID);
                        }
                        catch (Exception ex)
                        {
                            intReturnIndex++;
                        }
                    }
                }

                // Remove from database
                Device.BeginInvokeOnMainThread(() =>
                {
                    PodDatabase.ReturnedItems.RemoveAll(lstCompleted);
                });
            }
            catch (Exception)
            {
            }
        }

        private static async System.Threading.Tasks.Task DoUploadPhotos()
        {
            Log.Info("Online sync: Syncing standalone photos");

            try
            {
                // Create a temporary list, and copy to that (so we aren't accessing database objects directly)
                List<Photo> lstPhotos = new List<Photo>();
                lstPhotos.AddRange(PodDatabase.Photos);

                // Create an empty list to record completed photo uploads.
                List<int> lstCompleted = new List<int>();

                if (lstPhotos.Count > 0)
                {
                    SetSyncStage(SyncStage.UploadingPhotos);

                    int intPhotoIndex = 0;
                    while (intPhotoIndex < lstPhotos.Count)
                    {
                        try
                        {
                            await PoDApi.UploadPhoto(lstPhotos[intPhotoIndex]);
                            lstCompleted.Add(lstPhotos[intPhotoIndex].PhotoID);
                            lstPhotos.RemoveAt(intPhotoIndex);
                        }
                        catch (Exception ex)
                        {
                            intPhotoIndex++;
                        }
                    }
                    
                    // Remove from database
                    PodDatabase.Photos.RemoveAll(lstCompleted);
                }
            }
            catch (Exception)
            {
            }
        }

        private static async System.Threading.Tasks.Task DoDownloadDeviceSettings()
        {
            Log.Info("Online sync: Downloading and applying device settings");

            try
            {
                SetSyncStage(SyncStage.DownloadingDeviceSettings);

                // Each setting is copied from the server response. The new GPS intervals are
                // applied the next time the GPS timer runs.
                DeviceParameters dpDevice = await PoDApi.GetDeviceConfig();

                Config.DeviceName = dpDevice.DeviceName;
                Config.CompanyName = dpDevice.CompanyName;
                Config.GpsSampleInterval = dpDevice.GpsSampleInterval;
                Config.GpsUploadInterval = dpDevice.GpsUploadInterval;
                Config.ContractorMode = dpDevice.ContractorMode;

            }
            catch (Exception ex)
            {
            }
        }

        private static async System.Threading.Tasks.Task DoDownloadWarehouses(bool blnFullSync)
        {
            Log.Info("Online sync: Syncing warehouses");

            if (blnFullSync)
            {
                try
                {
                    SetSyncStage(SyncStage.DownloadingWarehouses);

                    List<Warehouse> lstWarehouses = await PoDApi.GetWarehouseList();
                    PodDatabase.Warehouses.SyncAll(lstWarehouses);
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                try
                {
                    SetSyncStage(SyncStage.DownloadingWarehouses);

                    // Update the CurrentUpdateID status.
                    await PoDApi.SyncUpdateID();

                    // Download all data since the last update request.
                    List<Warehouse> lstWarehouses = await PoDApi.GetUpdatedWarehouses(Config.ApiWarehousesLastUpdateID);
                    List<int> lstRemovedIDs = await PoDApi.GetRemovedWarehouses(Config.ApiWarehousesLastUpdateID);

                    // Update the database
                    PodDatabase.Warehouses.SyncRemoved(lstRemovedIDs);
                    PodDatabase.Warehouses.SyncUpdated(lstWarehouses);

                    // Update the ApiLastUpdateID (only after database updates succeed).
                    Config.ApiWarehousesLastUpdateID = PoDApi.CurrentUpdateID;
                }
                catch (Exception ex)
                {
                }
            }
        }

        private static async System.Threading.Tasks.Task DoDownloadEmployees(bool blnFullSync)
        {
            Log.Info("Online sync: Syncing employees");

            if (blnFullSync)
            {
                try
                {
                    SetSyncStage(SyncStage.DownloadingEmployees);

                    List<Employee> lstEmployees = await PoDApi.GetEmployeeList();
                    PodDatabase.Employees.SyncAll(lstEmployees);
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                try
                {
                    SetSyncStage(SyncStage.DownloadingEmployees);

                    // Update the CurrentUpdateID status.
                    await PoDApi.SyncUpdateID();

                    // Download all data since the last update request.
                    List<Employee> lstEmployees = await PoDApi.GetUpdatedEmployees(Config.ApiEmployeesLastUpdateID);
                    List<int> lstRemovedIDs = await PoDApi.GetRemovedEmployees(Config.ApiEmployeesLastUpdateID);

                    // Update the database
                    PodDatabase.Employees.SyncRemoved(lstRemovedIDs);
                    PodDatabase.Employees.SyncUpdated(lstEmployees);

                    // Update the ApiLastUpdateID (only after database updates succeed).
                    Config.ApiEmployeesLastUpdateID = PoDApi.CurrentUpdateID;
                }
                catch (Exception ex)
                {
                }
            }
        }

        private static async System.Threading.Tasks.Task DoDownloadVehicles(bool blnFullSync)
        {
            Log.Info("Online sync: Syncing Vehicles");

            if (blnFullSync)
            {
                try
                {
                    SetSyncStage(SyncStage.DownloadingVehicles);

                    List<Vehicle> lstVehicles = await PoDApi.GetVehicleList();
                    PodDatabase.Vehicles.SyncAll(lstVehicles);
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                try
                {
                    SetSyncStage(SyncStage.DownloadingVehicles);

                    // Update the CurrentUpdateID status.
                    await PoDApi.SyncUpdateID();

                    // Download all data since the last update request.
                    List<Vehicle> lstVehicles = await PoDApi.GetUpdatedVehicles(Config.ApiVehiclesLastUpdateID);
                    List<int> lstRemovedIDs = await PoDApi.GetRemovedVehicles(Config.ApiVehiclesLastUpdateID);

                    // Update the database
                    PodDatabase.Vehicles.SyncRemoved(lstRemovedIDs);
                    PodDatabase.Vehicles.SyncUpdated(lstVehicles);

                    // Update the ApiLastUpdateID (only after database updates succeed).
                    Config.ApiVehiclesLastUpdateID = PoDApi.CurrentUpdateID;
                }
                catch (Exception ex)
                {
                }
            }
        }

        private static async System.Threading.Tasks.Task DoDownloadPaymentTypes(bool blnFullSync)
        {
            Log.Info("Online sync: Syncing payment types");

            if (blnFullSync)
            {
                try
                {
                    SetSyncStage(SyncStage.DownloadingPaymentTypes);

                    List<PaymentType> lstPaymentTypes = await PoDApi.GetPaymentTypeList();
                    PodDatabase.PaymentTypes.SyncAll(lstPaymentTypes);
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                try
                {
                    SetSyncStage(SyncStage.DownloadingPaymentTypes);

                    // Update the CurrentUpdateID status.
                    await PoDApi.SyncUpdateID();

                    // Download all data since the last update request.
                    List<PaymentType> lstPaymentTypes = await PoDApi.GetUpdatedPaymentTypes(Config.ApiPaymentTypesLastUpdateID);
                    List<int> lstRemovedIDs = await PoDApi.GetRemovedPaymentTypes(Config.ApiPaymentTypesLastUpdateID);

                    // Update the database
                    PodDatabase.PaymentTypes.SyncRemoved(lstRemovedIDs);
                    PodDatabase.PaymentTypes.SyncUpdated(lstPaymentTypes);

                    // Update the ApiLastUpdateID (only after database updates succeed).
                    Config.ApiPaymentTypesLastUpdateID = PoDApi.CurrentUpdateID;
                }
                catch (Exception ex)
                {
                }
            }
        }
        
        private static async System.Threading.Tasks.Task DoDownloadReturnNoteTemplates(bool blnFullSync)
        {
            Log.Info("Online sync: Syncing return notes templates");

            if (blnFullSync)
            {
                try
                {
                    SetSyncStage(SyncStage.DownloadingReturnNoteTemplates);

                    List<ReturnNotesTemplate> lstReturnNotesTemplates = await PoDApi.GetReturnNotesTemplateList();
                    PodDatabase.ReturnNotesTemplates.SyncAll(lstReturnNotesTemplates);
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                try
                {
                    SetSyncStage(SyncStage.DownloadingReturnNoteTemplates);

                    // Update the CurrentUpdateID status.
                    await PoDApi.SyncUpdateID();

                    // Download all data since the last update request.
                    List<ReturnNotesTemplate> lstReturnNotesTemplates = await PoDApi.GetUpdatedReturnNotesTemplates(Config.ApiReturnNotesTemplateLastUpdateID);
                    List<int> lstRemovedIDs = await PoDApi.GetRemovedReturnNotesTemplates(Config.ApiReturnNotesTemplateLastUpdateID);

                    // Update the database
                    PodDatabase.ReturnNotesTemplates.SyncRemoved(lstRemovedIDs);
                    PodDatabase.ReturnNotesTemplates.SyncUpdated(lstReturnNotesTemplates);

                    // Update the ApiLastUpdateID (only after database updates succeed).
                    Config.ApiReturnNotesTemplateLastUpdateID = PoDApi.CurrentUpdateID;
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Downloads new or updated pending deliveries. If there are too many to download in a reasonable time frame it
        /// will ignore the blnFullSync parameter and initiate a full download instead.
        /// </summary>
        /// <param name="blnFullSync">If set, downloads all pending deliveries. Otherwise does a delta download of new or
        /// updated deliveries since the last update.</param>
        /// <returns></returns>
        private static async System.Threading.Tasks.Task DoDownloadPendingDeliveries(bool blnFullSync)
        {
            Log.Info("Online sync: Syncing pending deliveries");

            // Check for large volume of delta updates since last sync.
            if (!blnFullSync)
            {
                Log.Info("Online sync: Checking for pending delivery delta updates");

                // The counts are requested outside the try blocks below. If either request throws,
                // the exception reaches DoSync's handler and the rest of that sync cycle is
                // skipped.
                int intUpdateCount = await PoDApi.GetNumUpdatedPendingDeliveriesDelta(Config.ApiDeltaUpdatedPendingDeliveriesLastID);
                int intRemoveCount = await PoDApi.GetNumRemovedPendingDeliveriesDelta(Config.ApiDeltaRemovedPendingDeliveriesLastID);

                Log.Info($"Online sync: Pending delivery delta update counts: {intUpdateCount} to update, {intRemoveCount} to remove.");

                // Arbitrary constant - anything requiring more than 500 delta updates and removals combined should
                // be a full sync.

                if (intUpdateCount + intRemoveCount > 500)
                {
                    Log.Verbose("Online sync: Delta sync requested, but too many updates in delta. Performing full sync instead.");
                    blnFullSync = true;
                }

            }

            if (blnFullSync)
            {
                try
                {
                    SetSyncStage(SyncStage.DownloadingPendingDeliveries);

                    List<PendingDelivery> lstPendingDeliveries = await DownloadAllPendingDeliveries();
                    PodDatabase.PendingDeliveries.SyncAll(lstPendingDeliveries);
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                // The delta positions to go back to if the records can't be applied.
                int intRemovedLastID = Config.ApiDeltaRemovedPendingDeliveriesLastID;
                int intUpdatedLastID = Config.ApiDeltaUpdatedPendingDeliveriesLastID;
                try
                {
                    SetSyncStage(SyncStage.DownloadingPendingDeliveries);

                    // Download the delta updated pending and removed delivery IDs
                    List<int> lstRemovedIDs = await DownloadRemovedPendingDeliveries();
                    List<PendingDelivery> lstUpdatedDeliveries = await DownloadUpdatedPendingDeliveries();

                    // Update the database
                    PodDatabase.PendingDeliveries.SyncRemoved(lstRemovedIDs);
                    PodDatabase.PendingDeliveries.SyncUpdated(lstUpdatedDeliveries);
                }
                catch (Exception ex)
                {
                    Config.ApiDeltaRemovedPendingDeliveriesLastID = intRemovedLastID;
                    Config.ApiDeltaUpdatedPendingDeliveriesLastID = intUpdatedLastID;
                }
            }
        }

        /// <summary>
        /// Gets all pending deliveries in batches.
        /// It is a specially crafted thing - not for general use - because it records the current update and removal
        /// IDs before downloading, and stores them as the last delta IDs once the download completes.
        /// </summary>
        /// <returns></returns>
        private async static System.Threading.Tasks.Task<List<PendingDelivery>> DownloadAllPendingDeliveries()
        {
            Log.Info("Online sync: Downloading all pending deliveries");

            DateTime dtLastReceivedDate = DateTime.MinValue;

            List<PendingDelivery> lstPendingDeliveries = new List<PendingDelivery>();

            // The current update and removal IDs are read before the batches are fetched, so a
            // change made on the server during the download lands after the stored position and is
            // picked up by the next delta sync instead of being skipped.
            int intLastUpdatedID = await PoDApi.GetUpdatedPendingDeliveriesCurrentID();
            int intLastRemovedID = await PoDApi.GetRemovedPendingDeliveriesCurrentID();

            // Get the first batch
            Log.Verbose("Online sync: Getting first batch");
            List<PendingDelivery> lstBatch = await PoDApi.GetFullDownloadStart();
            lstPendingDeliveries.AddRange(lstBatch);

            // Use the orderdate of the last deleivery retrieved for the next query
            while (lstBatch.Count > 0)
            {
                lstBatch.ForEach((item) =>
                {
                    // The next batch starts from the latest OrderDate seen so far, not from the
                    // last record in the list, so the loop does not depend on the order the server
                    // returns records in. It ends when a batch comes back empty.
                    if (item.OrderDate > dtLastReceivedDate)
                    {
                        dtLastReceivedDate = item.OrderDate;
                    }
                });

                // Get the next batch
                Log.Verbose("Online sync: Getting next batch starting at " + dtLastReceivedDate.ToString("yyyy/MM/dd HH:mm:ss"));
                lstBatch = await PoDApi.GetFullDownloadContinue(dtLastReceivedDate);
                lstPendingDeliveries.AddRange(lstBatch);
            }

            // The delta positions are stored only after every batch has arrived. If a batch
            // throws, the exception leaves before this point and the earlier positions stay in
            // place.
            Config.ApiDeltaUpdatedPendingDeliveriesLastID = intLastUpdatedID;
            Config.ApiDeltaRemovedPendingDeliveriesLastID = intLastRemovedID;

            return lstPendingDeliveries;
        }

        private async static System.Threading.Tasks.Task<List<PendingDelivery>> DownloadUpdatedPendingDeliveries()
        {
            List<PendingDelivery> lstPendingDeliveries = new List<PendingDelivery>();

            Log.Info("Online sync: Downloading delta updated deliveries");

            int intLastID = Config.ApiDeltaUpdatedPendingDeliveriesLastID;

            // Get the updated deliveries notify count
            int intCount = await PoDApi.GetNumUpdatedPendingDeliveriesDelta(intLastID);

            int intOffset = 0;
            while (intOffset < intCount)
            {
                // The last page is cut down to what is left. For example, with 250 changes the
                // requests ask for 100, 100 and then 50.
                int intLimit = Math.Min(DOWNLOAD_LIMIT, (intCount - intOffset));
                Log.Verbose("Online sync: Downloading updated deliveries (" + (intOffset + 1) + " to " + (intOffset + intLimit) + " of " + intCount + ")");

                PoDApi.DeltaRecords<PendingDelivery> pdDeltaUpdates = await PoDApi.GetUpdatedPendingDeliveriesDelta(intLastID, intLimit);
                lstPendingDeliveries.AddRange(pdDeltaUpdates.Records);

                // increment the last delta update ID, and the offset
                intLastID = pdDeltaUpdates.LastID;
                intOffset += intLimit;
            }

            Log.Verbose("Online sync: Downloaded " + lstPendingDeliveries.Count + " updated deliveries.");
            // This is stored before the caller has applied the records to the database. If
            // applying them fails, the caller puts the position back.
            Config.ApiDeltaUpdatedPendingDeliveriesLastID = intLastID;

            return lstPendingDeliveries;
        }

        private async static System.Threading.Tasks.Task<List<int>> DownloadRemovedPendingDeliveries()
        {
            List<int> lstDeletedIDs = new List<int>();

            Log.Info("Online sync: Downloading delta removed deliveries");

            int intLastID = Config.ApiDeltaRemovedPendingDeliveriesLastID;

            // Get the removed deliveries notify count
            int intCount = await PoDApi.GetNumRemovedPendingDeliveriesDelta(intLastID);

            int intOffset = 0;
            while (intOffset < intCount)
            {
                int intLimit = Math.Min(DOWNLOAD_LIMIT, (intCount - intOffset));
                Log.Verbose("Online sync: Downloading removed deliveries (" + (intOffset + 1) + " to " + (intOffset + intLimit) + " of " + intCount + ")");

                PoDApi.DeltaRecords<int> pdDeltaRemovals = await PoDApi.GetRemovedPendingDeliveriesDelta(intLastID, intLimit);
                lstDeletedIDs.AddRange(pdDeltaRemovals.Records);

                // increment the last delta update ID, and the offset
                intLastID = pdDeltaRemovals.LastID;
                intOffset += intLimit;
            }

            Log.Verbose("Online sync: Downloaded " + lstDeletedIDs.Count + " removed deliveries.");
            Config.ApiDeltaRemovedPendingDeliveriesLastID = intLastID;

            return lstDeletedIDs;
        }

        private static void RemoveOldDeliveries(DateTime dtNow)
        {
            try
            {
                SetSyncStage(SyncStage.RemovingOldDeliveries);
                // The cutoff is 14 days before the sync time. For example, a sync at 10:00 on the
                // 20th removes pending deliveries with an OrderDate before 10:00 on the 6th. Both
                // values are compared as they are, so they need to be in the same time zone.
                DateTime dtCutoff = dtNow.AddDays(-DELIVERY_LIFETIME_DAYS);

                // Once a record passes its expiry date, delete it.
                List<int> lstRemove = new List<int>();
                // Pending deliveries are collected first and then removed in one call, so the
                // collection is not changed while it is being enumerated.
                foreach (PendingDelivery pdDelivery in PodDatabase.PendingDeliveries)
                {
                    if (pdDelivery.OrderDate < dtCutoff)
                    {
                        lstRemove.Add(pdDelivery.PendingDeliveryID);
                    }
                }
                PodDatabase.PendingDeliveries.RemoveAll(lstRemove);
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
    }
}
