/*
 * Backs a Xamarin.Forms page whose content is defined in its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.valtatia.ProofOfDelivery.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VehicleLoadingView : ContentPage
	{
		public VehicleLoadingView ()
		{
			// Builds the XAML-declared controls, which are unset until this runs.
			InitializeComponent ();
		}
	}
}
