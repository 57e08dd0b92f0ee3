// Stand-in for the smaller parts of Android the head names: Manifest, Resource, Android.Runtime,
// Android.Views, Android.Net, Android.Provider, Android.Telephony and the support libraries'
// ActivityCompat, ContextCompat, FileProvider and Snackbar.
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Stub;
using Android.Views;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Content = 16908290;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View FindViewById(int intId)
        {
            return new View();
        }
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new View();
    }
}

namespace Android.Net
{
    /// <summary>
    /// A content URI; here it keeps the path of the file it shares.
    /// </summary>
    public class Uri : Java.Lang.Object
    {
        public string Path { get; }

        internal Uri(string strPath)
        {
            Path = strPath;
        }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Telephony
{
    /// <summary>
    /// Named by the Android head only in a using directive.
    /// </summary>
    public class TelephonyManager : Java.Lang.Object
    {
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static bool ShouldShowRequestPermissionRationale(Activity aActivity, string strPermission)
        {
            return Handset.ShowRationale;
        }

        /// <summary>
        /// The system asks the user; the answer reaches the activity on the main thread.
        /// </summary>
        public static void RequestPermissions(Activity aActivity, string[] astrPermissions, int intRequestCode)
        {
            Console.WriteLine("Permission request: " + string.Join(", ", astrPermissions));
            Handset.RequestPermissions(aActivity, astrPermissions, intRequestCode);
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context cContext, string strPermission)
        {
            return Handset.GrantedPermissions.Contains(strPermission) ? Permission.Granted : Permission.Denied;
        }
    }

    public class FileProvider : Java.Lang.Object
    {
        public static Net.Uri GetUriForFile(Context cContext, string strAuthority, Java.IO.File fFile)
        {
            return new Net.Uri(fFile.AbsolutePath);
        }
    }
}

namespace Android.Support.Design.Widget
{
    /// <summary>
    /// A message at the foot of the screen with one action; Handset.PressSnackbarAction presses it.
    /// </summary>
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;

        public string Text { get; }
        public string ActionText { get; private set; }
        internal Action<View> OnAction;

        private Snackbar(string strText)
        {
            Text = strText;
        }

        public static Snackbar Make(View vView, string strText, int intDuration)
        {
            return new Snackbar(strText);
        }

        public Snackbar SetAction(string strText, Action<View> aAction)
        {
            ActionText = strText;
            OnAction = aAction;
            return this;
        }

        public void Show()
        {
            Handset.Snackbar = this;
            Console.WriteLine("Snackbar: " + Text + " [" + ActionText + "]");
        }
    }
}
