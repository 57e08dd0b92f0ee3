/*
 * Code-behind for a delivery hardware page that keeps the bound view model's CanContinue flag in
 * step with whether six numeric entries are all valid.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using com.valtatia.ProofOfDelivery.ViewModels;


namespace com.valtatia.ProofOfDelivery.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryHardwareView : ContentPage
	{
		public DeliveryHardwareView ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// Re-checks all six entries, not only the sender, so fixing one field cannot allow
        /// continuing while another is still invalid.
        /// </summary>
        void DeliveryAmount_ValueChanged(object sender, CustomControls.NumericEntry.ValueChangedEventArgs e)
        {
            ((DeliveryHardwareViewModel)BindingContext).CanContinue =
                neDeliveredCartonCount.IsValid &&
                neDeliveredHookCount.IsValid &&
                neDeliveredTrayCount.IsValid &&
                neDeliveredOtherCount.IsValid &&
                neHooksGiven.IsValid &&
                neHooksReturned.IsValid;
        }
    }
}
