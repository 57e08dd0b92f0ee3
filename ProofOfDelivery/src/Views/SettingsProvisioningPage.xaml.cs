/*
 * Shows whether the device holds API credentials and lets the user trade a provisioning key for
 * them. Populate fills the labels from Config; the constructor calls it, and the accept handler
 * calls it again after success. On accept, the key goes to PoDApi.ProvisionDevice, and the
 * returned credentials and name are stored in Config. GetDeviceConfig is then awaited, its
 * settings are copied into Config, and SyncManager.ResyncAll starts a resync. Failures only change
 * the status label.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.valtatia.ProofOfDelivery.Sync;

namespace com.valtatia.ProofOfDelivery.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsProvisioningPage : ContentPage
    {
        public SettingsProvisioningPage()
        {
            InitializeComponent();

            Populate();
        }

        private void Populate()
        {
            // Both the key and the password must be non-empty to count as provisioned. A stored
            // key without a password shows "(unknown)" instead of the key.
            if (!string.IsNullOrEmpty(Config.ApiKey) &&
                !string.IsNullOrEmpty(Config.ApiPassword))
            {
                lblDeviceStatus.Text = "Provisioned";
                lblDeviceID.Text = Config.ApiKey;
                lblDeviceName.Text = Config.DeviceName;
                lblCompanyName.Text = Config.CompanyName;
            }
            else
            {
                lblDeviceStatus.Text = "Not provisioned";
                lblDeviceID.Text = "(unknown)";
                lblDeviceName.Text = Config.DeviceName;
                lblCompanyName.Text = "(not set)";
            }
        }

        private void txtProvisioningKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The button is enabled only while the key box has text, so an empty key is never
            // sent.
            butAccept.IsEnabled = !string.IsNullOrEmpty(txtProvisioningKey.Text);
        }

        private async void butAccept_Clicked(object sender, EventArgs e)
        {
            // Disabled before the first await so a second tap cannot start another provisioning
            // while this one is pending.
            butAccept.IsEnabled = false;
            lblStatus.Text = "Please wait, provisioning device...";
            try
            {
                var dpdProvision = await PoDApi.ProvisionDevice(txtProvisioningKey.Text);
                if (dpdProvision != null)
                {
                    // The credentials are saved before GetDeviceConfig runs. If that call throws,
                    // Config keeps the new key and password, and the catch only reports the error.
                    Config.ApiKey = dpdProvision.ApiKey;
                    Config.ApiPassword = dpdProvision.ApiPassword;
                    Config.DeviceName = dpdProvision.DeviceName;
                    lblStatus.Text = "Provisioning accepted, apply device configuration...";
                    lblDeviceStatus.Text = "Apply Configuration";
                    lblDeviceID.Text = Config.ApiKey;
                    lblDeviceName.Text = Config.DeviceName;
                    var dpDevice = await PoDApi.GetDeviceConfig();
                    Config.DeviceName = dpDevice.DeviceName;
                    Config.CompanyName = dpDevice.CompanyName;
                    Config.GpsSampleInterval = dpDevice.GpsSampleInterval;
                    Config.GpsUploadInterval = dpDevice.GpsUploadInterval;
                    Config.ContractorMode = dpDevice.ContractorMode;

                    lblStatus.Text = "Provisioning successful";
                    // Clearing the key fires TextChanged, which disables the button; the finally
                    // block leaves it so.
                    txtProvisioningKey.Text = string.Empty;

                    // Refreshes the labels from the just-written Config, including the company
                    // name, which was not shown above.
                    Populate();

                    // Resync every item
                    SyncManager.ResyncAll();
                }
                else
                {
                    lblStatus.Text = "Error provisioning device: Server did not return a valid response.";
                }
            }
            catch (Exception ex)
            {
                lblStatus.Text = "Error provisioning device: " + ex.Message;
            }
            finally
            {
                // Re-enabled only while a key is entered, as TextChanged does.
                butAccept.IsEnabled = !string.IsNullOrEmpty(txtProvisioningKey.Text);
            }
        }
    }
}
