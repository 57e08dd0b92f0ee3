/*
 * Tests that take a delivery through the list, start, hardware, payment and signature views and
 * check what is stored. SignedInWithOrders seeds deliveries 3 and 1 for vehicle 7, a completed
 * delivery 2 for vehicle 7, delivery 4 for vehicle 8, and two payment types. AtTheSignatureView
 * taps Next through each view to reach the signature for delivery 3. Pending reads a delivery back
 * on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Stub;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xunit;
using com.valtatia.ProofOfDelivery;
using com.valtatia.ProofOfDelivery.CustomControls;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Sync;
using com.valtatia.ProofOfDelivery.ViewModels;
using com.valtatia.ProofOfDelivery.Views;

namespace ProofOfDelivery.Tests
{
    public class DeliveryTests
    {
        /// <summary>
        /// First throws if no delivery has the ID.
        /// </summary>
        private static PendingDelivery Pending(int intID) => Driver.OnMain(() => PodDatabase.PendingDeliveries.First(pd => pd.PendingDeliveryID == intID));

        /// <summary>
        /// Signed in with deliveries for the vehicle (one done already) and one for another vehicle.
        /// </summary>
        private static void SignedInWithOrders()
        {
            Driver.SignedIn();
            // Delivery 2 is marked complete before it is added, so it should never be listed.
            PendingDelivery pdDone = Driver.Order(2, 7);
            pdDone.Complete = true;
            // The rows are added as 3, 1, 2, 4, and delivery 1 is dated a day earlier, so the
            // listed order comes from the view rather than from insertion.
            Driver.Add(PodDatabase.PendingDeliveries, Driver.Order(3, 7), Driver.Order(1, 7, 1), pdDone, Driver.Order(4, 8));
            Driver.Add(PodDatabase.PaymentTypes, new PaymentType(1, "Cash"), new PaymentType(2, "Cheque"));
        }

        /// <summary>
        /// The signature view of delivery 3 is on screen.
        /// </summary>
        private static void AtTheSignatureView()
        {
            SignedInWithOrders();
            Driver.Tap("Delivery");
            Driver.WaitForScreen<DeliveryListView>();
            Driver.TapItem(Driver.Named<ListView>("lvDeliveries"), o => ((PendingDelivery)o).PendingDeliveryID == 3);
            Driver.WaitForScreen<DeliveryStartView>();
            Driver.Tap("Next");
            Driver.WaitForScreen<DeliveryHardwareView>();
            Driver.Tap("Next");
            Driver.WaitForScreen<DeliveryPaymentView>();
            Driver.Tap("Next");
            Driver.WaitForScreen<DeliverySignatureView>();
        }

        [Fact]
        public void ADeliveryIsMadeStoredAndLeavesTheList()
        {
            SignedInWithOrders();
            // The position is reported before the delivery starts. The stored row must carry 53.5
            // and -1.25.
            Handset.ReportLocation(53.5, -1.25);

            Driver.Tap("Delivery");
            Driver.WaitForScreen<DeliveryListView>();
            ListView lvDeliveries = Driver.Named<ListView>("lvDeliveries");
            // Only 1 and 3 are listed: 2 is complete and 4 belongs to vehicle 8.
            Assert.Equal(new[] { 1, 3 }, Driver.OnMain(() => lvDeliveries.ItemsSource.Cast<PendingDelivery>().Select(pd => pd.PendingDeliveryID).ToArray()));
            Driver.TapItem(lvDeliveries, o => ((PendingDelivery)o).PendingDeliveryID == 3);
            Driver.WaitForScreen<DeliveryStartView>();
            // Order 3 gives ORD-3, INV-3 and counts 1, 2, 3 and 4. The "0" label is expected to
            // disappear once a photo is taken.
            Assert.Subset(Driver.Texts().ToHashSet(), new HashSet<string> { "ORD-3", "INV-3", "1", "2", "3", "4", "0" });
            // The same CompletedDelivery is read on every later view, so its fields can be checked
            // without leaving the flow.
            CompletedDelivery cdDelivery = ((DeliveryStartViewModel)Driver.Screen.BindingContext).CompletedDelivery;

            // Four zero bytes make one transparent 1 by 1 pixel.
            CameraTests.CameraSees(CameraTests.Png(new byte[4], 1, 1));
            Driver.Tap("Take Photo");
            Driver.WaitFor(() => Driver.Screen is DeliveryStartView && cdDelivery.CompletedDeliveryPhotos.Count == 1);
            CameraTests.CameraSees(null);
            Assert.DoesNotContain("0", Driver.Texts());
            // Each scan arrives as a broadcast and is recorded asynchronously, hence the wait
            // below.
            Driver.Scan("ITEM-1");
            Driver.Scan("ITEM-2");
            Driver.WaitFor(() => cdDelivery.DeliveredItems.Count == 2);

            Driver.Tap("Next");
            Driver.WaitForScreen<DeliveryHardwareView>();
            // Typing sets the model at once, so the assert needs no wait.
            Driver.Type(Driver.Named<NumericEntry>("neDeliveredCartonCount"), "5");
            Driver.Type(Driver.Named<NumericEntry>("neHooksReturned"), "2");
            Assert.Equal((5, 2), (cdDelivery.DeliveredCartonCount, cdDelivery.HooksReturned));

            Driver.Tap("Next");
            Driver.WaitForScreen<DeliveryPaymentView>();
            // The payment picker is found as the only Picker on the page, not by name.
            Picker pPayment = Driver.OnMain(() => ((IElementController)Driver.Screen).Descendants().OfType<Picker>().Single());
            Assert.Equal(new[] { "Cash", "Cheque" }, Driver.OnMain(() => pPayment.ItemsSource.Cast<string>().ToArray()));
            Driver.OnMain(() => pPayment.SelectedItem = "Cheque");
            Driver.Type(Driver.Named<Entry>("txtPaymentAmount"), "12.5");
            Driver.Type(Driver.Named<Entry>("txtAcceptedBy"), "Jo Smith");
            Assert.Equal(("Cheque", 12.5m, "Jo Smith"), (cdDelivery.PaymentType, cdDelivery.PaymentAmount, cdDelivery.AcceptPerson));

            Driver.Tap("Next");
            Driver.WaitForScreen<DeliverySignatureView>();
            // Cancel must return to payment without losing the details shown when the signature
            // view opens again.
            Driver.Tap("Cancel");
            Driver.WaitForScreen<DeliveryPaymentView>();
            Driver.Tap("Next");
            Driver.WaitForScreen<DeliverySignatureView>();
            Assert.Subset(Driver.Texts().ToHashSet(), new HashSet<string> { "Company 3", "INV-3", "ORD-3", "Jo Smith", "2" });
            // One stroke of three points.
            Driver.OnMain(() => Driver.Named<SignaturePadView>("spvSignature").Strokes = new[] { new[] { new Point(10, 10), new Point(60, 40), new Point(110, 20) } });
            Driver.UploadReaches(SyncManager.SyncStage.UploadingCompletedDeliveries, () => Driver.Tap("Accept"));

            Driver.WaitForScreen<MainMenuPage>();
            Assert.True(Pending(3).Complete);
            Driver.Tap("Delivery");
            Driver.WaitForScreen<DeliveryListView>();
            Assert.Equal(new[] { 1 }, Driver.OnMain(() => Driver.Named<ListView>("lvDeliveries").ItemsSource.Cast<PendingDelivery>().Select(pd => pd.PendingDeliveryID).ToArray()));

            // Relaunching clears the Android head's static fields but keeps the data under
            // XDG_DATA_HOME, so what follows reads what was persisted.
            Driver.Launch();
            CompletedDelivery cdStored = Driver.OnMain(() => PodDatabase.CompletedDeliveries.Single());
            Assert.Equal((3, 1, 7, 53.5m, -1.25m, 5, "Cheque"), (cdStored.PendingDeliveryID, cdStored.EmployeeID, cdStored.VehicleID, cdStored.Latitude, cdStored.Longitude, cdStored.DeliveredCartonCount, cdStored.PaymentType));
            Assert.Equal(new[] { "ITEM-1", "ITEM-2" }, cdStored.DeliveredItems.Select(cdi => cdi.Barcode));
            Assert.Equal((1, 7, 53.5m), (cdStored.CompletedDeliveryPhotos.Single().EmployeeID, cdStored.CompletedDeliveryPhotos.Single().VehicleID, cdStored.CompletedDeliveryPhotos.Single().Latitude));
            // The expected signature length is 4 + 3 * 3 = 13 bytes for the one stroke of three
            // points.
            Assert.Equal(4 + 3 * 3, cdStored.Signature.Length);
            Assert.True(DateTime.UtcNow - cdStored.TimestampUTC < TimeSpan.FromMinutes(1));
            Assert.True(Pending(3).Complete);
        }

        [Fact]
        public void AnEmptyNonNumericOrNegativeCountDisablesNext()
        {
            AtTheSignatureView();
            // Going back twice leaves the signature, then the payment view, for the hardware view.
            Driver.OnMain(() => Nav.Back());
            Driver.OnMain(() => Nav.Back());
            Driver.WaitForScreen<DeliveryHardwareView>();
            NumericEntry neTrays = Driver.Named<NumericEntry>("neDeliveredTrayCount");
            Button butNext = Driver.ButtonWithText("Next");

            // An empty, non-numeric or negative tray count must each disable Next. The text is the
            // assert message so a failure names the case.
            foreach (string strCount in new[] { "", "two", "-1" })
            {
                Driver.Type(neTrays, strCount);
                Assert.False(butNext.IsEnabled, strCount);
            }
            Driver.Type(neTrays, "2");
            Assert.True(butNext.IsEnabled);
        }

        [Fact]
        public void AcceptWithNothingSignedDoesNothing()
        {
            AtTheSignatureView();

            // Tap requires Accept to be enabled, so Accept stays enabled with no strokes. It must
            // store nothing and leave delivery 3 incomplete.
            Driver.Tap("Accept");

            Assert.IsType<DeliverySignatureView>(Driver.Screen);
            Assert.Empty(Driver.OnMain(() => PodDatabase.CompletedDeliveries.ToList()));
            Assert.False(Pending(3).Complete);
        }
    }
}
