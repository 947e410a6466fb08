using UnityEngine;
using System.Net;           // For IPAddress and UdpClient
using System.Net.Sockets;   // For UdpClient
using System.Text;          // For Encoding

namespace ARCC
{
    /// <summary>
    /// Auto discovery client.
    /// </summary>
    public class AutoDiscoveryClient
    {
        /// <summary>
        /// The port to use for discovery services.
        /// </summary>
        public int PortNumber = 19250;

        /// <summary>
        /// The server name to look for.
        /// </summary>
        public string ServerName = "SiteSight";

        /// <summary>
        /// Details about a found server.
        /// </summary>
        public class ServerDetails
        {
            /// <summary>
            /// The server's name.
            /// </summary>
            public string Name;

            /// <summary>
            /// Where is it?
            /// </summary>
            public IPEndPoint Endpoint;

            /// <summary>
            /// Web server port (optional)
            /// </summary>
            public int WebServerPort;
        }

        /// <summary>
        /// Accepts reply.
        /// </summary>
        /// <returns>Null if nothing found.</returns>
        public ServerDetails GetRunningServer()
        {
            UdpClient Socket = new UdpClient();

            // Required to send to the limited broadcast address below.
            Socket.EnableBroadcast = true;


            // Receive gives up after 5 seconds, which lands in the outer catch and returns null.
            Socket.Client.ReceiveTimeout = 5000;

            IPEndPoint Endpoint = new IPEndPoint(IPAddress.Parse("255.255.255.255"), PortNumber);

            try
            {
                // Prepare bytes:
                byte[] SendBytes = new byte[4 + ServerName.Length];
                Encoding.ASCII.GetBytes(ServerName, 0, ServerName.Length, SendBytes, 4);
                SendBytes[0] = 5;
                SendBytes[1] = 200;
                SendBytes[2] = 100;
                // One byte, so the name length is taken modulo 256; only names up to 255
                // characters keep their length.
                SendBytes[3] = (byte)ServerName.Length;

                // Transmit:
                Socket.Send(SendBytes, SendBytes.Length, Endpoint);

                // Recieve:
                SendBytes = Socket.Receive(ref Endpoint);

                string Response = Encoding.ASCII.GetString(SendBytes);

                // ACK only matters.
                string[] Parts = Response.Split('|');

                try
                {
                    // Expected reply: "ACK|tcpPort" with an optional "|webPort"; anything else
                    // returns null.
                    if (Parts[0] == "ACK")
                    {
                        int TCPPort = int.Parse(Parts[1]);
                        int WebPort = 0;
                        if (Parts.Length > 2) WebPort = int.Parse(Parts[2]);

                        // Name holds the whole raw reply text.
                        return new ServerDetails() { Name = Response, Endpoint = new IPEndPoint(Endpoint.Address, TCPPort), WebServerPort = WebPort };
                    }
                }
                catch { }

            }
            catch { }

            return null;
        }
    }
}
