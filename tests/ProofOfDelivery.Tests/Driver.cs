using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.Stub;
using Xamarin.Forms;
using Xunit;
using com.valtatia.ProofOfDelivery;
using com.valtatia.ProofOfDelivery.CustomControls;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.Droid;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Sync;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProofOfDelivery.Tests
{
    /// <summary>
    /// Uses the app as a driver does, on the Android stand-in: launches MainActivity, reads the
    /// page on screen and taps, types and picks on the main thread.
    /// </summary>
    internal static class Driver
    {
        public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "pod-tests-" + Guid.NewGuid().ToString("N"));
        private static bool ms_blnLaunched;

        /// <summary>
        /// The app keeps its data under a temporary XDG_DATA_HOME and talks to no server until a
        /// test starts one.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            Environment.SetEnvironmentVariable("POD_API_URL", "http://127.0.0.1:9/API/MobileApiJson.ashx");
        }

        public static Page Screen => Handset.Screen;

        /// <summary>
        /// Every page that has appeared since the app was launched, in order.
        /// </summary>
        public static List<Page> Appeared { get; } = new List<Page>();

        /// <summary>
        /// Starts the app as a new process would: the Android head's static state is new.
        /// </summary>
        public static MainActivity Launch()
        {
            ms_blnLaunched = true;
            foreach (Type typType in new[] { typeof(MainActivity), typeof(GpsManager), typeof(PermCheck) })
            {
                foreach (FieldInfo fiField in typType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(fi => !fi.IsInitOnly && !fi.IsLiteral))
                {
                    if (fiField.GetValue(null) is IList lstValue)
                        lstValue.Clear();
                    else if (fiField.FieldType != typeof(object))
                        fiField.SetValue(null, fiField.FieldType.IsValueType ? Activator.CreateInstance(fiField.FieldType) : null);
                }
            }
            MainActivity maActivity = Handset.Launch<MainActivity>("com.valtatia.ProofOfDelivery");
            OnMain(() => Application.Current.PageAppearing += (sender, pPage) => Appeared.Add(pPage));
            return maActivity;
        }


        /// <summary>
        /// The running app with an empty database, no device settings and nobody signed in.
        /// </summary>
        public static void Fresh()
        {
            if (!ms_blnLaunched)
                Launch();
            OnMain(() =>
            {
                PodDatabase.ResetDatabase();
                Config.ApiKey = null;
                Config.ApiPassword = null;
                Config.ContractorMode = false;
                Config.SettingsPasswordHash = null;
                AppGlobals.LogOut();
            });
        }

        public static void OnMain(Action aWork) => Handset.OnMain(aWork);

        public static T OnMain<T>(Func<T> fnWork) => Handset.OnMain(fnWork);

        public static void WaitFor(Func<bool> fnDone, int intSeconds = 15)
        {
            DateTime dtEnd = DateTime.UtcNow.AddSeconds(intSeconds);
            while (!OnMain(fnDone))
            {
                Assert.True(DateTime.UtcNow < dtEnd, "timed out; on screen: " + OnMain(() => Screen?.Title));
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Asks for a download sync once the sync thread is idle and waits until it has run to its
        /// end. The stages it went through are returned.
        /// </summary>
        public static List<SyncManager.SyncStage> RunSync(Action aTrigger)
        {
            List<SyncManager.SyncStage> lstStages = new List<SyncManager.SyncStage>();
            SyncManager.SyncStageChangedEventHandler ehStage = ssStage => { lock (lstStages) lstStages.Add(ssStage); };

            WaitFor(() => SyncManager.CurrentStage == SyncManager.SyncStage.Idle);
            SyncManager.SyncStageChanged += ehStage;
            try
            {
                aTrigger();
                WaitFor(() =>
                {
                    lock (lstStages)
                        return lstStages.Contains(SyncManager.SyncStage.DownloadingDeviceSettings) && lstStages.Last() == SyncManager.SyncStage.Idle;
                }, 30);
            }
            finally
            {
                SyncManager.SyncStageChanged -= ehStage;
            }
            return lstStages;
        }

        /// <summary>
        /// Does what asks for an upload and waits for the upload to reach the stage.
        /// </summary>
        public static void UploadReaches(SyncManager.SyncStage ssStage, Action aDo)
        {
            List<SyncManager.SyncStage> lstStages = new List<SyncManager.SyncStage>();
            SyncManager.SyncStageChangedEventHandler ehStage = ssChanged => { lock (lstStages) lstStages.Add(ssChanged); };
            SyncManager.SyncStageChanged += ehStage;
            try
            {
                aDo();
                WaitFor(() => { lock (lstStages) return lstStages.Contains(ssStage); });
            }
            finally
            {
                SyncManager.SyncStageChanged -= ehStage;
            }
        }

        /// <summary>
        /// The device's barcode scanner reads the barcode.
        /// </summary>
        public static void Scan(string strBarcode) =>
            Handset.SendBroadcast(new Android.Content.Intent(ScannerReceiver.ACTION_SCAN).PutExtra(ScannerReceiver.EXTRA_BARCODE, strBarcode));

        public static T WaitForScreen<T>() where T : Page
        {
            WaitFor(() => Screen is T);
            return (T)Screen;
        }

        public static T Named<T>(string strName) where T : Element => OnMain(() => Screen.FindByName<T>(strName));

        /// <summary>
        /// The texts of the labels on screen.
        /// </summary>
        public static string[] Texts() => OnMain(() => ((IElementController)Screen).Descendants().OfType<Label>().Select(l => l.Text).ToArray());

        public static Button ButtonWithText(string strText) =>
            OnMain(() => ((IElementController)Screen).Descendants().OfType<Button>().Single(b => b.Text == strText));

        /// <summary>
        /// Taps the button, which must be enabled, as a finger would.
        /// </summary>
        public static void Tap(Button butButton)
        {
            OnMain(() =>
            {
                Assert.True(butButton.IsEnabled, butButton.Text + " is disabled");
                butButton.SendClicked();
            });
        }

        public static void Tap(string strButtonText) => Tap(ButtonWithText(strButtonText));

        public static void Type(Entry txtEntry, string strText) => OnMain(() => txtEntry.Text = strText);

        public static void TapItem(ListView lvList, Func<object, bool> fnItem)
        {
            OnMain(() =>
            {
                object objItem = lvList.ItemsSource.Cast<object>().First(fnItem);
                lvList.NotifyRowTapped(lvList.ItemsSource.Cast<object>().ToList().IndexOf(objItem), null);
            });
        }

        /// <summary>
        /// Taps an entry of the flyout menu.
        /// </summary>
        public static void TapMenu(string strText)
        {
            OnMain(() =>
            {
                Page pMenu = ((FlyoutPage)Application.Current.MainPage).Flyout;
                MenuButton mbButton = ((IElementController)pMenu).Descendants().OfType<MenuButton>().Single(mb => mb.Text == strText);
                ((TapGestureRecognizer)mbButton.GestureRecognizers[0]).SendTapped(mbButton);
            });
        }

        public static void Add<T>(Table<T> tTable, params T[] atRows) where T : TableRow<T>, new()
        {
            OnMain(() =>
            {
                foreach (T tRow in atRows)
                    tTable.Add(tRow);
            });
        }

        /// <summary>
        /// A pending delivery of the vehicle, dated the given number of days ago.
        /// </summary>
        public static PendingDelivery Order(int intID, int intVehicleID, int intDaysAgo = 0) => new PendingDelivery
        {
            PendingDeliveryID = intID, WarehouseID = 1, VehicleID = intVehicleID, OrderDate = DateTime.UtcNow.Date.AddDays(-intDaysAgo), Priority = 1,
            CompanyName = "Company " + intID, DeliveryAddress = "", Instructions = "", OrderNumber = "ORD-" + intID, InvoiceNumber = "INV-" + intID,
            OrderCartonCount = 1, OrderHookCount = 2, OrderTrayCount = 3, OrderOtherCount = 4,
        };

        /// <summary>
        /// Signs in an employee without a password and picks a new vehicle.
        /// </summary>
        public static Vehicle SignedIn()
        {
            Fresh();
            Vehicle vVehicle = new Vehicle { VehicleID = 7, Name = "Van 7" };
            Add(PodDatabase.Employees, new Employee { EmployeeID = 1, Name = "Ann", PasswordHash = new byte[0], PasswordSalt = new byte[0] });
            Add(PodDatabase.Vehicles, vVehicle);
            OnMain(() =>
            {
                AppGlobals.LogIn(PodDatabase.Employees[0]);
                AppGlobals.SetVehicle(vVehicle);
                Nav.AsRoot(new com.valtatia.ProofOfDelivery.Views.MainMenuPage());
            });
            return vVehicle;
        }
    }
}
