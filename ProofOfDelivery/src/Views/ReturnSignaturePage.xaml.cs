/*
 * Turns the strokes drawn on the signature pad into a compact binary signature and stores it with
 * the returned item. When Accept is pressed, the strokes are fitted and centred into a 464 by 196
 * box and packed into bytes. The item is then timestamped, saved to the local database and queued
 * for upload, and the page returns to the main menu. The item must be assigned through
 * ReturnedItem before Accept is pressed.
 */
using System;
using System.Collections.Generic;
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.Models;
using com.valtatia.ProofOfDelivery.ValueConverters;
using com.valtatia.ProofOfDelivery.Sync;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.IO;

namespace com.valtatia.ProofOfDelivery.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnSignaturePage : ContentPage
    {
        private ReturnedItem m_riReturn;
        public ReturnedItem ReturnedItem {
            get { return m_riReturn; }
            // Setting the item also makes it the binding context, so the page's bindings show this
            // item.
            set { m_riReturn = value; BindingContext = m_riReturn; }
        }

        public ReturnSignaturePage()
        {
            InitializeComponent();
        }

        private async void butAccept_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Disabling the button stops a second tap from adding the same item twice while
                // this handler awaits; every path that does not leave the page turns it back on.
                butAccept.IsEnabled = false;
                byte[] baSignature = GetSignature(464, 196);
                if (baSignature != null)
                {
                    m_riReturn.Signature = baSignature;

                    m_riReturn.TimestampUTC = DateTime.UtcNow;
                    PodDatabase.ReturnedItems.Add(m_riReturn);
                    PodDatabase.ReturnedItems.Save();

                    SyncManager.TriggerUpload();

                    await Nav.PopToPage(typeof(Views.MainMenuPage));
                }
                else
                {
                    butAccept.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Errors, including one from an unset item, appear in the page title rather than
                // ending the handler.
                this.Title = ex.Message;
                butAccept.IsEnabled = true;
            }
        }

        private async void butCancel_Clicked(object sender, EventArgs e)
        {
            await Nav.Back();
        }

        private byte[] GetSignature(int intWidth, int intHeight)
        {
            byte[] baSig = null;
            IEnumerable<IEnumerable<Xamarin.Forms.Point>> strokes = spvSignature.Strokes;
            Rectangle rSigBounds = GetSignatureBounds();
            // A blank pad, a single point, or a purely straight horizontal or vertical stroke
            // gives a zero width or height, so null is returned and nothing is saved.
            if (rSigBounds.Width > 0 && rSigBounds.Height > 0)
            {
                // Adds a 5-unit margin on every side, so width and height each grow by 10.
                rSigBounds = rSigBounds.Inflate(5, 5);
                // Example: bounds of 200 by 50 give factors of 2.32 and 3.92; 2.32 is used, the
                // scaled height is 116, and the Y offset is (196 - 116) / 2 = 40.
                double dblScaleFactor = GetScaleFactor(intWidth, intHeight, rSigBounds);
                double dblXOffset = (intWidth - (rSigBounds.Width * dblScaleFactor)) / 2;
                double dblYOffset = (intHeight - (rSigBounds.Height * dblScaleFactor)) / 2;
                using (MemoryStream ms = new MemoryStream())
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    // A header of two 16-bit values holds the target size.
                    bw.Write((UInt16)intWidth);
                    bw.Write((UInt16)intHeight);
                    foreach (IEnumerable<Xamarin.Forms.Point> stroke in strokes)
                    {
                        int intStrokeFlag = 0;
                        foreach (Xamarin.Forms.Point point in stroke)
                        {
                            // A point on or past the pad's top or left edge is left out of the
                            // bounds, so it is held at 0 rather than wrapping.
                            UInt16 x = (UInt16)Math.Max(0, (point.X - rSigBounds.X) * dblScaleFactor + dblXOffset);
                            UInt16 y = (UInt16)Math.Max(0, (point.Y - rSigBounds.Y) * dblScaleFactor + dblYOffset);
                            // Each point takes 3 bytes. Byte 0 holds the low 8 bits of x. Byte 1
                            // holds x bits 8–9 and the low 6 bits of y. Byte 2 holds y bits 6–9
                            // and the stroke flag. This gives 10 bits per coordinate, so values up
                            // to 1023 fit. Example: x=300, y=100, first point gives 0x2C, 0x91,
                            // 0x01.
                            bw.Write((byte)(x & 0xFF));
                            bw.Write((byte)((x >> 8 & 0x03) | (y & 0x3F) << 2));
                            bw.Write((byte)((y >> 6 & 0x0F) | (intStrokeFlag & 0x0F) << 4));
                            // The flag is 0 only on the first point of each stroke, which marks
                            // where a new stroke begins.
                            intStrokeFlag = 1;
                        }
                    }
                    baSig = ms.ToArray();
                }
            }
            else
            {
                return null;
            }
            return baSig;
        }

        private Xamarin.Forms.Rectangle GetSignatureBounds()
        {
            bool b1stPoint = true;
            double dblXMin = 0;
            double dblXMax = 0;
            double dblYMin = 0;
            double dblYMax = 0;
            foreach (Xamarin.Forms.Point point in spvSignature.Points)
            {
                // The first point always sets the bounds. Later points count only when both
                // coordinates are above zero.
                if (b1stPoint)
                {
                    dblXMin = dblXMax = point.X;
                    dblYMin = dblYMax = point.Y;
                    b1stPoint = false;
                }
                else if (point.X > 0 && point.Y > 0)
                {
                    if (point.X < dblXMin) dblXMin = point.X;
                    if (point.X > dblXMax) dblXMax = point.X;
                    if (point.Y < dblYMin) dblYMin = point.Y;
                    if (point.Y > dblYMax) dblYMax = point.Y;
                }
            }

            return new Xamarin.Forms.Rectangle(dblXMin, dblYMin, dblXMax - dblXMin, dblYMax - dblYMin);
        }

        private double GetScaleFactor(double dblWidth, double dblHeight, Xamarin.Forms.Rectangle rBounds)
        {
            double dblSFWidth = dblWidth / rBounds.Width;
            double dblSFHeight = dblHeight / rBounds.Height;
            // Taking the smaller factor keeps the whole signature inside both dimensions and
            // preserves its aspect ratio.
            return dblSFWidth < dblSFHeight ? dblSFWidth : dblSFHeight;
        }
    }
}
