/*
 * Runs one DalneTec client through a timeout, a dropped connection, a refused connect and an echo
 * server. The test class is every listener, so each callback appends to heard, and one final
 * comparison checks the order of all events.
 */
using com.torvinex.network;
using com.torvinex.network.proto;
using System.Net;
using System.Net.Sockets;
using Xunit;

public class NetworkTests : INetworkResponseListener, NetworkListener {
	string heard = "";
	public int TimeoutMilliseconds { get; set; }
	public void OnNetworkResponse (NetworkResponse response) { heard += response.payload[0] + " "; }
	public void OnNetworkConnected () { heard += "connected "; }
	public void OnNetworkDisconnected () { heard += "disconnected "; }

	DalneTec Connect (int port) {
		DalneTec network = new ();
		network.Config.port = port;
		network.NetworkListener = this;
		network.OnFatalError = error => heard += error + " ";
		network.OnPushMessageReceived += response => heard += "push " + response.payload[0] + " ";
		network.Connect ();
		return network;
	}

	INetworkCall Send (DalneTec network, byte payload) {
		return network.Send (new ClientServerMessageHeader (), [payload], this);
	}

	/// <summary>
	/// Runs up to 500 rounds of 10 ms. Stopping early without the text is caught only by the final
	/// assert.
	/// </summary>
	void Until (DalneTec network, string text) {
		for (int i = 0; i < 500 && !heard.EndsWith (text); i++) {
			network.Update ();
			Thread.Sleep (10);
		}
	}

	[Fact]
	public void AClientThroughItsLife () {
		// Accepts the connection but never answers, so the sent calls expire.
		TcpListener silent = new (IPAddress.Loopback, 0);
		silent.Start ();
		DalneTec network = Connect (((IPEndPoint) silent.LocalEndpoint).Port);
		TimeoutMilliseconds = 300;
		Send (network, 1);
		Send (network, 2);
		Until (network, "TIMEOUT ");
		network.OnSend = bytes => silent.Stop ();
		network.Connect ();
		Until (network, "DISCONNECT ");
		network.Connect ();
		network.FlushCallsBlocking (0.1f);
		int port = GameServer.Start (0);
		DalneTec other = Connect (port);
		// While paused, the second client still connects but keeps the echoed frames queued until
		// Resume, when they arrive as pushes.
		other.Pause ();
		Until (other, "connected ");
		network.Config.port = port;
		network.Connect ();
		Send (network, 0).Cancel ();
		// The server echoes to every client, so calls 1 and 2, requeued after each failure, get
		// their answers here.
		Assert.True (network.FlushCallsBlocking (5, true));
		Thread.Sleep (100);
		other.Update ();
		Send (network, 0);
		network.Dispose ();
		Assert.Equal (0, network.NumberOfRequestsInQueue);
		other.Resume ();
		Until (other, "push 2 ");
		network.Update ();
		Assert.Equal ("connected disconnected TIMEOUT connected disconnected DISCONNECT disconnected DISCONNECT connected connected 1 2 disconnected push 1 push 2 ", heard);
	}
}
