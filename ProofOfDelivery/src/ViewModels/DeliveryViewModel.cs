using com.valtatia.ProofOfDelivery.Models;

namespace com.valtatia.ProofOfDelivery.ViewModels
{
    /// <summary>
    /// What every step of a delivery shows: the order and the delivery being made.
    /// </summary>
    internal abstract class DeliveryViewModel
    {
        public PendingDelivery PendingDelivery { get; }

        public CompletedDelivery CompletedDelivery { get; }

        protected DeliveryViewModel(PendingDelivery pdPending, CompletedDelivery cdDelivery)
        {
            PendingDelivery = pdPending;
            CompletedDelivery = cdDelivery;
        }
    }
}
