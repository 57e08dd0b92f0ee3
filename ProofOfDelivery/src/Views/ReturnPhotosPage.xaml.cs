/*
 * Collects camera photos for a returned item before the signature step. Setting ReturnedItem
 * creates its photo list if missing and binds the page to it, so it must be set before the camera
 * is used; each captured photo is stored with the current location.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.valtatia.ProofOfDelivery.Models;

namespace com.valtatia.ProofOfDelivery.Views {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ReturnPhotosPage : ContentPage {
		ReturnedItem m_riReturn;
		public ReturnedItem ReturnedItem {
			get { return m_riReturn; }
			set {
				m_riReturn = value;
				// Guarantees the capture handler can always add to the list.
				if (m_riReturn.ReturnedItemPhotos == null) {
					m_riReturn.ReturnedItemPhotos = new ObservableCollection<ReturnedItemPhoto>();
				}
				BindingContext = m_riReturn;
			}
		}
		public ReturnPhotosPage () {
			InitializeComponent ();
		}
		async void butPhoto_Clicked (System.Object sender, System.EventArgs e) {
			CustomControls.CameraPage cpCamera = new CustomControls.CameraPage ( );
			cpCamera.PhotoCaptured += cpCamera_PhotoCaptured;
			await Nav.Push (cpCamera);
		}
		async void cpCamera_PhotoCaptured (object sender, CustomControls.CameraPage.PhotoCapturedEventArgs e) {
			m_riReturn.ReturnedItemPhotos.Add (new ReturnedItemPhoto (e.Photo, Droid.GpsManager.GetLocation ()));
			await Nav.Back ( );
		}
		async void butNext_Clicked (System.Object sender, System.EventArgs e) {
			// The same item instance carries the photos onward.
			await Nav.Push(new ReturnSignaturePage () { ReturnedItem = m_riReturn });
		}
	}
}
