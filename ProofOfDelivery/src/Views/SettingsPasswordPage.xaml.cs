/*
 * Settings password gate: the accept handler locks input, checks the typed password, and either
 * replaces this page with the settings page or waits, clears the field and shakes the layout.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.valtatia.ProofOfDelivery.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPasswordPage : ContentPage
	{
		public SettingsPasswordPage()
		{
			InitializeComponent();
		}

		private async void butAccept_Clicked(object sender, EventArgs e)
		{
			try
			{
				// Locking both controls stops a second submit while the check, delay or animation
				// is still awaited.
				txtPassword.IsEnabled = false;
				butAccept.IsEnabled = false;

				// A null Text is checked as an empty string.
				if (Security.AuthenticateSettings(txtPassword.Text ?? String.Empty))
				{
					await Nav.Replace(new SettingsPage());
				}
				else
				{
					await Task.Delay(2000);

					txtPassword.Text = String.Empty;
					await gLayout.TranslateTo(-15, 0, 50);
					await gLayout.TranslateTo(15, 0, 50);
					await gLayout.TranslateTo(-10, 0, 50);
					await gLayout.TranslateTo(10, 0, 50);
					await gLayout.TranslateTo(-5, 0, 50);
					await gLayout.TranslateTo(5, 0, 50);
					// Snaps the layout back to zero after the shrinking shake steps.
					gLayout.TranslationX = 0;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// Runs after success, failure or any swallowed exception.
				txtPassword.IsEnabled = true;
				butAccept.IsEnabled = true;
			}
		}
	}
}
