/*
 * Builds the list of deliveries once, when the model is created: the pending deliveries of
 * AppGlobals.Vehicle that are not complete. StartDelivery makes a CompletedDelivery for the tapped
 * order, gives it the signed-in employee and an empty item collection, and pushes the first
 * delivery step.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Views;

namespace com.valtatia.ProofOfDelivery.ViewModels
{
    /// <summary>
    /// The deliveries of the vehicle still to be made, in PendingDelivery's order.
    /// </summary>
    internal class DeliveryListViewModel
    {
        public List<PendingDelivery> Deliveries { get; }

        public DeliveryListViewModel()
        {
            // The list is a snapshot. A delivery completed later stays in it until a new model is
            // built. OrderBy on the items themselves uses PendingDelivery's default comparison.
            Deliveries = PodDatabase.PendingDeliveries
                .Where(pd => pd.VehicleID == AppGlobals.Vehicle.VehicleID && !pd.Complete)
                .OrderBy(pd => pd)
                .ToList();
        }

        public static Page CreateView()
        {
            return new DeliveryListView { BindingContext = new DeliveryListViewModel() };
        }

        /// <summary>
        /// Starts the delivery for the signed-in employee.
        /// </summary>
        public Task StartDelivery(PendingDelivery pdDelivery)
        {
            CompletedDelivery cdDelivery = new CompletedDelivery(pdDelivery);
            cdDelivery.EmployeeID = AppGlobals.Employee.EmployeeID;
            // An ObservableCollection raises change notifications, so items scanned during the
            // start step show up in bound views as they are added.
            cdDelivery.DeliveredItems = new ObservableCollection<CompletedDeliveryItem>();

            return Nav.Push(DeliveryStartViewModel.CreateView(pdDelivery, cdDelivery));
        }
    }
}
