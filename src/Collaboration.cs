/*
 * Keeps a background TCP connection to the host in Address on port 5225. It reads pipe-separated
 * text lines and logs handshake (HDSK) and user-list (USER) messages. The thread is started in
 * Start and aborted in OnDestroy.
 */
using UnityEngine;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class Collaboration : MonoBehaviour 
{
	public string Address;
	
	private TcpClient Client;
	private Thread MonitorThread;

	void Start () 
	{
		MonitorThread = new Thread(new ThreadStart(ClientThread));
		MonitorThread.Start();
	}

	void OnDestroy()
	{
		if(MonitorThread!=null) MonitorThread.Abort();
	}

	void ClientThread()
	{
		// If connecting fails, the thread waits ten seconds before retrying; if the stream ends or
		// a read fails, it reconnects straight away.
		while(true)
		{
			try
			{
				Client = new TcpClient();
				Client.Connect(IPAddress.Parse(Address), 5225);
				
				try
				{
					Stream s = Client.GetStream();
	 				TextReader sr = new StreamReader (s);
	  				TextWriter sw = new StreamWriter (s);

					while(true)
					{

						var line = sr.ReadLine();
						if(line==null) break;

						var params_list = line.Split('|');

						if(params_list[0] == "HDSK")
						{
							Debug.Log("Logged Into "+params_list[1]+" version "+params_list[2]);
							sw.Flush();
						}

						if(params_list[0] == "USER")
						{
							Debug.Log("Got New User List");
							Debug.Log(line);
						}
					}


				} catch(Exception e) {
					Debug.Log(e.Message+" "+e.StackTrace);
				}
			} catch(Exception e) {
				Debug.Log("Failed. Delaying and trying again. - "+e.Message);
				Thread.Sleep(10000);
			}
		}
	}

}
