using System;

namespace com.valtatia.ProofOfDelivery.Sync
{
    /// <summary>
    /// The server answered a request with Success false; the message is its ErrorText.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(string strMessage) : base(strMessage)
        {
        }
    }
}
