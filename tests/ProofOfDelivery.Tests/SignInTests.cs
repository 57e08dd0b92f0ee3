/*
 * Covers the sign-in flow: listing employees from the database, password checks, choosing a
 * vehicle, the side menu's vehicle, settings, sync and log-out entries, and whether table edits
 * persist across a relaunch. Most tests start from Driver.Fresh, add rows, then go through the
 * user list to the password page with OpenPasswordPageFor. AppGlobals and Config are checked for
 * who is signed in and which vehicle is used.
 */
using System;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xunit;
using com.valtatia.ProofOfDelivery;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Views;

namespace ProofOfDelivery.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Bob's password is bob1, the text the tests type to sign him in.
        /// </summary>
        private static Employee Bob() => new Employee(2, "Bob", "bob1");

        private static void OpenPasswordPageFor(string strName)
        {
            SignInSelectUserPage ssupPage = Driver.WaitForScreen<SignInSelectUserPage>();
            Driver.TapItem(Driver.Named<ListView>("lvUsers"), o => ((Employee)o).Name == strName);
            Driver.WaitForScreen<SignInEnterPasswordPage>();
        }

        [Fact]
        public void StartShowsTheEmployeesHeldInTheDatabase()
        {
            Driver.Fresh();
            Driver.Add(PodDatabase.Employees, new Employee(1, "Ann", "ann1"), Bob());

            Driver.Launch();

            Driver.WaitForScreen<SignInSelectUserPage>();
            // The names are sorted before comparing, so the list's own order is not checked.
            Assert.Equal(new[] { "Ann", "Bob" }, Driver.OnMain(() => Driver.Named<ListView>("lvUsers").ItemsSource.Cast<Employee>().Select(e => e.Name).OrderBy(n => n).ToArray()));
        }

        [Fact]
        public void WrongPasswordWaitsClearsAndStaysTheRightOneOpensSelectVehicle()
        {
            Driver.Fresh();
            Driver.Add(PodDatabase.Employees, Bob());
            OpenPasswordPageFor("Bob");
            Entry txtPassword = Driver.Named<Entry>("txtPassword");

            Driver.Type(txtPassword, "wrong");
            // The time is taken just before the tap, so the assertion below can show that the
            // wrong password holds the page for at least two seconds before the field clears.
            DateTime dtTapped = DateTime.UtcNow;
            Driver.Tap("Log In");
            Driver.WaitFor(() => txtPassword.Text == string.Empty);

            Assert.True(DateTime.UtcNow - dtTapped >= TimeSpan.FromSeconds(2));
            Assert.IsType<SignInEnterPasswordPage>(Driver.Screen);
            Assert.Null(AppGlobals.Employee);

            // The field is disabled during that delay, so typing waits until it is enabled.
            Driver.WaitFor(() => txtPassword.IsEnabled);
            Driver.Type(txtPassword, "bob1");
            Driver.Tap("Log In");

            Driver.WaitForScreen<SelectVehiclePage>();
            Assert.Equal("Bob", AppGlobals.Employee.Name);
        }

        [Fact]
        public void AnEmployeeWithoutASaltSignsInWithAnyPassword()
        {
            Driver.Fresh();
            // With empty hash and salt bytes, Log In succeeds with nothing typed.
            Driver.Add(PodDatabase.Employees, new Employee { EmployeeID = 3, Name = "Cy", PasswordHash = new byte[0], PasswordSalt = new byte[0] });
            OpenPasswordPageFor("Cy");

            Driver.Tap("Log In");

            Driver.WaitForScreen<SelectVehiclePage>();
        }

        [Fact]
        public void ContractorModeWithAStoredVehicleGoesStraightToTheMainMenu()
        {
            Driver.Fresh();
            Driver.Add(PodDatabase.Employees, Bob());
            Driver.Add(PodDatabase.Vehicles, new Vehicle { VehicleID = 4, Name = "Van 4" });
            // With contractor mode on and a stored vehicle ID that matches a row, the vehicle page
            // is skipped and that vehicle is used.
            Config.ContractorMode = true;
            Config.VehicleID = 4;
            OpenPasswordPageFor("Bob");

            Driver.Type(Driver.Named<Entry>("txtPassword"), "bob1");
            Driver.Tap("Log In");

            Driver.WaitForScreen<MainMenuPage>();
            Assert.Equal(4, AppGlobals.Vehicle.VehicleID);
        }

        [Fact]
        public void PickingAVehicleOpensTheMainMenuAndEnablesSwitchVehicle()
        {
            Driver.Fresh();
            Driver.Add(PodDatabase.Employees, Bob());
            Driver.Add(PodDatabase.Vehicles, new Vehicle { VehicleID = 4, Name = "Van 4" }, new Vehicle { VehicleID = 5, Name = "Van 5" });
            OpenPasswordPageFor("Bob");
            Driver.Type(Driver.Named<Entry>("txtPassword"), "bob1");
            Driver.Tap("Log In");
            Driver.WaitForScreen<SelectVehiclePage>();
            // Switch Vehicle is unavailable until a vehicle has been picked.
            Assert.False(Nav.MenuModel.SwitchVehicleCommand.CanExecute(null));

            Driver.TapItem(Driver.Named<ListView>("lvVehicles"), o => ((Vehicle)o).Name == "Van 5");

            Driver.WaitForScreen<MainMenuPage>();
            Assert.Equal(5, AppGlobals.Vehicle.VehicleID);
            // The choice is also saved to Config.VehicleID.
            Assert.Equal(5, Config.VehicleID);
            Assert.True(Nav.MenuModel.SwitchVehicleCommand.CanExecute(null));
        }

        [Fact]
        public void TheMenuSwitchesVehicleOpensSettingsForcesASyncAndLogsOut()
        {
            Driver.SignedIn();
            // CanSwitchVehicle is set directly, so the menu entry can be used without going
            // through vehicle selection first.
            Driver.OnMain(() => Nav.MenuModel.CanSwitchVehicle = true);

            Driver.TapMenu("Switch Vehicle");
            Driver.WaitForScreen<SelectVehiclePage>();

            Driver.TapMenu("Settings");
            Driver.WaitForScreen<SettingsPasswordPage>();

            // A date far in the past lets the wait below detect that Force Sync wrote a newer one.
            Config.DeltaSyncLastDate = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            Driver.TapMenu("Force Sync");
            Driver.WaitFor(() => Config.DeltaSyncLastDate.Year > 2000);

            Driver.TapMenu("Log Out");
            Driver.WaitForScreen<SignInSelectUserPage>();
            // Logging out turns Switch Vehicle off again.
            Assert.False(Nav.MenuModel.SwitchVehicleCommand.CanExecute(null));
        }

        [Fact]
        public void MainMenuLogOutReturnsToSignInWithEmployeeAndVehicleCleared()
        {
            Driver.SignedIn();
            Driver.WaitForScreen<MainMenuPage>();

            Driver.Tap("Log Out");

            Driver.WaitForScreen<SignInSelectUserPage>();
            Assert.Null(AppGlobals.Employee);
            Assert.Null(AppGlobals.Vehicle);
        }

        [Fact]
        public void RowsAddedChangedAndRemovedThroughTableAreSoAfterARestart()
        {
            Driver.Fresh();
            Driver.Add(PodDatabase.Vehicles, new Vehicle { VehicleID = 1, Name = "Van 1" }, new Vehicle { VehicleID = 2, Name = "Van 2" });
            Driver.OnMain(() =>
            {
                // The edits go through the table: a rename kept with Save and vehicle 2 removed by
                // ID. The relaunch shows that both persisted.
                PodDatabase.Vehicles[0].Name = "Van One";
                PodDatabase.Vehicles.Save();
                PodDatabase.Vehicles.RemoveAll(new[] { 2 });
            });

            Driver.Launch();

            Assert.Equal(new[] { "1 Van One" }, Driver.OnMain(() => PodDatabase.Vehicles.Select(v => v.VehicleID + " " + v.Name).ToArray()));
        }
    }
}
