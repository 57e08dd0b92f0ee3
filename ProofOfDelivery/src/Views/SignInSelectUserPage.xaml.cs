/*
 * Lists employees from the local database for sign-in, pushes the password page for the tapped
 * employee and shows the current sync stage. The sync event subscription lasts only from
 * OnAppearing to OnDisappearing, and the list source is cleared when the page disappears.
 */
namespace com.valtatia.ProofOfDelivery.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SignInSelectUserPage : global::Xamarin.Forms.ContentPage {
        
        public SignInSelectUserPage() {
            this.InitializeComponent();
        }

        void SyncManager_SyncStageChanged(com.valtatia.ProofOfDelivery.Sync.SyncManager.SyncStage ssStage) {
            // The label update goes through the main thread because the stage event may be raised
            // from another thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                this.lblSyncStatus.Text = com.valtatia.ProofOfDelivery.Sync.SyncManager.StageNameFromEnum(ssStage);
            });
        }

        async void lvUsers_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e) {
            var emp = e.Item as com.valtatia.ProofOfDelivery.Models.Employee;
            // Clearing the selection lets the same employee be tapped again after returning to
            // this page.
            this.lvUsers.SelectedItem = null;
            if (emp != null) {
                await Nav.Push(new SignInEnterPasswordPage() {
                    Employee = emp
                });
            }
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            this.lvUsers.ItemsSource = com.valtatia.ProofOfDelivery.Database.PodDatabase.Employees;
            com.valtatia.ProofOfDelivery.Sync.SyncManager.SyncStageChanged += this.SyncManager_SyncStageChanged;
            // Shows the current stage at once instead of waiting for the next change event.
            this.SyncManager_SyncStageChanged(com.valtatia.ProofOfDelivery.Sync.SyncManager.CurrentStage);
        }

        protected override void OnDisappearing() {
            com.valtatia.ProofOfDelivery.Sync.SyncManager.SyncStageChanged -= this.SyncManager_SyncStageChanged;
            this.lvUsers.SelectedItem = null;
            this.lvUsers.ItemsSource = null;
            base.OnDisappearing();
        }
    }
}
