/*
 * Binds the page to a returned item, keeps its Next button enabled only while all four
 * returned-count entries are valid, and then opens a ReturnItemsPage with the same item.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.valtatia.ProofOfDelivery.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnDetailsPage : ContentPage
    {
        #region Fields
        #endregion
        #region Properties

        #region ReturnedItem property
        private Models.ReturnedItem m_riReturn;

        public Models.ReturnedItem ReturnedItem
        {
            get { return m_riReturn; }
            set
            {
                m_riReturn = value;
                // Setting BindingContext here makes the XAML bindings follow each newly assigned
                // item, so assign through this property rather than the field.
                BindingContext = ReturnedItem;
            }
        }
        #endregion

        #endregion

        public ReturnDetailsPage()
        {
            InitializeComponent();
        }

        private void ReturnAmount_ValueChanged(object sender, CustomControls.NumericEntry.ValueChangedEventArgs e)
        {
            // Rechecked on every value change, so any one invalid count disables Next.
            butNext.IsEnabled = neReturnedCartonCount.IsValid && neReturnedHookCount.IsValid && neReturnedTrayCount.IsValid && neReturnedOtherCount.IsValid; 
        }

        private async void butNext_Clicked(object sender, EventArgs e)
        {
            // Passes the same instance, so the next page sees the counts entered here.
            await Nav.Push(new ReturnItemsPage { ReturnedItem = m_riReturn });
        }
    }
}
