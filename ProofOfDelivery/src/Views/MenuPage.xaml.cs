/*
 * Builds the menu page, giving it a fresh view model and the title "Menu" before the compiled XAML
 * loads.
 */
namespace com.valtatia.ProofOfDelivery.Views
{
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Xaml;

    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MenuPage : global::Xamarin.Forms.ContentPage
    {

        public MenuPage()
        {
            // Assigned before InitializeComponent, so bindings declared in the XAML resolve
            // against this view model as soon as they are created.
            this.BindingContext = new ViewModels.MenuPageViewModel();
            Title = "Menu";
            InitializeComponent();
        }
    }
}
