/*
 * Tests of location permission and GPS handling, driven by changing Handset settings before
 * Driver.Launch so MainActivity starts under them. xUnit runs the constructor before each test and
 * Dispose after it. The constructor grants fine location, and Dispose restores the permission,
 * answers, GPS and API level that the other tests rely on. Location reads GpsManager.GetLocation
 * into a tuple so one Assert.Equal checks validity and both coordinates.
 */
using System;
using System.Linq;
using Android;
using Android.Content.PM;
using Android.OS;
using Android.Stub;
using Xamarin.Forms;
using Xunit;
using com.valtatia.ProofOfDelivery;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.DeviceSpecific;
using com.valtatia.ProofOfDelivery.Droid;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Views;

namespace ProofOfDelivery.Tests
{
    public class GpsTests : IDisposable
    {
        /// <summary>
        /// Granted before each test, so a test that wants no permission must clear it first.
        /// </summary>
        public GpsTests()
        {
            Handset.GrantedPermissions.Add(Manifest.Permission.AccessFineLocation);
        }

        /// <summary>
        /// The device as the other tests expect it: location allowed, the GPS provider on, API 28.
        /// </summary>
        public void Dispose()
        {
            Handset.GrantedPermissions.Add(Manifest.Permission.AccessFineLocation);
            Handset.ShowRationale = false;
            Handset.PermissionAnswer = Permission.Granted;
            Handset.GpsEnabled = true;
            Build.VERSION.SdkInt = BuildVersionCodes.P;
        }

        private static (bool, double, double) Location()
        {
            GpsCoords gcCoords = GpsManager.GetLocation();
            return (gcCoords.Valid, gcCoords.Latitude, gcCoords.Longitude);
        }

        [Fact]
        public void AFirstStartAsksForLocationAgainUntilGrantedThenOffersTheGpsSettings()
        {
            // A first start: nothing granted, a rationale to show, no automatic answer to the
            // request and GPS off.
            Handset.GrantedPermissions.Clear();
            Handset.ShowRationale = true;
            Handset.PermissionAnswer = null;
            Handset.GpsEnabled = false;

            Driver.Launch();

            // With a rationale due, the app shows a snackbar first and makes no request until its
            // action is pressed.
            Assert.Equal("Location is needed to record where deliveries and photos are made.", Handset.Snackbar.Text);
            Assert.Null(Handset.PendingPermissionRequest);
            Handset.PressSnackbarAction();
            Assert.Equal(new[] { Manifest.Permission.AccessFineLocation }, Handset.PendingPermissionRequest);
            // A denial brings the snackbar back and opens no GPS dialog.
            Handset.AnswerPermissionRequest(Permission.Denied);
            Driver.WaitFor(() => Handset.Snackbar != null);
            Assert.Null(Handset.Dialog);

            Handset.PressSnackbarAction();
            // Once granted with GPS off, the app offers to open the location source settings.
            Handset.AnswerPermissionRequest(Permission.Granted);
            Driver.WaitFor(() => Handset.Dialog != null);
            Assert.Equal("GPS is not enabled. Open GPS settings?", Handset.Dialog.Message);
            Handset.PressDialogButton(true);
            Assert.Equal("android.settings.LOCATION_SOURCE_SETTINGS", Handset.StartedActivities.Last().Action);

            Handset.GpsEnabled = true;
            Handset.ReportLocation(51.5, -0.25);
            Assert.Equal((true, 51.5, -0.25), Location());
        }

        [Fact]
        public void AnInterruptedRequestIsAskedAgainAndOneDeniedForGoodIsNotAndStartsNothing()
        {
            Handset.GrantedPermissions.Clear();
            Handset.PermissionAnswer = null;
            Handset.GpsEnabled = false;

            Driver.Launch();
            // An interrupted request must be made again.
            Handset.InterruptPermissionRequest();
            Driver.WaitFor(() => Handset.PendingPermissionRequest != null);
            Assert.Null(Handset.Dialog);

            // A denial with no rationale to show is taken as final: no snackbar and no dialog
            // follow.
            Handset.AnswerPermissionRequest(Permission.Denied);
            // The empty call returns only after the main thread has run queued work, so the checks
            // below see its result.
            Driver.OnMain(() => { });
            Assert.Null(Handset.PendingPermissionRequest);
            Assert.Null(Handset.Snackbar);
            Assert.Null(Handset.Dialog);
        }

        [Fact]
        public void WithLocationAlreadyAllowedPositioningStartsWithTheApp()
        {
            // Permission is already granted by the constructor, so no request should be made.
            Handset.PermissionAnswer = null;

            Driver.Launch();
            Handset.ReportLocation(48.25, 2.5);

            Assert.Null(Handset.PendingPermissionRequest);
            Assert.Equal((true, 48.25, 2.5), Location());
        }

        [Fact]
        public void OnApi24PositionsAndGnssStatusSetTheLocationAndLosingTheFixZeroesIt()
        {
            // The default API level is 28, which takes the GNSS status path.
            Driver.Launch();

            Handset.ReportLocation(10.5, 20.5);
            Assert.Equal((true, 10.5, 20.5), Location());
            // Losing the fix must reset both coordinates to 0.
            Handset.ReportSatellites(false, false);
            Assert.Equal((false, 0.0, 0.0), Location());
            Handset.ReportSatellites(false, true);
            Assert.True(GpsManager.GetLocation().Valid);
        }

        [Fact]
        public void OnApi23TheGpsStatusListenerSetsAndLosesTheFix()
        {
            // API 23 takes the older GPS status listener path.
            Build.VERSION.SdkInt = BuildVersionCodes.M;
            Driver.Launch();

            Handset.ReportSatellites(true, false);
            Assert.True(GpsManager.GetLocation().Valid);
            Handset.ReportSatellites(false);
            Assert.Equal((false, 0.0, 0.0), Location());
        }

        [Fact]
        public void PauseStopsLocationUpdatesAndResumeStartsThemAgain()
        {
            MainActivity maActivity = Driver.Launch();

            // While paused, reported positions must be ignored.
            Handset.Pause(maActivity);
            Handset.ReportLocation(1.5, 1.5);
            Assert.False(GpsManager.GetLocation().Valid);

            Handset.Resume(maActivity);
            Handset.ReportLocation(2.5, 3.5);
            Assert.Equal((true, 2.5, 3.5), Location());
        }

        [Fact]
        public void TheCurrentPositionIsWhatTheNextPhotoAndGpsEntryStore()
        {
            Driver.Launch();
            Driver.SignedIn();
            Handset.ReportLocation(52.25, 4.75);
            Driver.Tap("Photo");
            Driver.WaitForScreen<GeneralTakePhotoPage>();
            CameraTests.CameraSees(CameraTests.Png(new byte[4], 1, 1));
            Driver.Tap("Take Photo");
            Driver.WaitFor(() => PodDatabase.Photos.Count == 1);
            CameraTests.CameraSees(null);

            // The API key is set only while waiting for a GPS entry and cleared afterwards. An
            // interval of 1 makes the sample come quickly, within the 30 second wait.
            Config.ApiKey = "no-server";
            Config.GpsSampleInterval = 1;
            Driver.WaitFor(() => PodDatabase.GpsEntries.Count > 0, 30);
            Config.ApiKey = null;

            // The photo and the GPS entry must both store the position as decimals equal to the
            // reported doubles.
            Assert.Equal((52.25m, 4.75m), Driver.OnMain(() => (PodDatabase.Photos[0].Latitude, PodDatabase.Photos[0].Longitude)));
            Assert.Equal((52.25m, 4.75m), Driver.OnMain(() => (PodDatabase.GpsEntries[0].Latitude, PodDatabase.GpsEntries[0].Longitude)));
        }
    }
}
