/*
 * Opens a camera page, and when a photo is captured, stores it with the current employee, vehicle,
 * location and the entered invoice and company text, starts an upload and navigates back.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.Models;

namespace com.valtatia.ProofOfDelivery.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeneralTakePhotoPage : ContentPage
    {
        public GeneralTakePhotoPage()
        {
            InitializeComponent();
        }

        async void butTakePhoto_Clicked(object sender, System.EventArgs e)
		{
			var cameraPage = new CustomControls.CameraPage();
			// A new camera page is created on each click, so this handler is attached once per
			// page.
			cameraPage.PhotoCaptured += cpCamera_PhotoCaptured;
            await Nav.Push(cameraPage);
        }

        async void cpCamera_PhotoCaptured(object sender, CustomControls.CameraPage.PhotoCapturedEventArgs e)
        {
            // The invoice and company text are read when the photo arrives, not when the button
            // was pressed.
            Database.PodDatabase.Photos.Add(new Photo(AppGlobals.Employee.EmployeeID, AppGlobals.Vehicle.VehicleID, Droid.GpsManager.GetLocation(), e.Photo)
            {
                InvoiceNumber = txtInvoice.Text,
                CompanyName = txtCompany.Text
            });

            // Called after the photo is added, so the photo is already stored when the upload is
            // triggered.
            Sync.SyncManager.TriggerUpload();

            await Nav.Back();
        }
    }
}
