/*
 * Tests of photo capture, camera barcode scanning and hardware scans, each starting from
 * Driver.SignedIn or Driver.Fresh. CameraSees sets an environment variable naming the image file
 * for the next capture. Png writes RGBA pixels to a fresh temporary PNG, and BarcodeImage renders
 * a CODE_128 barcode into such a file. Results arrive off the test thread, so every check waits
 * with Driver.WaitFor or reads through Driver.OnMain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Stub;
using StbImageWriteSharp;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Common;
using com.valtatia.ProofOfDelivery;
using com.valtatia.ProofOfDelivery.CustomControls;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.DeviceSpecific;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Sync;
using com.valtatia.ProofOfDelivery.Views;

namespace ProofOfDelivery.Tests
{
    public class CameraTests
    {
        /// <summary>
        /// The camera app answers the next capture with this image, or cancels it for null.
        /// </summary>
        internal static void CameraSees(string strImageFile) => Environment.SetEnvironmentVariable("POD_CAMERA_IMAGE", strImageFile);

        /// <summary>
        /// abytRgba must hold four bytes per pixel, so 16 by 16 needs 16 * 16 * 4 = 1024 bytes. The
        /// GUID in "N" format is 32 hex digits, which gives each call its own file name.
        /// </summary>
        internal static string Png(byte[] abytRgba, int intWidth, int intHeight)
        {
            string strFile = Path.Combine(Path.GetTempPath(), "pod-camera-" + Guid.NewGuid().ToString("N") + ".png");
            using (FileStream fsFile = File.Create(strFile))
                new ImageWriter().WritePng(abytRgba, intWidth, intHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, fsFile);
            return strFile;
        }

        internal static string BarcodeImage(string strBarcode)
        {
            // The barcode fills a 400 by 120 image with a 20 pixel margin, and its pixel array
            // goes straight to Png as four bytes per pixel.
            var pdImage = new BarcodeWriterPixelData { Format = BarcodeFormat.CODE_128, Options = new EncodingOptions { Width = 400, Height = 120, Margin = 20 } }.Write(strBarcode);
            return Png(pdImage.Pixels, pdImage.Width, pdImage.Height);
        }

        [Fact]
        public void PhotoStoresTheCameraImageWithItsDetailsAndAsksForAnUpload()
        {
            // SignedIn gives employee 1 and vehicle 7. No position is reported, so the photo is
            // expected to store latitude and longitude of 0.
            Driver.SignedIn();
            Handset.ReportSatellites();
            // 1024 bytes of 200 make a uniform 16 by 16 image.
            string strImage = Png(Enumerable.Repeat((byte)200, 16 * 16 * 4).ToArray(), 16, 16);
            Driver.Tap("Photo");
            Driver.WaitForScreen<GeneralTakePhotoPage>();
            Driver.Type(Driver.Named<Entry>("txtInvoice"), "INV-77");
            Driver.Type(Driver.Named<Entry>("txtCompany"), "Acme Stores");

            CameraSees(strImage);
            // UploadReaches subscribes to stage changes before the tap runs, so a quick upload
            // cannot be missed.
            Driver.UploadReaches(SyncManager.SyncStage.UploadingPhotos, () => Driver.Tap("Take Photo"));

            // Waits for both the stored row and the photo page being back on screen.
            Driver.WaitFor(() => PodDatabase.Photos.Count == 1 && Driver.Screen is GeneralTakePhotoPage);
            Photo pPhoto = Driver.OnMain(() => PodDatabase.Photos[0]);
            Assert.Equal((1, 7, "INV-77", "Acme Stores", 0m, 0m), (pPhoto.EmployeeID, pPhoto.VehicleID, pPhoto.InvoiceNumber, pPhoto.CompanyName, pPhoto.Latitude, pPhoto.Longitude));
            // The stored image must equal the PNG file's bytes exactly.
            Assert.Equal(File.ReadAllBytes(strImage), pPhoto.ImageData);
            Assert.True(DateTime.UtcNow - pPhoto.TimestampUTC < TimeSpan.FromMinutes(1));

            // A null image cancels the next capture.
            CameraSees(null);
            // Clearing on the main thread means only pages shown after this tap are counted.
            Driver.OnMain(Driver.Appeared.Clear);
            Driver.Tap("Take Photo");
            Driver.WaitFor(() => Driver.Appeared.OfType<CameraPage>().Any() && Driver.Screen is GeneralTakePhotoPage);
            Assert.Equal(1, Driver.OnMain(() => PodDatabase.Photos.Count));
        }

        [Fact]
        public void TheScannerPageReadsTheBarcodeInThePictureAndLeaves()
        {
            Driver.SignedIn();
            ReturnedItem riReturn = new ReturnedItem();
            Driver.OnMain(() => Nav.Push(new ReturnItemsPage { ReturnedItem = riReturn }));
            Driver.WaitForScreen<ReturnItemsPage>();

            CameraSees(BarcodeImage("INV-1001"));
            Driver.Tap("Scan with Camera");
            Driver.WaitFor(() => riReturn.ReturnedItems.Count == 1 && Driver.Screen is ReturnItemsPage);

            // A plain white 64 by 64 image holds no barcode, yet the scanner page must still
            // close.
            CameraSees(Png(Enumerable.Repeat((byte)255, 64 * 64 * 4).ToArray(), 64, 64));
            Driver.OnMain(Driver.Appeared.Clear);
            Driver.Tap("Scan with Camera");
            Driver.WaitFor(() => Driver.Appeared.OfType<CameraBarcodeScanner>().Any() && Driver.Screen is ReturnItemsPage);

            // Only the barcode from the first scan is recorded.
            Assert.Equal(new[] { "INV-1001" }, Driver.OnMain(() => riReturn.ReturnedItems.Select(rii => rii.Barcode).ToArray()));
        }

        [Fact]
        public void AHardwareScanReachesSubscribersOnTheMainThread()
        {
            Driver.Fresh();
            List<(string, bool)> lstScans = new List<(string, bool)>();
            // IsInvokeRequired is false when the handler runs on the main thread, which is what
            // the last assert expects.
            HardwareScanner.BarcodeScannedEventHandler ehScan = strBarcode => lstScans.Add((strBarcode, Device.IsInvokeRequired));
            HardwareScanner.BarcodeScanned += ehScan;

            Driver.Scan("INV-1002");

            Driver.WaitFor(() => lstScans.Count == 1);
            // Unsubscribes before asserting, so scans in later tests do not reach this list.
            HardwareScanner.BarcodeScanned -= ehScan;
            Assert.Equal(("INV-1002", false), lstScans[0]);
        }
    }
}
