// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init
// installs the platform services on the main thread, and LoadApplication shows the app's pages
// as Android's renderers do, sending Appearing and Disappearing to the page on screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.Stub;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(global::Android.Content.Context cActivity, Bundle bBundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResourcesProvider>();
        }
    }

    internal class AndroidSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// Animations are off, as with the system's animator scale at 0: they end at once.
    /// </summary>
    internal class AndroidTicker : Ticker
    {
        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
        }

        protected override void DisableTimer()
        {
        }
    }

    internal class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light, whereas Xamarin.Forms on Android follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action aAction)
        {
            Looper.MainLooper.Post(aAction);
        }

        public Ticker CreateTicker()
        {
            return new AndroidTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string strInput)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(strInput)));
        }

        public string GetMD5Hash(string strInput)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(strInput)));
        }

        public double GetNamedSize(NamedSize nsSize, Type typTarget, bool blnUseOldSizes)
        {
            switch (nsSize)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        public Color GetNamedColor(string strName)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uUri, CancellationToken ctToken)
        {
            return await new HttpClient().GetStreamAsync(uUri, ctToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // Throws, whereas Xamarin.Forms on Android returns the app's isolated storage.
            throw new NotSupportedException();
        }

        public void OpenUriAction(Uri uUri)
        {
            // Only writes the URI to the console, whereas Xamarin.Forms on Android starts a view
            // activity for it.
            Console.WriteLine("Open: " + uUri);
        }

        public void StartTimer(TimeSpan tsInterval, Func<bool> fnCallback)
        {
            Timer tTimer = null;
            tTimer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                if (!fnCallback())
                    tTimer.Dispose();
            }), null, tsInterval, tsInterval);
        }

        public void QuitApplication()
        {
        }

        public SizeRequest GetNativeSize(VisualElement veView, double dblWidthConstraint, double dblHeightConstraint)
        {
            // Always a zero size, whereas Xamarin.Forms on Android measures the element's native
            // view within the constraints.
            return new SizeRequest(Size.Zero);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private readonly HashSet<BindableObject> m_hsWatched = new HashSet<BindableObject>();
        private Application m_aApplication;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application aApplication)
        {
            Application.Current = aApplication;
            m_aApplication = aApplication;
            ShowCurrentPage();
        }

        /// <summary>
        /// Follows MainPage, a flyout page's detail and a navigation stack's current page to the
        /// page on screen. When it changes, the old one disappears and the new one appears.
        /// </summary>
        private void ShowCurrentPage()
        {
            Page pPage = m_aApplication.MainPage;
            Watch(m_aApplication);

            while (pPage is FlyoutPage || pPage is NavigationPage)
            {
                Watch(pPage);
                pPage = pPage is FlyoutPage fpFlyout ? fpFlyout.Detail : ((NavigationPage)pPage).CurrentPage;
            }

            if (pPage != Handset.Screen)
            {
                Handset.Screen?.SendDisappearing();
                Handset.Screen = pPage;
                Console.WriteLine("Screen: " + pPage?.Title);
                pPage?.SendAppearing();
            }
        }

        private void Watch(BindableObject boContainer)
        {
            if (m_hsWatched.Add(boContainer))
            {
                boContainer.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "MainPage" || e.PropertyName == "Detail" || e.PropertyName == "CurrentPage")
                        ShowCurrentPage();
                };
            }
        }
    }
}
