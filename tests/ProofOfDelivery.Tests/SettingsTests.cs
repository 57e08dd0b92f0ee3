/*
 * Exercises the settings password gate and device provisioning. EnterSettingsPassword types on the
 * password page and taps Authenticate. OpenProvisioning calls it with an empty password to reach
 * the provisioning page, so it only gets through while no password is stored, as after
 * Driver.Fresh. The provisioning tests run against a started TestServer and read results from
 * named labels and Config.
 */
using System;
using Xamarin.Forms;
using Xunit;
using com.valtatia.ProofOfDelivery;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.Views;

namespace ProofOfDelivery.Tests
{
    public class SettingsTests
    {
        private static void EnterSettingsPassword(string strPassword)
        {
            Driver.WaitForScreen<SettingsPasswordPage>();
            Driver.Type(Driver.Named<Entry>("txtPassword"), strPassword);
            Driver.Tap("Authenticate");
        }

        private static void OpenProvisioning()
        {
            Driver.TapMenu("Settings");
            EnterSettingsPassword("");
            Driver.WaitForScreen<SettingsPage>();
            Driver.Tap("Provision Device...");
            Driver.WaitForScreen<SettingsProvisioningPage>();
        }

        private static string Text(string strLabel) => Driver.OnMain(() => Driver.Named<Label>(strLabel).Text);

        [Fact]
        public void WithNoSettingsPasswordStoredAnyEntryOpensSettings()
        {
            // Fresh leaves no settings password stored, so the text typed here does not matter.
            Driver.Fresh();

            Driver.TapMenu("Settings");
            EnterSettingsPassword("anything");

            Driver.WaitForScreen<SettingsPage>();
        }

        [Fact]
        public void SetPasswordNeedsTwoEqualEntriesAndThenGuardsSettings()
        {
            Driver.Fresh();
            Driver.TapMenu("Settings");
            EnterSettingsPassword("");
            Driver.WaitForScreen<SettingsPage>();
            Button butSet = Driver.ButtonWithText("Set Password");

            Driver.Type(Driver.Named<Entry>("txtPassword1"), "depot");
            // Set Password stays disabled with one entry filled, and with two entries that differ
            // only by case.
            Assert.False(butSet.IsEnabled);
            Driver.Type(Driver.Named<Entry>("txtPassword2"), "Depot");
            Assert.False(butSet.IsEnabled);
            Driver.Type(Driver.Named<Entry>("txtPassword2"), "depot");
            Driver.Tap(butSet);
            // Setting the password leaves settings and returns to the user selection page.
            Driver.WaitForScreen<SignInSelectUserPage>();

            Driver.TapMenu("Settings");
            EnterSettingsPassword("wrong");
            // A wrong password clears the field and leaves the page open; the field is then
            // disabled for a while, so the next entry waits for it to be enabled again.
            Driver.WaitFor(() => Driver.Named<Entry>("txtPassword").Text == string.Empty);
            Assert.IsType<SettingsPasswordPage>(Driver.Screen);

            Driver.WaitFor(() => Driver.Named<Entry>("txtPassword").IsEnabled);
            EnterSettingsPassword("depot");
            Driver.WaitForScreen<SettingsPage>();
            // Nav.Back from settings lands on user selection, not on the password page.
            Driver.OnMain(() => Nav.Back());
            Driver.WaitForScreen<SignInSelectUserPage>();
        }

        [Fact]
        public void ProvisioningWithTheSampleKeyStoresTheDeviceAndResyncs()
        {
            using TestServer tsServer = new TestServer().Start();
            Driver.Fresh();
            OpenProvisioning();
            Assert.Equal("Not provisioned", Text("lblDeviceStatus"));

            // The key must be one the TestServer accepts; its device record supplies the API key
            // and password checked below.
            Driver.Type(Driver.Named<Entry>("txtProvisioningKey"), "SAMPLE-KEY-1");
            Driver.Tap(Driver.Named<Button>("butAccept"));

            Driver.WaitFor(() => Text("lblStatus") == "Provisioning successful");
            Assert.Equal("Provisioned", Text("lblDeviceStatus"));
            Assert.Equal((string)tsServer.Device["ApiKey"], Text("lblDeviceID"));
            Assert.Equal("Van Tablet 1", Text("lblDeviceName"));
            Assert.Equal("Greenleaf Produce Supply", Text("lblCompanyName"));
            Assert.Equal((string)tsServer.Device["ApiPassword"], Config.ApiPassword);
            // Provisioning also sets the GPS intervals and contractor mode in Config, here to 30,
            // 120 and false.
            Assert.Equal((30, 120, false), (Config.GpsSampleInterval, Config.GpsUploadInterval, Config.ContractorMode));
            // A sync follows provisioning and fills the employees and deliveries from the server.
            Driver.WaitFor(() => PodDatabase.Employees.Count == 2 && PodDatabase.PendingDeliveries.Count == 6);
        }

        [Fact]
        public void AWrongKeyShowsTheServersErrorAndStoresNothing()
        {
            using TestServer tsServer = new TestServer().Start();
            Driver.Fresh();
            OpenProvisioning();

            Driver.Type(Driver.Named<Entry>("txtProvisioningKey"), "NOT-A-KEY");
            Driver.Tap(Driver.Named<Button>("butAccept"));

            // Waits until the status leaves its in-progress text, then checks that it carries the
            // server's error.
            Driver.WaitFor(() => Text("lblStatus") != "Please wait, provisioning device...");
            Assert.Equal("Error provisioning device: Unknown provisioning key", Text("lblStatus"));
            Assert.Null(Config.ApiKey);
            Assert.Null(Config.ApiPassword);
            Assert.Equal("Not provisioned", Text("lblDeviceStatus"));
        }
    }
}
