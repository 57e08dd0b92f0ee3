using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.Views;

namespace com.valtatia.ProofOfDelivery
{
    /// <summary>
    /// Who is signed in and which vehicle they drive.
    /// </summary>
    internal static class AppGlobals
    {
        public static Employee Employee { get; private set; }

        public static Vehicle Vehicle { get; private set; }

        public static void LogIn(Employee eEmployee)
        {
            Employee = eEmployee;
        }

        /// <summary>
        /// The vehicle is also stored, so contractor mode picks it again at the next sign-in.
        /// </summary>
        public static void SetVehicle(Vehicle vVehicle)
        {
            Vehicle = vVehicle;
            Config.VehicleID = vVehicle.VehicleID;
        }

        public static void LogOut()
        {
            Employee = null;
            Vehicle = null;
            Nav.MenuModel.CanSwitchVehicle = false;
            Nav.AsRoot(new SignInSelectUserPage());
        }
    }
}
