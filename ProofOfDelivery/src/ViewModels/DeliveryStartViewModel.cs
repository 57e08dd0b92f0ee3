/*
 * Holds the first step of a delivery. TakePhoto pushes a camera page and handles its PhotoCaptured
 * event. Each captured photo becomes a CompletedDeliveryPhoto carrying the GPS fix, the employee
 * and the vehicle, is added to the delivery, and the camera page is popped. While this view is on
 * screen, each hardware barcode scan adds a CompletedDeliveryItem. Continue moves on to the counts
 * step.
 */
using Xamarin.Forms;
using com.valtatia.ProofOfDelivery.CustomControls;
using com.valtatia.ProofOfDelivery.DeviceSpecific;
using com.valtatia.ProofOfDelivery.Droid;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Views;

namespace com.valtatia.ProofOfDelivery.ViewModels
{
    /// <summary>
    /// First step: the order's counts, photos of the drop and the items scanned while it shows.
    /// </summary>
    internal class DeliveryStartViewModel : DeliveryViewModel
    {
        public Command TakePhoto { get; }

        public Command Continue { get; }

        private DeliveryStartViewModel(PendingDelivery pdPending, CompletedDelivery cdDelivery) : base(pdPending, cdDelivery)
        {
            TakePhoto = new Command(async () =>
            {
                CameraPage cpCamera = new CameraPage();
                // Each tap makes a new camera page with its own subscription.
                cpCamera.PhotoCaptured += cpCamera_PhotoCaptured;
                await Nav.Push(cpCamera);
            });
            Continue = new Command(async () => await Nav.Push(DeliveryHardwareViewModel.CreateView(PendingDelivery, CompletedDelivery)));
        }

        public static Page CreateView(PendingDelivery pdPending, CompletedDelivery cdDelivery)
        {
            DeliveryStartViewModel dsvmModel = new DeliveryStartViewModel(pdPending, cdDelivery);
            DeliveryStartView dsvView = new DeliveryStartView { BindingContext = dsvmModel };

            // Scans count only while this page is visible. Pushing the camera page or the next
            // step makes it disappear, which unsubscribes it. Because delegates compare by target
            // and method, the -= removes the handler added here.
            dsvView.Appearing += (sender, e) => HardwareScanner.BarcodeScanned += dsvmModel.OnScan;
            dsvView.Disappearing += (sender, e) => HardwareScanner.BarcodeScanned -= dsvmModel.OnScan;

            return dsvView;
        }

        private void OnScan(string strBarcode)
        {
            // Every scan adds a new item, so scanning the same barcode twice gives two entries.
            // DeliveredItems is the collection created in StartDelivery.
            CompletedDelivery.DeliveredItems.Add(new CompletedDeliveryItem(strBarcode));
        }

        private async void cpCamera_PhotoCaptured(object sender, CameraPage.PhotoCapturedEventArgs e)
        {
            CompletedDeliveryPhoto cdpPhoto = new CompletedDeliveryPhoto(e.Photo, GpsManager.GetLocation());
            cdpPhoto.EmployeeID = AppGlobals.Employee.EmployeeID;
            cdpPhoto.VehicleID = AppGlobals.Vehicle.VehicleID;
            CompletedDelivery.CompletedDeliveryPhotos.Add(cdpPhoto);

            // Popping the camera page shows this view again, and its Appearing handler subscribes
            // to the scanner once more.
            await Nav.Back();
        }
    }
}
