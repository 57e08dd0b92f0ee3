/*
 * Code-behind for the delivery list. Tapping a row clears the list's selection and, when the row
 * is a PendingDelivery, starts that delivery through the page's DeliveryListViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.ViewModels;

namespace com.valtatia.ProofOfDelivery.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryListView : ContentPage
    {
        public DeliveryListView()
        {
            InitializeComponent();
        }

        async void lvDeliveries_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Cleared before navigating so no row stays highlighted and the same row can be tapped
            // again later.
            lvDeliveries.SelectedItem = null;

            if (e.Item is PendingDelivery pdDelivery)
            {
                await ((DeliveryListViewModel)BindingContext).StartDelivery(pdDelivery);
            }
        }
    }
}
