/*
 * Callbacks for connect and disconnect events, plus the three connection states.
 */
namespace com.torvinex.network {

	public interface NetworkListener {

		void OnNetworkConnected();

		void OnNetworkDisconnected ();
	}


	public enum NetworkState {
		NotConnected,
		Connecting,
		Connected
	}
}
