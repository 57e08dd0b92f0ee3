/*
 * Backs a Xamarin.Forms page whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.valtatia.ProofOfDelivery.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryPaymentView : ContentPage
    {
        public DeliveryPaymentView()
        {
            // Builds the controls declared in the XAML.
            InitializeComponent();
        }
    }
}
