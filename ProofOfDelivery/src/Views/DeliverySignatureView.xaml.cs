using System;
using System.Collections.Generic;

using com.valtatia.ProofOfDelivery.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;

namespace com.valtatia.ProofOfDelivery.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliverySignatureView : ContentPage
    {
        public DeliverySignatureView()
        {
            InitializeComponent();
        }

        void butAccept_Clicked(object sender, EventArgs e)
        {
            var vm = BindingContext as DeliverySignatureViewModel;
            if (vm != null)
            {
                try
                {
                    // These target sizes keep every coordinate within the 10-bit limit of the
                    // packed format.
                    var signatureImage = GetSignature(464, 196);
                    if (signatureImage != null)
                    {
                        vm.CompletedDelivery.Signature = signatureImage;
                        // The signature must be set before Continue runs, so the command sees it.
                        vm.Continue.Execute(null);
                    }
                }
                catch
                {
                    //if it fails it likely means the signature hasn't been completed, but that shouldn't be possible.
                }
            }
        }

        byte[] GetSignature(int intWidth, int intHeight)
        {
            IEnumerable<IEnumerable<Point>> points = spvSignature.Strokes;

            //Get size of the bounding box for the drawn signature
            Rectangle boundingBox = GetSignatureBounds();

            //Make sure the signature is valid. Width and height should be > 0.
            if (boundingBox.Width > 0 && boundingBox.Height > 0)
            {
                //Provide a 5 pixel margin around the bounding box
                boundingBox = boundingBox.Inflate(5, 5);

                //Calculate scale factor
                //Maintaing aspect ratio
                //Center the image
                double scaleFactor = GetScaleFactor(intWidth, intHeight, boundingBox);
                // This offset centres the scaled box. For example, a 100x50 box scales by
                // min(4.64, 3.92)=3.92 to 392x196, so ulx=36 and uly=0.
                double ulx = (intWidth - boundingBox.Width * scaleFactor) / 2.0;
                double uly = (intHeight - boundingBox.Height * scaleFactor) / 2.0;

                //Prepare MemoryStream and BinaryWriter
                var ms = new MemoryStream();
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    //Write image width and height
                    bw.Write((UInt16)intWidth);
                    // The header is two little-endian 16-bit values, followed by 3 bytes per
                    // point.
                    bw.Write((UInt16)intHeight);

                    foreach (IEnumerable<Point> stroke in points)
                    {
                        // The flag is 0 only on a stroke's first point, which marks where a new
                        // stroke starts.
                        byte strokeFlag = 0;
                        foreach (Point point in stroke)
                        {
                            // A point on or past the pad's top or left edge is left out of the
                            // bounds, so it is held at 0 rather than wrapping.
                            UInt16 vx = (UInt16)Math.Max(0, (point.X - boundingBox.X) * scaleFactor + ulx);
                            UInt16 vy = (UInt16)Math.Max(0, (point.Y - boundingBox.Y) * scaleFactor + uly);
                            bw.Write((byte)(vx & 0xFF));
                            // Each point takes 3 bytes holding 10-bit coordinates (0 to 1023). The
                            // low 8 bits of vx go in byte 0. vx bits 8-9 and the low 6 bits of vy
                            // go in byte 1. Byte 2 holds vy bits 6-9 plus a flag nibble. For
                            // example, vx=300 and vy=100 give 0x2C, 0x91, then 0x01 or 0x11.
                            bw.Write((byte)(((vx >> 8) & 0x03) | ((vy & 0x3F) << 2)));
                            bw.Write((byte)(((vy >> 6) & 0x0F) | ((strokeFlag & 0x0F) << 4)));
                            strokeFlag = 1;
                        }
                    }
                }
                return ms.ToArray();
            }
            else
            {
                return null;
            }
        }

        Rectangle GetSignatureBounds()
        {
            //Go throught the Points collection to determine bounding box dimensions
            double l = 0, r = 0, t = 0, b = 0;
            bool firstPointSeen = false;
            foreach (Point point in spvSignature.Points)
            {
                if (firstPointSeen)
                {
                    if (point.X > 0 && point.Y > 0)
                    {
                        if (point.X < l) l = point.X; //Determine left bounds
                        if (point.X > r) r = point.X; //Determine right bounds
                        if (point.Y < t) t = point.Y; // Determine top bounds
                        if (point.Y > b) b = point.Y; //Determine bottom bounds
                    }
                }
                else
                {
                    // The first point sets all four edges, so the minimum and maximum start from a
                    // real point rather than zero.
                    l = r = point.X;
                    t = b = point.Y;
                    firstPointSeen = true;
                }
            }

            return new Rectangle(l, t, r - l, b - t);
        }

        //Pick the smaller of the two scale factors (width factor and height factor)
        double GetScaleFactor(double dblWidth, double dblHeight, Rectangle rBounds)
        {
            double dblWidthScaleFactor = dblWidth / rBounds.Width;
            double dblHeightScaleFactor = dblHeight / rBounds.Height;
            return (dblWidthScaleFactor < dblHeightScaleFactor) ? dblWidthScaleFactor : dblHeightScaleFactor;
        }
    }
}
