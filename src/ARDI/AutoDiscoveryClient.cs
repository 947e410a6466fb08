/*
 * Finds a server on the local network by broadcasting a UDP request that carries the wanted server
 * name, then waiting for one reply. The request is built from the public PortNumber and ServerName
 * fields, so set them before calling GetRunningServer. A reply of the form ACK|dataPort[|webPort]
 * becomes a ServerDetails; any other outcome returns null.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ARDI
{
    public class AutoDiscoveryClient
    {
        // Details of a server that answered the discovery broadcast

        public class ServerDetails
        {
            public string Name;
            public IPEndPoint Endpoint;
            public int WebServerPort;
        }

        public int PortNumber = 19250;
        public string ServerName = "ARDI";

        public ServerDetails GetRunningServer()
        {
            UdpClient Client = new UdpClient();
            Client.EnableBroadcast = true;
            // Receive throws after five seconds without a reply, and the outer catch turns that
            // into null.
            Client.Client.ReceiveTimeout = 5000;

            IPEndPoint Target = new IPEndPoint(IPAddress.Parse("255.255.255.255"), PortNumber);

            try
            {
                // Header followed by the name of the server we're looking for
                byte[] Packet = new byte[4 + ServerName.Length];
                Encoding.ASCII.GetBytes(ServerName, 0, ServerName.Length, Packet, 4);

                Packet[0] = 5;
                Packet[1] = 200;
                Packet[2] = 100;
                Packet[3] = (byte)ServerName.Length;

                Client.Send(Packet, Packet.Length, Target);

                // Receive overwrites Target with the sender's address, and that address is used in
                // the returned endpoint.
                Packet = Client.Receive(ref Target);

                string Response = Encoding.ASCII.GetString(Packet);
                string[] Parts = Response.Split('|');

                try
                {
                    if (Parts[0] == "ACK")
                    {
                        int DataPort = int.Parse(Parts[1]);
                        int WebPort = 0;

                        // The web port is optional: a reply "ACK|9000" gives WebServerPort 0,
                        // while "ACK|9000|8080" gives 8080.
                        if (Parts.Length > 2)
                        {
                            WebPort = int.Parse(Parts[2]);
                        }

                        ServerDetails Details = new ServerDetails();
                        Details.Name = Response;
                        Details.Endpoint = new IPEndPoint(Target.Address, DataPort);
                        Details.WebServerPort = WebPort;

                        return Details;
                    }
                }
                catch
                {

                }
            }
            catch
            {

            }

            return null;
        }
    }
}
