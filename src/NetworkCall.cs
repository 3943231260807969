/*
 * Represents one request from queueing to reply, and builds the length-prefixed frame that is sent
 * for it. PrepareToSend marks the call Sent, sets its expiry and serializes the header ahead of
 * the payload. IsExpectedResponse pairs a response with the call by token id. ProcessResponse then
 * passes it to the listener unless the call was cancelled. ResetStatus puts a call back to Queued,
 * and InboundMessage links a received response to its call.
 */
using com.torvinex.network.proto;
using System;

namespace com.torvinex.network
{
	public enum NetworkCallStatus {

		Queued,
		Sent,
		Received,
		Cancelled
	}

	public interface INetworkCall {

		NetworkCallStatus Status {
			get;
		}

		void Cancel();
	}

	internal class NetworkCall : INetworkCall
	{
		private byte[] payload;
		private ClientServerMessageHeader header;
		private INetworkResponseListener responseListener;

		private DalneTec network;
		int uid;

		public NetworkCall(byte[] payload, ClientServerMessageHeader header, INetworkResponseListener responseListener, DalneTec network, int uid)
		{
			this.payload = payload;
			this.header = header;
			this.responseListener = responseListener;
			this.network = network;
			this.uid = uid;
		}

		#region INetworkCall implementation

		public NetworkCallStatus Status {
			get;
			private set;
		}

		public DateTime ExpiryTime {
			get;
			private set;
		} 

		#endregion

		public byte[] PrepareToSend(int defaultTimeOutMs)
		{
			EnsureTokenName ();
			Status = NetworkCallStatus.Sent;
			// A positive listener timeout wins; zero or negative falls back to the default, so a
			// listener value of 0 with a default of 5000 gives an expiry five seconds from now.
			int tempTimeout = (responseListener != null) ? responseListener.TimeoutMilliseconds : defaultTimeOutMs;
			ExpiryTime = DateTime.UtcNow.AddMilliseconds(tempTimeout>0?tempTimeout:defaultTimeOutMs);
			NetworkConfiguration netConfig = network.Config;
			header.supportsCompression = netConfig.useCompression;
			byte[] headerbytes = netConfig.headerExternalizer.GetBytes (header);
			byte[] headerLengthBytes = NetworkUtils.intToByteArray(headerbytes.Length);
			// The total counts the header-length prefix, header and payload but not its own
			// prefix, so the buffer below adds that prefix's length on top.
			int totallength = headerLengthBytes.Length + headerbytes.Length + payload.Length;
			byte[] totallengthbytes = NetworkUtils.intToByteArray (totallength);


			byte[] byteBuffer = new byte[totallengthbytes.Length + totallength];
			int nextIndex = 0;
			Buffer.BlockCopy (totallengthbytes, 0, byteBuffer, nextIndex, totallengthbytes.Length);
			nextIndex += totallengthbytes.Length;
			Buffer.BlockCopy (headerLengthBytes, 0, byteBuffer, nextIndex, headerLengthBytes.Length);
			nextIndex += headerLengthBytes.Length;
			Buffer.BlockCopy (headerbytes, 0, byteBuffer, nextIndex, headerbytes.Length);
			nextIndex += headerbytes.Length;

			Buffer.BlockCopy (payload, 0, byteBuffer, nextIndex, payload.Length);
			return byteBuffer;
		}

		/// <summary>
		/// Builds a token from the listener type, uid and current ticks only when none exists, so
		/// repeated calls keep one token.
		/// </summary>
		private void EnsureTokenName() {
			if (string.IsNullOrEmpty (header.tokenid)) {
				string listenerName = responseListener != null ? responseListener.GetType ().FullName : "unknown";
				header.tokenid = listenerName + "-" + uid + "-" + DateTime.UtcNow.Ticks;
			}
		}

		public string GetTokenName ()
		{
			EnsureTokenName ();
			return header.tokenid;
		}

		public bool IsExpectedResponse (NetworkResponse response) {
			// Plain string equality, so two null token ids also match.
			return header.tokenid == response.header.tokenid;
		}

		public void ProcessResponse(NetworkResponse response) {
			// A cancelled call, or a null response, leaves the status unchanged and notifies no
			// one.
			if (Status != NetworkCallStatus.Cancelled && response != null) {
				Status = NetworkCallStatus.Received;
				if (responseListener != null) {
					responseListener.OnNetworkResponse (response);
				}
			}
		}

		public void ResetStatus() {
			Status = NetworkCallStatus.Queued;
		}

		public void Cancel() {
			Status = NetworkCallStatus.Cancelled;
			// The network is asked to drop the call only when the reference tests true.
			if (network) {
				network.CancelCall (this);
			}
		}
	}

	internal class InboundMessage {

		public NetworkResponse Message;
		public NetworkCall AssociatedCall;

		public InboundMessage(NetworkResponse response) {
			this.Message = response;
		}

	}
}
