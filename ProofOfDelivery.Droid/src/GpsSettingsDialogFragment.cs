/*
 * Asks the user whether to open the system location settings and, on Yes, starts that settings
 * screen from the activity it holds.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace com.valtatia.ProofOfDelivery.Droid
{
    internal class GpsSettingsDialogFragment : DialogFragment
    {
        private Activity m_aActivity;

        /// <summary>
        /// Used by Android to restore the dialog; it then takes the fragment's activity.
        /// </summary>
        public GpsSettingsDialogFragment() { ; }

        public GpsSettingsDialogFragment(Activity aActivity)
        {
            m_aActivity = aActivity;
        }

        public override Dialog OnCreateDialog(Bundle bInstanceState)
        {
            // After Android recreates the fragment through the empty constructor the field is
            // null, and the hosting activity is used.
            m_aActivity = m_aActivity ?? Activity;
            AlertDialog.Builder adbBuilder = new AlertDialog.Builder(m_aActivity);

            adbBuilder.SetMessage("GPS is not enabled. Open GPS settings?")
                .SetPositiveButton("Yes", YesClicked)
                .SetNegativeButton("No", NoClicked);

            return adbBuilder.Create();
        }

        private void YesClicked(object sender, DialogClickEventArgs e)
        {
            Intent iStart = new Intent("android.settings.LOCATION_SOURCE_SETTINGS");

            m_aActivity.StartActivity(iStart);
        }

        /// <summary>
        /// No does nothing more; the alert dialog closes on its own.
        /// </summary>
        private void NoClicked(object sender, DialogClickEventArgs e) { ; }
    }
}
