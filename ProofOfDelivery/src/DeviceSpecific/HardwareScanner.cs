namespace com.valtatia.ProofOfDelivery.DeviceSpecific
{
    /// <summary>
    /// Barcodes read by the device's own scanner; the Android head raises the event on the main
    /// thread.
    /// </summary>
    public static class HardwareScanner
    {
        public delegate void BarcodeScannedEventHandler(string strBarcode);
        public static event BarcodeScannedEventHandler BarcodeScanned;

        public static void OnBarcodeScanned(string strBarcode)
        {
            BarcodeScanned?.Invoke(strBarcode);
        }
    }
}
