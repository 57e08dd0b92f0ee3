using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Views;

namespace com.valtatia.ProofOfDelivery.ViewModels
{
    /// <summary>
    /// Third step: payment and who accepted the goods. The delivery keeps the payment type's
    /// name, so the picker lists the names.
    /// </summary>
    internal class DeliveryPaymentViewModel : DeliveryViewModel
    {
        public List<string> PaymentTypes { get; }

        public Command Continue { get; }

        private DeliveryPaymentViewModel(PendingDelivery pdPending, CompletedDelivery cdDelivery) : base(pdPending, cdDelivery)
        {
            PaymentTypes = PodDatabase.PaymentTypes.Select(pt => pt.Name).ToList();
            Continue = new Command(async () => await Nav.Push(DeliverySignatureViewModel.CreateView(PendingDelivery, CompletedDelivery)));
        }

        public static Page CreateView(PendingDelivery pdPending, CompletedDelivery cdDelivery)
        {
            return new DeliveryPaymentView { BindingContext = new DeliveryPaymentViewModel(pdPending, cdDelivery) };
        }
    }
}
