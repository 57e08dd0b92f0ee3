// Stand-in for Android.App: the activity and its lifecycle, the camera app's answer to an
// image-capture request, and dialogs.
using System;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Stub;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public static class Application
    {
        public static Context Context { get; } = new Context();
    }

    public class Activity : Context
    {
        public Activity()
        {
            FragmentManager = new FragmentManager { Activity = this };
        }

        public FragmentManager FragmentManager { get; }

        public Views.Window Window { get; } = new Views.Window();

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>
        /// Android launches the activity; this stub only records the intent and prints its action.
        /// </summary>
        public void StartActivity(Intent iIntent)
        {
            Handset.StartedActivities.Add(iIntent);
            Console.WriteLine("Activity started: " + iIntent.Action);
        }

        /// <summary>
        /// The camera app answers an image-capture request: it writes the image named by
        /// POD_CAMERA_IMAGE to the requested output and returns Ok, or returns Canceled when none
        /// is set. Other requests are only recorded.
        /// </summary>
        public void StartActivityForResult(Intent iIntent, int intRequestCode)
        {
            if (iIntent.Action != Provider.MediaStore.ActionImageCapture)
            {
                StartActivity(iIntent);
                return;
            }

            // Android passes this intent to a camera app; this stub copies the file named by
            // POD_CAMERA_IMAGE to the output path itself and posts OnActivityResult, always with
            // null data.
            string strImage = System.Environment.GetEnvironmentVariable("POD_CAMERA_IMAGE");
            Looper.MainLooper.Post(() =>
            {
                if (string.IsNullOrEmpty(strImage))
                {
                    OnActivityResult(intRequestCode, Result.Canceled, null);
                }
                else
                {
                    File.Copy(strImage, iIntent.GetUriExtra(Provider.MediaStore.ExtraOutput).Path, true);
                    OnActivityResult(intRequestCode, Result.Ok, null);
                }
            });
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal Activity Activity { get; set; }
    }

    public class Dialog : Java.Lang.Object
    {
    }

    /// <summary>
    /// A dialog with a message and two buttons; Handset.PressDialogButton presses one.
    /// </summary>
    public class AlertDialog : Dialog
    {
        public string Message { get; private set; }
        public string PositiveText { get; private set; }
        public string NegativeText { get; private set; }
        internal EventHandler<DialogClickEventArgs> OnPositive;
        internal EventHandler<DialogClickEventArgs> OnNegative;

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog m_adDialog = new AlertDialog();

            public Builder(Context cContext)
            {
            }

            public Builder SetMessage(string strMessage)
            {
                m_adDialog.Message = strMessage;
                return this;
            }

            public Builder SetPositiveButton(string strText, EventHandler<DialogClickEventArgs> ehHandler)
            {
                m_adDialog.PositiveText = strText;
                m_adDialog.OnPositive = ehHandler;
                return this;
            }

            public Builder SetNegativeButton(string strText, EventHandler<DialogClickEventArgs> ehHandler)
            {
                m_adDialog.NegativeText = strText;
                m_adDialog.OnNegative = ehHandler;
                return this;
            }

            public AlertDialog Create()
            {
                return m_adDialog;
            }
        }
    }

    public class DialogFragment : Java.Lang.Object
    {
        /// <summary>
        /// The activity the fragment is shown in.
        /// </summary>
        public Activity Activity { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog();
        }

        /// <summary>
        /// Shows the dialog the fragment creates.
        /// </summary>
        public void Show(FragmentManager fmManager, string strTag)
        {
            Activity = fmManager.Activity;
            // Android creates and shows the dialog later through a fragment transaction; this stub
            // calls OnCreateDialog at once with a null bundle and keeps only an AlertDialog.
            Handset.Dialog = OnCreateDialog(null) as AlertDialog;
            Console.WriteLine("Dialog: " + Handset.Dialog?.Message + " [" + Handset.Dialog?.PositiveText + "] [" + Handset.Dialog?.NegativeText + "]");
        }
    }
}
