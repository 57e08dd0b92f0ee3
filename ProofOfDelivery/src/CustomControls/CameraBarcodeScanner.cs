/*
 * Turns a captured photo into a barcode. The photo bytes from the base camera page are decoded to
 * RGBA pixels with StbImageSharp and searched by ZXing. A found barcode is raised as
 * BarcodeCaptured, and the page goes back either way.
 */
using System;
using System.Threading.Tasks;
using StbImageSharp;
using ZXing;

namespace com.valtatia.ProofOfDelivery.CustomControls
{
    /// <summary>
    /// Takes a picture like CameraPage, reads the barcode in it, raises BarcodeCaptured when there
    /// is one and leaves.
    /// </summary>
    public class CameraBarcodeScanner : CameraPage
    {
        public class BarcodeCapturedEventArgs : EventArgs
        {
            public string Barcode { get; }

            public BarcodeCapturedEventArgs(string strBarcode)
            {
                Barcode = strBarcode;
            }
        }

        public event EventHandler<BarcodeCapturedEventArgs> BarcodeCaptured;

        public CameraBarcodeScanner()
        {
            Title = "Scan";
        }

        /// <summary>
        /// Overrides the base without calling it, so PhotoCaptured is never raised for this page.
        /// </summary>
        protected override async Task OnPhotoCaptured(byte[] abytPhoto)
        {
            ImageResult irImage = ImageResult.FromMemory(abytPhoto, ColorComponents.RedGreenBlueAlpha);
            BarcodeReaderGeneric brReader = new BarcodeReaderGeneric();
            // Makes ZXing search the image more thoroughly, at the cost of speed.
            brReader.Options.TryHarder = true;

            // RGBA32 matches the four components requested above; Decode returns null when no
            // barcode is found.
            Result rBarcode = brReader.Decode(new RGBLuminanceSource(irImage.Data, irImage.Width, irImage.Height, RGBLuminanceSource.BitmapFormat.RGBA32));

            if (rBarcode != null)
                BarcodeCaptured?.Invoke(this, new BarcodeCapturedEventArgs(rBarcode.Text));

            // Runs after the handlers, whether or not a barcode was read.
            await Nav.Back();
        }
    }
}
