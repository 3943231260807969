// Stand-in for the game's server, echoing to every client.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

GameServer.Start (int.Parse (args[0]));

public static class GameServer {
	public static int Start (int port) {
		TcpListener listener = new (IPAddress.Loopback, port);
		List<Stream> clients = new ();
		listener.Start ();
		new Thread (() => {
			while (true) {
				Stream client = listener.AcceptTcpClient ().GetStream ();
				lock (clients) {
					clients.Add (client);
				}
				new Thread (() => {
					try {
						while (true) {
							byte[] message = new byte[4];
							client.ReadExactly (message);
							Array.Resize (ref message, 4 + BinaryPrimitives.ReadInt32BigEndian (message));
							client.ReadExactly (message.AsSpan (4));
							lock (clients) {
								foreach (Stream other in clients) {
									try {
										other.Write (message);
									} catch {
									}
								}
							}
						}
					} catch {
					}
				}).Start ();
			}
		}).Start ();
		return ((IPEndPoint) listener.LocalEndpoint).Port;
	}
}
