/*
 * Prefixes each message with a one-letter level and the app tag and writes it as one console line;
 * e.g. Info("Synced") writes "I/ProofOfDelivery: Synced".
 */
using System;

namespace com.valtatia.ProofOfDelivery.DeviceSpecific
{
    /// <summary>
    /// Writes to the console, which Android sends to logcat.
    /// </summary>
    public static class Log
    {
        public static void Info(string strMessage)
        {
            Write("I", strMessage);
        }

        public static void Error(string strMessage)
        {
            Write("E", strMessage);
        }

        public static void Verbose(string strMessage)
        {
            Write("V", strMessage);
        }

        private static void Write(string strLevel, string strMessage)
        {
            Console.WriteLine(strLevel + "/ProofOfDelivery: " + strMessage);
        }
    }
}
