/*
 * Checks the chosen employee's password and, on success, logs them in and replaces the navigation
 * root. In contractor mode it goes straight to the main menu if the configured vehicle is in the
 * local vehicle list; otherwise it opens vehicle selection. The Employee property must be set
 * before accept is tapped. A wrong password waits two seconds, clears the field and shakes the
 * layout.
 */
using Xamarin.Forms;

namespace com.valtatia.ProofOfDelivery.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SignInEnterPasswordPage : global::Xamarin.Forms.ContentPage {
        
        public com.valtatia.ProofOfDelivery.Models.Employee Employee { get; set; }
        
        public SignInEnterPasswordPage() {
            this.InitializeComponent();
        }

        private async void butAccept_Clicked(object sender, System.EventArgs e) {

            try {
                // Both inputs stay disabled until the finally block re-enables them, so no second
                // check can start while one is running.
                this.txtPassword.IsEnabled = false;
                this.butAccept.IsEnabled = false;
				if (this.Employee != null) {
					// An empty salt is treated as having no password, so login goes ahead without
					// checking the entered text.
					if (this.Employee.PasswordSalt.Length == 0) {
						this.DoLogin();
						return;
					}
					if (Security.AuthenticatePassword(
                        this.txtPassword.Text ?? string.Empty,
						this.Employee.PasswordHash,
						this.Employee.PasswordSalt
					)) {
						this.DoLogin();
						return;
					}
					await System.Threading.Tasks.Task.Delay(2000);
					this.txtPassword.Text = string.Empty;
					// Shakes with shrinking amplitude (15, 10, then 5 units each way) at 50 ms per
					// step, then snaps back to zero.
					await this.gLayout.TranslateTo(-15, 0, 50);
					await this.gLayout.TranslateTo(15, 0, 50);
					await this.gLayout.TranslateTo(-10, 0, 50);
					await this.gLayout.TranslateTo(10, 0, 50);
					await this.gLayout.TranslateTo(-5, 0, 50);
					await this.gLayout.TranslateTo(5, 0, 50);
					this.gLayout.TranslationX = 0;
				}
                return;
            }
            catch (System.Exception ex) {
                // Errors show in the page title rather than escaping the async void handler.
                this.Title = ex.Message;
                return;
            }
            finally {
                this.txtPassword.IsEnabled = true;
                this.butAccept.IsEnabled = true;
            }
        }

        private void DoLogin() {
            AppGlobals.LogIn(this.Employee);
            if (Config.ContractorMode) {
                int vID = Config.VehicleID;
                com.valtatia.ProofOfDelivery.Models.Vehicle vOut = null;
                // Linear search for the first vehicle whose ID matches the configured one; with no
                // match the user picks a vehicle instead.
                foreach (var v in com.valtatia.ProofOfDelivery.Database.PodDatabase.Vehicles) {
                    if (v.VehicleID == vID) {
                        vOut = v;
                        break;
                    }
                }
                if (vOut != null) {
                    AppGlobals.SetVehicle(vOut);
                    Nav.AsRoot(new MainMenuPage());
                    return;
                }
                Nav.AsRoot(new SelectVehiclePage());
            }
            else Nav.AsRoot(new SelectVehiclePage());
        }
    }
}
