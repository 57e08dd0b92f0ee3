using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using com.valtatia.ProofOfDelivery.Droid;

namespace com.valtatia.ProofOfDelivery.CustomControls
{
    /// <summary>
    /// Takes one picture with the device's camera when it is first shown and hands it on through
    /// PhotoCaptured; the subscriber leaves the page. A cancelled capture leaves it at once.
    /// </summary>
    public class CameraPage : ContentPage
    {
        public class PhotoCapturedEventArgs : EventArgs
        {
            public byte[] Photo { get; }

            public PhotoCapturedEventArgs(byte[] abytPhoto)
            {
                Photo = abytPhoto;
            }
        }

        public event EventHandler<PhotoCapturedEventArgs> PhotoCaptured;

        private bool m_blnCaptureStarted;

        public CameraPage()
        {
            Title = "Camera";
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!m_blnCaptureStarted)
            {
                m_blnCaptureStarted = true;

                byte[] abytPhoto = await MainActivity.CapturePhoto();

                if (abytPhoto == null)
                    await Nav.Back();
                else
                    await OnPhotoCaptured(abytPhoto);
            }
        }

        protected virtual Task OnPhotoCaptured(byte[] abytPhoto)
        {
            PhotoCaptured?.Invoke(this, new PhotoCapturedEventArgs(abytPhoto));
            return Task.CompletedTask;
        }
    }
}
