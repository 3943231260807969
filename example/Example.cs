/*
 * Connects a DalneTec client to the local port given as the first argument and queues each further
 * argument as a UTF-8 request. It then pumps Update every 16 ms for 300 frames, about five
 * seconds, before disposing.
 */
#:project ../src/Network.csproj
using com.torvinex.network;
using com.torvinex.network.proto;
using System.Text;

DalneTec network = new ();
network.Config.port = int.Parse (args[0]);
network.OnFatalError = error => Console.WriteLine (error);
network.OnPushMessageReceived += response => Console.WriteLine ("push " + Encoding.UTF8.GetString (response.payload));
network.Connect ();
foreach (string message in args[1..]) {
	network.Send (new ClientServerMessageHeader (), Encoding.UTF8.GetBytes (message), new Answer ());
}
for (int frame = 0; frame < 300; frame++) {
	// Answers and push messages are only delivered inside Update.
	network.Update ();
	Thread.Sleep (16);
}
network.Dispose ();

class Answer : INetworkResponseListener {
	public int TimeoutMilliseconds { get; }
	public void OnNetworkResponse (NetworkResponse response) {
		Console.WriteLine ("answer " + Encoding.UTF8.GetString (response.payload));
	}
}
