using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using PodServer;
using com.valtatia.ProofOfDelivery;

namespace ProofOfDelivery.Tests
{
    /// <summary>
    /// The POD server stand-in on a free local port, serving the sample data (as a test edits it)
    /// from a file of its own; the app is pointed at it until it is disposed.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        public JObject Data { get; } = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample-data.json")));
        public Server Server { get; private set; }
        private readonly string m_strDataFile = Path.Combine(Path.GetTempPath(), "pod-server-" + Guid.NewGuid().ToString("N") + ".json");

        public JObject Device => (JObject)Data["Devices"][0];

        public TestServer Start()
        {
            Save();
            TcpListener tlPort = new TcpListener(IPAddress.Loopback, 0);
            tlPort.Start();
            int intPort = ((IPEndPoint)tlPort.LocalEndpoint).Port;
            tlPort.Stop();

            Server = new Server(intPort, m_strDataFile);
            Server.Start();
            Environment.SetEnvironmentVariable("POD_API_URL", "http://127.0.0.1:" + intPort + "/API/MobileApiJson.ashx");
            return this;
        }

        /// <summary>
        /// Writes Data to the data file at once, as an editor would.
        /// </summary>
        public void Save()
        {
            File.WriteAllText(m_strDataFile + ".new", Data.ToString());
            File.Move(m_strDataFile + ".new", m_strDataFile, true);
        }

        /// <summary>
        /// The app holds the credentials of the sample device.
        /// </summary>
        public TestServer Provision()
        {
            Config.ApiKey = (string)Device["ApiKey"];
            Config.ApiPassword = (string)Device["ApiPassword"];
            return this;
        }

        public void Dispose()
        {
            Server.Stop();
            Driver.Initialize();
        }
    }
}
