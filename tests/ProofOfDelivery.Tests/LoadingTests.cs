/*
 * Drives the vehicle loading screen from a signed-in session that has three pending deliveries
 * added. The tests check which deliveries the screen lists, how its up/down controls change the
 * counts, how a scan selects a delivery, and what is stored after Save & Close and a relaunch.
 * Loading builds that state and returns the screen's view model. Press, Shown and Pending tap the
 * on-screen controls or read them and the database rows on the main thread through Driver.OnMain.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Stub;
using Xamarin.Forms;
using Xunit;
using com.valtatia.ProofOfDelivery.CustomControls;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Sync;
using com.valtatia.ProofOfDelivery.ViewModels;
using com.valtatia.ProofOfDelivery.Views;

namespace ProofOfDelivery.Tests
{
    public class LoadingTests
    {
        /// <summary>
        /// Both tests start here, so each sees the same three orders: IDs 3, 1 and 4, the last
        /// added with 8 instead of 7 as its second argument.
        /// </summary>
        private static VehicleLoadingViewModel Loading()
        {
            Driver.SignedIn();
            Driver.Add(PodDatabase.PendingDeliveries, Driver.Order(3, 7), Driver.Order(1, 7), Driver.Order(4, 8));
            Driver.Tap("Loading");
            return (VehicleLoadingViewModel)Driver.WaitForScreen<VehicleLoadingView>().BindingContext;
        }

        /// <summary>
        /// Presses + or - on the up/down control of the column.
        /// </summary>
        private static void Press(int intColumn, string strButton)
        {
            // intColumn counts controls in the screen's descendant order, and Single makes the tap
            // throw if that control has no button, or more than one, with the text.
            Driver.Tap(Driver.OnMain(() => ((IElementController)Driver.Screen).Descendants().OfType<NumericUpDown>().ElementAt(intColumn)
                .Descendants().OfType<Button>().Single(b => b.Text == strButton)));
        }

        private static int[] Shown() => Driver.OnMain(() => ((IElementController)Driver.Screen).Descendants().OfType<NumericUpDown>().Select(nud => nud.Value).ToArray());

        private static PendingDelivery Pending(int intID) => Driver.OnMain(() => PodDatabase.PendingDeliveries.First(pd => pd.PendingDeliveryID == intID));

        [Fact]
        public void CountsChangedForADeliveryAreSavedFlaggedAndUploaded()
        {
            VehicleLoadingViewModel vlvmModel = Loading();
            ListView lvDeliveries = Driver.Named<ListView>("lvDeliveries");
            // Order 4 is not listed, and 1 comes before 3 although 3 was added first.
            Assert.Equal(new[] { "Company 1 INV-1", "Company 3 INV-3" }, Driver.OnMain(() => vlvmModel.Deliveries.Select(dc => dc.PendingDelivery.CompanyName + " " + dc.PendingDelivery.InvoiceNumber).ToArray()));

            Driver.TapItem(lvDeliveries, o => ((VehicleLoadingViewModel.DeliveryCount)o).PendingDelivery.PendingDeliveryID == 3);
            Assert.Equal(new[] { 2, 1, 3, 4 }, Shown());
            Press(0, "+");
            Press(0, "+");
            Press(1, "-");
            Press(1, "-");
            // The second column went from 1 to 0 and stayed at 0 under two presses of -, so it
            // stops at zero.
            Assert.Equal(new[] { 4, 0, 3, 4 }, Shown());

            // The tap runs inside UploadReaches with the count-upload stage named, which ties the
            // save to that stage of the sync.
            Driver.UploadReaches(SyncManager.SyncStage.UploadingPendingDeliveryCounts, () => Driver.Tap("Save & Close"));

            Driver.WaitForScreen<MainMenuPage>();
            // The relaunch makes the checks read stored values; delivery 1 must keep its counts
            // and stay unflagged.
            Driver.Launch();
            Assert.Equal((4, 0, 3, 4, true), Driver.OnMain(() => (Pending(3).OrderHookCount, Pending(3).OrderCartonCount, Pending(3).OrderTrayCount, Pending(3).OrderOtherCount, Pending(3).CountsUpdated)));
            Assert.Equal((2, 1, false), Driver.OnMain(() => (Pending(1).OrderHookCount, Pending(1).OrderCartonCount, Pending(1).CountsUpdated)));
        }

        [Fact]
        public void ScanningAnInvoiceNumberSelectsItsDelivery()
        {
            VehicleLoadingViewModel vlvmModel = Loading();

            Driver.Scan("INV-4");
            Assert.Null(Driver.OnMain(() => vlvmModel.SelectedDelivery));

            Driver.Scan("INV-3");
            Driver.WaitFor(() => Driver.Named<ListView>("lvDeliveries").SelectedItem != null);
            Assert.Equal(3, vlvmModel.SelectedDelivery.PendingDelivery.PendingDeliveryID);
            Assert.Equal(new[] { 2, 1, 3, 4 }, Shown());
        }
    }
}
