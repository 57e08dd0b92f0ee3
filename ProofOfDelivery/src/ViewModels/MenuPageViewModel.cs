/*
 * Holds the flyout's commands. Switch Vehicle and Settings push pages onto the stack, Force Sync
 * asks SyncManager for a full sync, and Log Out calls AppGlobals.LogOut. Nav.MenuModel reaches
 * this model by casting the flyout's BindingContext.
 */
using Xamarin.Forms;
using com.valtatia.ProofOfDelivery.Sync;
using com.valtatia.ProofOfDelivery.Views;

namespace com.valtatia.ProofOfDelivery.ViewModels
{
    /// <summary>
    /// The commands of the flyout menu. Switch Vehicle stays disabled until a vehicle is picked.
    /// </summary>
    internal class MenuPageViewModel
    {
        /// <summary>
        /// Defaults to false, so the command starts disabled.
        /// </summary>
        private bool m_blnCanSwitchVehicle;

        public Command SwitchVehicleCommand { get; }
        public Command SettingsCommand { get; }
        public Command ForceSyncCommand { get; }
        public Command LogOutCommand { get; }

        public bool CanSwitchVehicle
        {
            get
            {
                return m_blnCanSwitchVehicle;
            }
            set
            {
                m_blnCanSwitchVehicle = value;
                // SwitchVehicleCommand is created in the constructor. Setting CanSwitchVehicle
                // before that point would call ChangeCanExecute on null.
                SwitchVehicleCommand.ChangeCanExecute();
            }
        }

        public MenuPageViewModel()
        {
            SwitchVehicleCommand = new Command(async () => await Nav.Push(new SelectVehiclePage()), () => CanSwitchVehicle);
            // Opens the password page, not the settings themselves.
            SettingsCommand = new Command(async () => await Nav.Push(new SettingsPasswordPage()));
            ForceSyncCommand = new Command(() => SyncManager.TriggerFullSync());
            LogOutCommand = new Command(() => AppGlobals.LogOut());
        }
    }
}
