/*
 * Holds the second step of a delivery. Continue opens the payment step with the same order and
 * delivery objects, and it can run only while CanContinue is true. CanContinue starts true, and
 * every assignment makes the command ask again, even when the value has not changed.
 */
using Xamarin.Forms;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Views;

namespace com.valtatia.ProofOfDelivery.ViewModels
{
    /// <summary>
    /// Second step: the delivered counts. The view clears CanContinue while a count is invalid.
    /// </summary>
    internal class DeliveryHardwareViewModel : DeliveryViewModel
    {
        private bool m_blnCanContinue = true;

        public Command Continue { get; }

        public bool CanContinue
        {
            get
            {
                return m_blnCanContinue;
            }
            set
            {
                m_blnCanContinue = value;
                // Command asks CanExecute again only when told to, so without this call a bound
                // button would keep its old enabled state.
                Continue.ChangeCanExecute();
            }
        }

        private DeliveryHardwareViewModel(PendingDelivery pdPending, CompletedDelivery cdDelivery) : base(pdPending, cdDelivery)
        {
            // The same CompletedDelivery instance is passed on, so the counts entered here carry
            // into the later steps.
            Continue = new Command(async () => await Nav.Push(DeliveryPaymentViewModel.CreateView(PendingDelivery, CompletedDelivery)), () => CanContinue);
        }

        public static Page CreateView(PendingDelivery pdPending, CompletedDelivery cdDelivery)
        {
            return new DeliveryHardwareView { BindingContext = new DeliveryHardwareViewModel(pdPending, cdDelivery) };
        }
    }
}
