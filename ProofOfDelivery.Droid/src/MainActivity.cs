/*
 * Hosts the Xamarin.Forms app and wires its Android-side services: location permission and GPS
 * startup in OnCreate, GPS stop and start with the activity's pause and resume, permission results
 * passed on to PermCheck, and photo capture through the camera app. Instance is set once the
 * activity is created and is read by PermCheck and CapturePhoto. A photo request and its result
 * meet through the static file and task fields, and each new capture replaces those of the one
 * before.
 */
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;

namespace com.valtatia.ProofOfDelivery.Droid
{
    /// <summary>
    /// Listing ScreenSize and Orientation keeps Android from recreating the activity on rotation,
    /// so OnCreate, with GPS Init and receiver registration, does not run again.
    /// </summary>
    [Activity(Label = "Proof Of Delivery", Icon = "@mipmap/icon", 
        Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public static Activity Instance { get; private set; } = null;

        /// <summary>
        /// Request code that OnActivityResult matches to tell a capture result from others.
        /// </summary>
        private const int REQUEST_IMAGE_CAPTURE = 1;
        private static TaskCompletionSource<byte[]> ms_tcsCapture;
        private static Java.IO.File ms_fCapture;

        protected override void OnCreate(Bundle bundle)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // ~~~ Must be before base.OnCreate ~~~
            global::Xamarin.Forms.Forms.Init(this, bundle);

            base.OnCreate(bundle);

            // Must precede the permission check, as PermCheck.HasPermissions reads Instance.
            Instance = this;

            // Positioning starts once location may be used; without it the user is asked first.
            if (PermCheck.HasPermissions(Manifest.Permission.AccessFineLocation))
            {
                GpsManager.Init(this);
            }
            else
            {
                // Once permission is granted the callback runs Init and then checks GPS settings,
                // since the EnsureGpsEnabled call below runs before Init and shows nothing.
                PermCheck.RequestPermissions(new[] { Manifest.Permission.AccessFineLocation },
                    "Location is needed to record where deliveries and photos are made.", aActivity =>
                    {
                        GpsManager.Init(aActivity);
                        GpsManager.EnsureGpsEnabled(aActivity);
                    });
                // No completion action is passed; only the group's success action above matters
                // here.
                PermCheck.PerformRequests(this, null);
            }

            RegisterReceiver(new ScannerReceiver(), new IntentFilter(ScannerReceiver.ACTION_SCAN));

            // Shows the settings dialog only when Init has already run and the GPS provider is
            // off.
            GpsManager.EnsureGpsEnabled(this);
            
            LoadApplication(new App());
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Updates run only while the activity is in the foreground.
            GpsManager.Stop();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // A Start before Init is kept by GpsManager and carried out when Init runs.
            GpsManager.Start();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            PermCheck.OnRequestPermissionsResult(this, requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Asks the camera app for a full-size picture, written to a file in the cache that a
        /// FileProvider shares with it. The task gives the JPEG's bytes, or null when cancelled.
        /// </summary>
        public static Task<byte[]> CapturePhoto()
        {
            // The same file name is reused, so each capture overwrites the last one.
            ms_fCapture = new Java.IO.File(Instance.CacheDir, "capture.jpg");
            ms_tcsCapture = new TaskCompletionSource<byte[]>();

            Intent iCapture = new Intent(MediaStore.ActionImageCapture);
            // The authority must match a FileProvider declared for this package, or GetUriForFile
            // throws.
            iCapture.PutExtra(MediaStore.ExtraOutput, FileProvider.GetUriForFile(Instance, Instance.PackageName + ".fileprovider", ms_fCapture));
            // Lets the camera app write the picture through the content URI.
            iCapture.AddFlags(ActivityFlags.GrantWriteUriPermission);
            Instance.StartActivityForResult(iCapture, REQUEST_IMAGE_CAPTURE);

            return ms_tcsCapture.Task;
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == REQUEST_IMAGE_CAPTURE)
            {
                // Any result other than Ok, such as a cancel, completes the task with null;
                // TrySetResult ignores a task that is already completed.
                ms_tcsCapture.TrySetResult(resultCode == Result.Ok ? System.IO.File.ReadAllBytes(ms_fCapture.AbsolutePath) : null);
            }
        }
    }
}
