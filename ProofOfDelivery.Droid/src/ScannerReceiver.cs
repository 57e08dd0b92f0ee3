using Android.Content;

using com.valtatia.ProofOfDelivery.DeviceSpecific;

namespace com.valtatia.ProofOfDelivery.Droid
{
    /// <summary>
    /// Receives the broadcast the device's barcode scanner sends for each read, on the main
    /// thread, and hands the barcode to HardwareScanner.
    /// </summary>
    public class ScannerReceiver : BroadcastReceiver
    {
        public const string ACTION_SCAN = "com.valtatia.ProofOfDelivery.SCAN";
        public const string EXTRA_BARCODE = "barcode";

        public override void OnReceive(Context context, Intent intent)
        {
            HardwareScanner.OnBarcodeScanned(intent.GetStringExtra(EXTRA_BARCODE));
        }
    }
}
