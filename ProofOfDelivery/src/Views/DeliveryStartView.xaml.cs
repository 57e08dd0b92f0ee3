/*
 * Xamarin.Forms page whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.valtatia.ProofOfDelivery.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryStartView : ContentPage
    {
        public DeliveryStartView ()
        {
            // Builds the controls declared in XAML; they don't exist before this call.
            InitializeComponent ();
        }
    }
}
