using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;

namespace com.valtatia.ProofOfDelivery.Droid
{
    [Activity(Label = "Proof Of Delivery", Icon = "@mipmap/icon", 
        Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Set in OnCreate; PermCheck.HasPermissions reads it, so it must not be called before
        /// then.
        /// </summary>
        public static Activity Instance { get; private set; } = null;

        protected override void OnCreate(Bundle bundle)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // ~~~ Must be before base.OnCreate ~~~
            global::Xamarin.Forms.Forms.Init(this, bundle);

            base.OnCreate(bundle);

            Instance = this;

            // The settings prompt is shown before the shared screens load.
            GpsManager.EnsureGpsEnabled(this);
            
            LoadApplication(new App());
        }

        /// <summary>
        /// Updates stop while in the background and restart in OnResume.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            GpsManager.Stop();
        }

        protected override void OnResume()
        {
            base.OnResume();

            GpsManager.Start();
        }
    }
}
