/*
 * A plain data holder for the key, password and name a device is provisioned with.
 */
namespace com.valtatia.ProofOfDelivery.Models
{
    public class DeviceProvisionData
    {
        public string ApiKey { get; set; }
        public string ApiPassword { get; set; }
        public string DeviceName { get; set; }
    }
}
