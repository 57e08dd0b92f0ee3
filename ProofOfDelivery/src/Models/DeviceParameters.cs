/*
 * A plain data holder for device-level settings. It is not a database row and has no change
 * tracking.
 */
namespace com.valtatia.ProofOfDelivery.Models
{
    public class DeviceParameters
    {
        public string DeviceName { get; set; }
        public string CompanyName { get; set; }
        public int GpsSampleInterval { get; set; }
        public int GpsUploadInterval { get; set; }
        public bool ContractorMode { get; set; }
    }
}
