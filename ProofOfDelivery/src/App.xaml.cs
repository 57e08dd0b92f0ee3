/*
 * Builds the first screen only after the XAML is loaded and the database, then sync, are
 * initialized, in that order, inside the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.Sync;
using com.valtatia.ProofOfDelivery.Views;

namespace com.valtatia.ProofOfDelivery
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            PodDatabase.Init();
            SyncManager.Init();

            MainPage = new Nav(new SignInSelectUserPage());
        }
    }
}
