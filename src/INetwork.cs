using com.torvinex.network.proto;
using System;

namespace com.torvinex.network
{
	public delegate void NetworkFatalError(NetworkErrorType errorType);
	
	public interface INetwork
	{
		void		Connect ();
		void		Disconnect ();
		    
		void		Pause ();
		void		Resume ();

		void 		Dispose ();

		/// <summary>
		/// Sends the request to server. 
		/// </summary>
		/// <returns>The call handle for the queued request.</returns>
		/// <param name="header">Header sent with the message.</param>
		/// <param name="payload">Message you want to send to server.</param>
		/// <param name="messageListener">Listener that receives the response.</param>
		INetworkCall Send (ClientServerMessageHeader header, byte[] payload, INetworkResponseListener messageListener);

		event Action<NetworkResponse> OnPushMessageReceived;

		/// <summary>
		/// Write-only, so callers can assign a handler but never read it back.
		/// </summary>
		NetworkFatalError OnFatalError { 
			set; 
		}

		Action<byte[]> OnSend {
			set;
		}

		NetworkListener NetworkListener { 
			set;
		}

		ConnectionInfo ConnectionInfo {
			get;
		}

		/// <summary>
		/// Blocks for at most secondsGiven; responses are dispatched only when processResponses is
		/// true.
		/// </summary>
		bool FlushCallsBlocking (float secondsGiven, bool processResponses = false);

		int NumberOfRequestsInQueue { 
			get; 
		}
	}
}
