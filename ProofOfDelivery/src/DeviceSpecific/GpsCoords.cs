namespace com.valtatia.ProofOfDelivery.DeviceSpecific
{
    /// <summary>
    /// A position from the device; without a fix Valid is false.
    /// </summary>
    public class GpsCoords
    {
        public bool Valid { get; }
        public double Longitude { get; }
        public double Latitude { get; }

        public GpsCoords(bool blnValid, double dblLongitude, double dblLatitude)
        {
            Valid = blnValid;
            Longitude = dblLongitude;
            Latitude = dblLatitude;
        }
    }
}
