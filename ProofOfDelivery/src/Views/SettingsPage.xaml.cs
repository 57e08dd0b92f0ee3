/*
 * Lets the user open provisioning or set a settings password. The set button is enabled only while
 * both password fields are non-empty and identical, and saving returns to the previous page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.valtatia.ProofOfDelivery.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage {
        
        public SettingsPage() {
            this.InitializeComponent();
        }

        async void butProvision_Clicked(object sender, EventArgs e) {
            await Nav.Push(new SettingsProvisioningPage());
        }
        

        void txtPassword_TextChanged(object sender, TextChangedEventArgs e) {
            // The comparison is ordinal and case-sensitive, so "abc" and "ABC" keep the button
            // disabled.
            butSetPassword.IsEnabled =
                (!string.IsNullOrEmpty(txtPassword1.Text)) && (!string.IsNullOrEmpty(txtPassword2.Text)) && (txtPassword1.Text.Equals(txtPassword2.Text));
        }

        async void butSetPassword_Clicked(object sender, EventArgs e) {
            Security.SetSettingsPassword(txtPassword1.Text);
            await Nav.Back();
        }
    }
}
