/*
 * Walks a return through its pages: warehouse and invoice details, counts, scanned item barcodes,
 * a photo and a signature. It then checks the ReturnedItem stored after a relaunch. StartReturn
 * signs in, adds two warehouses and one notes template, opens the return flow and returns the
 * ReturnedItem bound to the first page, which the tests read as its fields fill in. One test
 * builds an IDPicker on its own to check its binding order, and one checks that a negative count
 * blocks Next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Stub;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xunit;
using com.valtatia.ProofOfDelivery.CustomControls;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Sync;
using com.valtatia.ProofOfDelivery.Views;

namespace ProofOfDelivery.Tests
{
    public class ReturnsTests
    {
        private static ReturnedItem StartReturn()
        {
            Driver.SignedIn();
            Driver.Add(PodDatabase.Warehouses, new Warehouse { WarehouseID = 1, Name = "North Depot" }, new Warehouse { WarehouseID = 2, Name = "Riverside Depot" });
            Driver.Add(PodDatabase.ReturnNotesTemplates, new ReturnNotesTemplate { ReturnNotesTemplateID = 1, Text = "Damaged in transit" });
            Driver.Tap("Return");
            return (ReturnedItem)Driver.WaitForScreen<ReturnStartPage>().BindingContext;
        }

        [Fact]
        public void AReturnIsTakenWithItemsPhotosAndSignatureAndStored()
        {
            ReturnedItem riReturn = StartReturn();
            // This reported position is what the stored photo later carries as latitude 50.5 and
            // longitude 3.25.
            Handset.ReportLocation(50.5, 3.25);
            Picker pWarehouse = Driver.Named<Picker>("pWarehouse");
            Assert.Equal(new[] { "North Depot", "Riverside Depot" }, Driver.OnMain(() => pWarehouse.ItemsSource.Cast<Warehouse>().Select(w => w.Name).ToArray()));
            // Next is disabled on the empty form; the last test shows that picking a warehouse
            // alone is enough to move on.
            Assert.False(Driver.ButtonWithText("Next").IsEnabled);
            // Index 1 is Riverside Depot, so the bound WarehouseID becomes 2.
            Driver.OnMain(() => pWarehouse.SelectedItem = PodDatabase.Warehouses[1]);
            Driver.Type(Driver.Named<Entry>("txtInvoiceNo"), "INV-55");
            Driver.Type(Driver.Named<Entry>("txtCompany"), "Corner Grocer");
            Driver.OnMain(() => Driver.Named<Picker>("pReturnNotes").SelectedIndex = 0);
            Assert.Equal((2, "INV-55", "Corner Grocer", "Damaged in transit"), (riReturn.WarehouseID, riReturn.InvoiceNumber, riReturn.CompanyName, riReturn.Notes));

            Driver.Tap("Next");
            Driver.WaitForScreen<ReturnDetailsPage>();
            Driver.Type(Driver.Named<NumericEntry>("neReturnedCartonCount"), "2");
            Driver.Type(Driver.Named<NumericEntry>("neReturnedOtherCount"), "1");

            Driver.Tap("Next");
            Driver.WaitForScreen<ReturnItemsPage>();
            CameraTests.CameraSees(CameraTests.BarcodeImage("R-100"));
            Driver.Tap("Scan with Camera");
            // Waiting for the page as well as the count means the camera screen has closed before
            // the next scan arrives.
            Driver.WaitFor(() => riReturn.ReturnedItems.Count == 1 && Driver.Screen is ReturnItemsPage);
            Driver.Scan("R-200");
            Driver.WaitFor(() => riReturn.ReturnedItems.Count == 2);

            Driver.Tap("Next");
            Driver.WaitForScreen<ReturnPhotosPage>();
            Assert.Subset(Driver.Texts().ToHashSet(), new HashSet<string> { "INV-55", "Corner Grocer" });
            Driver.Tap("Take Photo");
            Driver.WaitFor(() => riReturn.ReturnedItemPhotos.Count == 1 && Driver.Screen is ReturnPhotosPage);
            // Resets what the camera sees once the photo is taken.
            CameraTests.CameraSees(null);

            Driver.Tap("Next");
            Driver.WaitForScreen<ReturnSignaturePage>();
            // Cancel on the signature page goes back to the photos page, and the return is still
            // in progress when Next is tapped again.
            Driver.Tap("Cancel");
            Driver.WaitForScreen<ReturnPhotosPage>();
            Driver.Tap("Next");
            Driver.WaitForScreen<ReturnSignaturePage>();
            Assert.Subset(Driver.Texts().ToHashSet(), new HashSet<string> { "INV-55", "Corner Grocer", "2" });
            // Accept with no strokes drawn stores nothing, as the next assertion shows.
            Driver.Tap("Accept");
            Assert.Empty(Driver.OnMain(() => PodDatabase.ReturnedItems.ToList()));
            Driver.OnMain(() => Driver.Named<SignaturePadView>("spvSignature").Strokes = new[] { new[] { new Point(5, 5), new Point(80, 30) } });
            // With a two-point stroke set, Accept saves the return, and the sync is followed to
            // the returned-items upload stage.
            Driver.UploadReaches(SyncManager.SyncStage.UploadingReturnedItems, () => Driver.Tap("Accept"));

            Driver.WaitForScreen<MainMenuPage>();
            Driver.Launch();
            ReturnedItem riStored = Driver.OnMain(() => PodDatabase.ReturnedItems.Single());
            // Employee 1 and vehicle 7 are not entered on these pages, so they come from the
            // session that Driver.SignedIn sets up. The hook count is 0 because only the carton
            // and other counts were typed.
            Assert.Equal((1, 7, 2, "INV-55", "Corner Grocer", "Damaged in transit", 2, 0, 1), (riStored.EmployeeID, riStored.VehicleID, riStored.WarehouseID,
                riStored.InvoiceNumber, riStored.CompanyName, riStored.Notes, riStored.ReturnedCartonCount, riStored.ReturnedHookCount, riStored.ReturnedOtherCount));
            Assert.Equal(new[] { "R-100", "R-200" }, riStored.ReturnedItems.Select(rii => rii.Barcode));
            Assert.Equal((50.5m, 3.25m), (riStored.ReturnedItemPhotos.Single().Latitude, riStored.ReturnedItemPhotos.Single().Longitude));
            Assert.True(DateTime.UtcNow - riStored.ReturnedItemPhotos.Single().TimestampUTC < TimeSpan.FromMinutes(1));
            // The expected length, 10, is written as 4 + 2 * 3 next to the single stroke of two
            // points drawn above.
            Assert.Equal(4 + 2 * 3, riStored.Signature.Length);
            Assert.True(DateTime.UtcNow - riStored.TimestampUTC < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void APickerBoundBeforeItHasItemsWritesThePickedWarehouseBack()
        {
            Warehouse[] awhWarehouses = { new Warehouse { WarehouseID = 1, Name = "North Depot" }, new Warehouse { WarehouseID = 2, Name = "Riverside Depot" } };
            // WarehouseID starts at 2, so the assertion below shows that the later pick of index 0
            // overwrote it with 1.
            ReturnedItem riReturn = new ReturnedItem { WarehouseID = 2 };
            IDPicker pWarehouse = Driver.OnMain(() =>
            {
                IDPicker pPicker = new IDPicker { DataObjectType = typeof(Warehouse), ItemIDField = "WarehouseID" };
                // The binding and BindingContext are set before ItemsSource, so the picker has no
                // items when it first reads WarehouseID.
                pPicker.SetBinding(IDPicker.SelectedIDProperty, "WarehouseID");
                pPicker.BindingContext = riReturn;
                pPicker.ItemsSource = awhWarehouses;
                pPicker.SelectedIndex = 0;
                return pPicker;
            });

            Assert.Equal((1, 1), (pWarehouse.SelectedID, riReturn.WarehouseID));
        }

        [Fact]
        public void AnInvalidReturnedCountDisablesNext()
        {
            StartReturn();
            Driver.OnMain(() => Driver.Named<Picker>("pWarehouse").SelectedIndex = 0);
            Driver.Tap("Next");
            Driver.WaitForScreen<ReturnDetailsPage>();

            // Typing -3 disables Next and typing 3 enables it again, so the page checks the count
            // on each change.
            Driver.Type(Driver.Named<NumericEntry>("neReturnedTrayCount"), "-3");
            Assert.False(Driver.ButtonWithText("Next").IsEnabled);
            Driver.Type(Driver.Named<NumericEntry>("neReturnedTrayCount"), "3");
            Assert.True(Driver.ButtonWithText("Next").IsEnabled);
        }
    }
}
