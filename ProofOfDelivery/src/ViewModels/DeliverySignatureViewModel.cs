/*
 * Finishes a delivery. Continue stamps the delivery with the current UTC time and, for a valid GPS
 * fix, its position. It then adds the delivery to the completed deliveries, marks the order
 * complete, saves the pending deliveries, asks SyncManager for an upload and pops back to the main
 * menu page. GoBack pops one page.
 */
using System;
using Xamarin.Forms;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.DeviceSpecific;
using com.valtatia.ProofOfDelivery.Droid;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Sync;
using com.valtatia.ProofOfDelivery.Views;

namespace com.valtatia.ProofOfDelivery.ViewModels
{
    /// <summary>
    /// Last step: once the view has set the signature, Continue stores the delivery, marks the
    /// order complete, asks for an upload and returns to the main menu.
    /// </summary>
    internal class DeliverySignatureViewModel : DeliveryViewModel
    {
        public Command GoBack { get; }

        public Command Continue { get; }

        private DeliverySignatureViewModel(PendingDelivery pdPending, CompletedDelivery cdDelivery) : base(pdPending, cdDelivery)
        {
            GoBack = new Command(async () => await Nav.Back());
            Continue = new Command(async () =>
            {
                GpsCoords gcCoords = GpsManager.GetLocation();

                // The timestamp is the moment Continue runs, not the moment the delivery was
                // started.
                CompletedDelivery.TimestampUTC = DateTime.UtcNow;
                // With no valid fix the latitude and longitude are left as they were.
                if (gcCoords.Valid)
                {
                    CompletedDelivery.Latitude = (decimal)gcCoords.Latitude;
                    CompletedDelivery.Longitude = (decimal)gcCoords.Longitude;
                }
                // The delivery is stored and the order saved as complete before the upload is
                // triggered.
                PodDatabase.CompletedDeliveries.Add(CompletedDelivery);

                PendingDelivery.Complete = true;
                PodDatabase.PendingDeliveries.Save();

                SyncManager.TriggerUpload();

                // PopToPage removes the pages between the main menu and the top and then pops, so
                // Back from the menu does not lead into the finished delivery.
                await Nav.PopToPage(typeof(MainMenuPage));
            });
        }

        public static Page CreateView(PendingDelivery pdPending, CompletedDelivery cdDelivery)
        {
            return new DeliverySignatureView { BindingContext = new DeliverySignatureViewModel(pdPending, cdDelivery) };
        }
    }
}
