/*
 * Polls a framed TCP client from the caller's thread. Send only queues a call. Each Update acts on
 * any reader error, marks a finished connect, hands inbound messages to the sent call they answer
 * or to push listeners, writes queued calls and fails when a call has expired. Each Connect starts
 * a background thread that connects and reads frames into a concurrent queue. Disconnect puts
 * unanswered sent calls back at the front of the queue for the next connection.
 */
using com.torvinex.network.proto;
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace com.torvinex.network
{
	public class DalneTec : MonoBehaviour, INetwork, ConnectionInfo
	{
		List<NetworkCall> queue = new ();
		List<NetworkCall> sent = new ();
		/// <summary>
		/// Replaced on each Disconnect. A reader thread keeps its own reference, so a stale
		/// reader's messages and errors are ignored.
		/// </summary>
		ConcurrentQueue<InboundMessage> inbound = new ();
		/// <summary>
		/// Written by the reader thread and acted on by Update.
		/// </summary>
		NetworkErrorType? readError;
		TcpClient client;
		bool paused;
		int uid;

		public NetworkConfiguration Config { get; } = new ();
		public event Action<NetworkResponse> OnPushMessageReceived;
		public NetworkFatalError OnFatalError { get; set; }
		public Action<byte[]> OnSend { get; set; }
		public NetworkListener NetworkListener { get; set; }
		public DateTime LastSendTime { get; private set; }
		public DateTime LastReceiveTime { get; private set; }
		public NetworkState State { get; private set; }
		public ConnectionInfo ConnectionInfo { get { return this; } }
		public int NumberOfRequestsInQueue { get { return queue.Count + sent.Count; } }

		public void Connect () {
			if (State == NetworkState.NotConnected) {
				State = NetworkState.Connecting;
				TcpClient connection = client = new ();
				ConcurrentQueue<InboundMessage> messages = inbound;
				// The client is connected on the reader thread, and Update moves to Connected once
				// client.Connected turns true.
				new Thread (() => Read (connection, messages)) { IsBackground = true }.Start ();
			}
		}

		public void Disconnect () {
			readError = null;
			inbound = new ();
			// Only calls still awaiting a response go back, and they go ahead of newer queued
			// calls, which keeps the send order.
			queue.InsertRange (0, sent.FindAll (call => call.Status == NetworkCallStatus.Sent));
			queue.ForEach (call => call.ResetStatus ());
			sent.Clear ();
			if (State != NetworkState.NotConnected) {
				State = NetworkState.NotConnected;
				client.Close ();
				if (NetworkListener != null) {
					NetworkListener.OnNetworkDisconnected ();
				}
			}
		}

		public void Pause () {
			paused = true;
		}

		public void Resume () {
			paused = false;
		}

		public void Dispose () {
			Disconnect ();
			queue.Clear ();
		}

		public INetworkCall Send (ClientServerMessageHeader header, byte[] payload, INetworkResponseListener messageListener) {
			NetworkCall call = new (payload, header, messageListener, this, ++uid);
			queue.Add (call);
			return call;
		}

		internal void CancelCall (NetworkCall call) {
			queue.Remove (call);
		}

		/// <summary>
		/// Pumps Update every 10 ms until nothing waits to be written, or, with processResponses,
		/// until no response is pending either. Zero or negative seconds return false without
		/// running Update once.
		/// </summary>
		public bool FlushCallsBlocking (float secondsGiven, bool processResponses = false) {
			for (DateTime end = DateTime.UtcNow.AddSeconds (secondsGiven); DateTime.UtcNow < end; Thread.Sleep (10)) {
				Update ();
				if ((processResponses ? NumberOfRequestsInQueue : queue.Count) == 0) {
					return true;
				}
			}
			return false;
		}

		public void Update () {
			if (readError != null) {
				Fail (readError.Value);
			}
			if (State == NetworkState.Connecting && client.Connected) {
				State = NetworkState.Connected;
				if (NetworkListener != null) {
					NetworkListener.OnNetworkConnected ();
				}
			}
			while (!paused && inbound.TryDequeue (out InboundMessage message)) {
				// No match gives null, which Remove rejects, so the message becomes a push.
				message.AssociatedCall = sent.Find (call => call.IsExpectedResponse (message.Message));
				if (sent.Remove (message.AssociatedCall)) {
					message.AssociatedCall.ProcessResponse (message.Message);
				} else if (OnPushMessageReceived != null) {
					OnPushMessageReceived (message.Message);
				}
			}
			while (!paused && State == NetworkState.Connected && queue.Count > 0) {
				NetworkCall call = queue[0];
				queue.RemoveAt (0);
				byte[] bytes = call.PrepareToSend (Config.defaultTimeoutMs);
				// Added to sent before the write, so a failed write leaves it where Disconnect
				// looks for calls to requeue.
				sent.Add (call);
				try {
					client.GetStream ().Write (bytes);
				} catch {
					Fail (NetworkErrorType.DISCONNECT);
					break;
				}
				LastSendTime = DateTime.UtcNow;
				if (OnSend != null) {
					OnSend (bytes);
				}
			}
			if (!paused && sent.Exists (call => call.Status == NetworkCallStatus.Sent && call.ExpiryTime < DateTime.UtcNow)) {
				Fail (NetworkErrorType.TIMEOUT);
			}
		}

		void Read (TcpClient connection, ConcurrentQueue<InboundMessage> messages) {
			NetworkErrorType error = NetworkErrorType.DISCONNECT;
			try {
				connection.Connect (Config.host, Config.port);
				while (true) {
					error = NetworkErrorType.DISCONNECT;
					byte[] bytes = new byte[4];
					connection.GetStream ().ReadExactly (bytes);
					// A frame is a 4-byte big-endian length followed by that many bytes, which
					// start with a 4-byte header length. For example, length 9 and a body of 00 00
					// 00 02, then 2 header bytes and 3 payload bytes, gives the payload
					// bytes[6..].
					bytes = new byte[BinaryPrimitives.ReadInt32BigEndian (bytes)];
					connection.GetStream ().ReadExactly (bytes);
					LastReceiveTime = DateTime.UtcNow;
					// Failures after the body has been read are reported as DECODE, not
					// DISCONNECT.
					error = NetworkErrorType.DECODE;
					int headerLength = BinaryPrimitives.ReadInt32BigEndian (bytes);
					messages.Enqueue (new InboundMessage (new NetworkResponse {
						header = Config.headerExternalizer.GetHeader (bytes, 4, headerLength),
						payload = bytes[(4 + headerLength)..]
					}));
				}
			} catch {
				// After Disconnect the reader's queue is no longer inbound, so closing the socket
				// on purpose raises no error.
				if (messages == inbound) {
					readError = error;
				}
			}
		}

		void Fail (NetworkErrorType error) {
			// Disconnect runs first, so listeners hear the disconnect before the fatal error.
			Disconnect ();
			if (OnFatalError != null) {
				OnFatalError (error);
			}
		}
	}
}
