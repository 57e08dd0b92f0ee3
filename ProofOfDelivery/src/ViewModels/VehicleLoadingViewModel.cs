/*
 * Lets the loader adjust the item counts of every pending delivery of the current vehicle,
 * including completed ones. Each delivery is wrapped in a DeliveryCount that starts from its order
 * counts and is edited through binding. The orders do not change until ApplyCounts copies back
 * every wrapper that differs, flags those orders, saves, asks for an upload and goes back. While
 * the view shows, a scanned invoice number selects its delivery, and PropertyChanged tells the
 * view.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.DeviceSpecific;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Sync;
using com.valtatia.ProofOfDelivery.Views;

namespace com.valtatia.ProofOfDelivery.ViewModels
{
    /// <summary>
    /// Counting what is loaded for each of the vehicle's deliveries. A delivery is picked from the
    /// list or by scanning its invoice number; the counts are written back by ApplyCounts.
    /// </summary>
    internal class VehicleLoadingViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The counts of one delivery as loaded so far, starting from its order counts.
        /// </summary>
        public class DeliveryCount
        {
            public PendingDelivery PendingDelivery { get; }
            /// <summary>
            /// These are plain properties with no change notification; edits are held here until
            /// ApplyCounts runs.
            /// </summary>
            public int HookCount { get; set; }
            public int CartonCount { get; set; }
            public int TrayCount { get; set; }
            public int OtherCount { get; set; }

            public DeliveryCount(PendingDelivery pdDelivery)
            {
                PendingDelivery = pdDelivery;
                HookCount = pdDelivery.OrderHookCount;
                CartonCount = pdDelivery.OrderCartonCount;
                TrayCount = pdDelivery.OrderTrayCount;
                OtherCount = pdDelivery.OrderOtherCount;
            }
        }

        /// <summary>
        /// Null until a delivery is picked from the list or found by a scan.
        /// </summary>
        private DeliveryCount m_dcSelectedDelivery;

        public event PropertyChangedEventHandler PropertyChanged;

        public List<DeliveryCount> Deliveries { get; }

        public Command ApplyCounts { get; }

        public DeliveryCount SelectedDelivery
        {
            get
            {
                return m_dcSelectedDelivery;
            }
            set
            {
                m_dcSelectedDelivery = value;
                // Raised on every assignment, even when the same delivery is selected again.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedDelivery)));
            }
        }

        private VehicleLoadingViewModel()
        {
            // Unlike the delivery list, this includes deliveries already marked complete; it is a
            // snapshot taken at construction.
            Deliveries = PodDatabase.PendingDeliveries
                .Where(pd => pd.VehicleID == AppGlobals.Vehicle.VehicleID)
                .OrderBy(pd => pd)
                .Select(pd => new DeliveryCount(pd))
                .ToList();

            ApplyCounts = new Command(async () =>
            {
                foreach (DeliveryCount dcCount in Deliveries)
                {
                    PendingDelivery pdDelivery = dcCount.PendingDelivery;

                    // If any one of the four counts differs, all four are copied. For example,
                    // order counts 3/2/0/1 edited to 3/2/0/2 are copied and flagged, while a
                    // delivery left at 3/2/0/1 is skipped and keeps its flag as it was.
                    if (pdDelivery.OrderHookCount != dcCount.HookCount || pdDelivery.OrderCartonCount != dcCount.CartonCount ||
                        pdDelivery.OrderTrayCount != dcCount.TrayCount || pdDelivery.OrderOtherCount != dcCount.OtherCount)
                    {
                        pdDelivery.OrderHookCount = dcCount.HookCount;
                        pdDelivery.OrderCartonCount = dcCount.CartonCount;
                        pdDelivery.OrderTrayCount = dcCount.TrayCount;
                        pdDelivery.OrderOtherCount = dcCount.OtherCount;
                        // This code only ever sets the flag, so a delivery flagged earlier stays
                        // flagged even if its counts are later put back.
                        pdDelivery.CountsUpdated = true;
                    }
                }
                // A single save after the loop covers all changed deliveries; it runs even when
                // nothing changed.
                PodDatabase.PendingDeliveries.Save();

                SyncManager.TriggerUpload();

                await Nav.Back();
            });
        }

        public static Page CreateView()
        {
            VehicleLoadingViewModel vlvmModel = new VehicleLoadingViewModel();
            VehicleLoadingView vlvView = new VehicleLoadingView { BindingContext = vlvmModel };

            // Scans select deliveries only while this view is visible; Disappearing removes the
            // same handler.
            vlvView.Appearing += (sender, e) => HardwareScanner.BarcodeScanned += vlvmModel.OnScan;
            vlvView.Disappearing += (sender, e) => HardwareScanner.BarcodeScanned -= vlvmModel.OnScan;

            return vlvView;
        }

        /// <summary>
        /// A scanned invoice number selects its delivery; an unknown one changes nothing.
        /// </summary>
        private void OnScan(string strBarcode)
        {
            // String == is ordinal and case-sensitive. If two deliveries share an invoice number,
            // the first in list order is chosen.
            DeliveryCount dcCount = Deliveries.FirstOrDefault(dc => dc.PendingDelivery.InvoiceNumber == strBarcode);

            if (dcCount != null)
                SelectedDelivery = dcCount;
        }
    }
}
