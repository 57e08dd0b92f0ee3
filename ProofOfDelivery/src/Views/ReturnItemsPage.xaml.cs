/*
 * Collects barcodes for a return, from the hardware scanner or a camera scanner page, and appends
 * each one as a new entry in the return's item list. It then hands the same return on to the
 * photos page. The hardware handler is attached only while this page is showing.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.DeviceSpecific;
using com.valtatia.ProofOfDelivery.CustomControls;

namespace com.valtatia.ProofOfDelivery.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnItemsPage : ContentPage
    {
        ReturnedItem m_riReturn;

        public ReturnedItem ReturnedItem
        {
            get { return m_riReturn; }
            // Must be assigned before any scan arrives, since OnScan adds to this object's list;
            // creating an empty list here lets OnScan add without a null check.
            set {
                m_riReturn = value;

                if (m_riReturn.ReturnedItems == null)
                {
                    m_riReturn.ReturnedItems = new ObservableCollection<ReturnedItemItem>();
                }

                BindingContext = m_riReturn; 
            }
        }

        public ReturnItemsPage()
        {
            InitializeComponent();
        }

        void OnScan(string strBarcode)
        {
            m_riReturn.ReturnedItems.Add(new ReturnedItemItem(strBarcode));
        }

        async void butScan_Clicked(object sender, EventArgs e)
        {
            CameraBarcodeScanner cbs = new CameraBarcodeScanner();
            // A new scanner page and handler are created on each tap, so each captured barcode
            // adds one entry.
            cbs.BarcodeCaptured += (Object sender2, CameraBarcodeScanner.BarcodeCapturedEventArgs e2) => { OnScan(e2.Barcode); };

            await Nav.Push(cbs);
        }
        
        protected override bool OnBackButtonPressed()
        {
            HardwareScanner.BarcodeScanned -= OnScan;

            return base.OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the removal in OnDisappearing, so hardware scans add nothing while a
            // pushed page covers this one.
            HardwareScanner.BarcodeScanned += OnScan;
        }

        protected override void OnDisappearing()
        {
            HardwareScanner.BarcodeScanned -= OnScan;

            base.OnDisappearing();
        }

        async void butNext_Clicked(object sender, EventArgs e)
        {
            ReturnPhotosPage rpp = new ReturnPhotosPage();
            rpp.ReturnedItem = m_riReturn;
            await Nav.Push(rpp);
        }
    }
}
