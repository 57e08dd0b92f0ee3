/*
 * Starts a return by creating a ReturnedItem stamped with the current employee and vehicle,
 * binding the page to it and filling the warehouse and notes pickers from the database. Picking a
 * warehouse sets its ID on the item and enables Next, which opens the details page with that same
 * item.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.valtatia.ProofOfDelivery.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnStartPage : ContentPage
    {
        /// <summary>
        /// The one item edited on this page; Next hands this object to the details page.
        /// </summary>
        private Models.ReturnedItem		m_riReturn;

        public ReturnStartPage()
        {
            InitializeComponent();

            m_riReturn = new Models.ReturnedItem();

            m_riReturn.EmployeeID = AppGlobals.Employee.EmployeeID;
            m_riReturn.VehicleID = AppGlobals.Vehicle.VehicleID;

            BindingContext = m_riReturn;

            pWarehouse.ItemsSource = Database.PodDatabase.Warehouses;
            pReturnNotes.ItemsSource = Database.PodDatabase.ReturnNotesTemplates;
        }

        void pWarehouse_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // A cleared selection disables Next, but WarehouseID keeps its last value.
            if (pWarehouse.SelectedItem is Models.Warehouse wh)
            {
                butNext.IsEnabled = true;
                m_riReturn.WarehouseID = wh.WarehouseID;
            }
            else
            {
                butNext.IsEnabled = false;
            }
        }

        void pReturnNotes_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (pReturnNotes.SelectedItem != null)
            {
                if (pReturnNotes.SelectedItem is Models.ReturnNotesTemplate returnNotesTemplate)
                {
                    txtReturnNotes.Text = returnNotesTemplate.Text;
                }
            }

            // Clearing the selection re-raises this handler, and the null check makes that pass do
            // nothing.
            pReturnNotes.SelectedItem = null;
        }

        async void butNext_Clicked(object sender, System.EventArgs e)
        {
            await Nav.Push(new ReturnDetailsPage { ReturnedItem = m_riReturn });
        }


    }
}
