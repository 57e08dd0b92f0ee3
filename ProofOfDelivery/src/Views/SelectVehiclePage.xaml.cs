/*
 * Shows the vehicle list while the page is visible. Tapping a vehicle stores it as the current
 * vehicle, enables vehicle switching in the menu and makes the main menu the new navigation root.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.valtatia.ProofOfDelivery.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectVehiclePage : ContentPage {
        
        public SelectVehiclePage() {
            this.InitializeComponent();
        }
        
        private void lvVehicles_ItemTapped(object sender, ItemTappedEventArgs e) {
            Models.Vehicle vehicle = e.Item as Models.Vehicle;

            // Clears the highlight right away, so no row stays selected.
            lvVehicles.SelectedItem = null;

            if (vehicle != null) {
                AppGlobals.SetVehicle (vehicle);
                Nav.MenuModel.CanSwitchVehicle = true;
                Nav.AsRoot (new MainMenuPage ());
            }
        }

        protected override void OnAppearing() {
            base.OnAppearing ();
            // Rebinding on each appearance pairs with the unbinding in OnDisappearing, so the list
            // shows the vehicles as they are each time the page returns.
            lvVehicles.ItemsSource = Database.PodDatabase.Vehicles;
        }

        protected override void OnDisappearing() {
            lvVehicles.SelectedItem = null;
            lvVehicles.ItemsSource = null;
            base.OnDisappearing ();
        }
    }
}
