/*
 * Main menu that opens the delivery, loading, return and photo pages through Nav, logs out, and
 * shows the sync stage in a label. It listens to SyncManager.SyncStageChanged only while visible.
 */
using System;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Sync;
using com.valtatia.ProofOfDelivery.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.valtatia.ProofOfDelivery.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainMenuPage : ContentPage
	{
		public MainMenuPage()
		{
			InitializeComponent();
		}

		private void SyncManager_SyncStageChanged(SyncManager.SyncStage ssStage)
		{
			// Label changes must run on the main thread, so the update is queued there whatever
			// thread raised the event.
			Device.BeginInvokeOnMainThread(() =>
			{
				lblSyncStatus.Text = SyncManager.StageNameFromEnum(ssStage);
			});
		}

		async void butDelivery_Clicked(object sender, EventArgs e)
		{
			await Nav.Push(DeliveryListViewModel.CreateView());
		}

		async void butLoading_Clicked(object sender, EventArgs e)
		{
			await Nav.Push(VehicleLoadingViewModel.CreateView());
		}

		async void butReturn_Clicked(object sender, EventArgs e)
		{
			await Nav.Push(new ReturnStartPage());
		}

		async void butPhoto_Clicked(object sender, EventArgs e)
		{
			await Nav.Push(new GeneralTakePhotoPage());
		}

		void butLogOut_Clicked(object sender, EventArgs e)
		{
			AppGlobals.LogOut();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			SyncManager.SyncStageChanged += SyncManager_SyncStageChanged;
			// Shows the stage reached while hidden, since the event reports only later changes.
			SyncManager_SyncStageChanged(SyncManager.CurrentStage);
		}

		protected override void OnDisappearing()
		{
			// Unsubscribing keeps the static event from holding and updating a hidden page.
			SyncManager.SyncStageChanged -= SyncManager_SyncStageChanged;
			base.OnDisappearing();
		}
	}
}
