/*
 * Holds the client's connection settings and the protobuf-net header codec used for each frame.
 * Also holds the response type and a big-endian int encoder.
 */
using com.torvinex.network.proto;
using ProtoBuf;
using System.IO;

namespace com.torvinex.network
{
	public class NetworkConfiguration
	{
		public string host = "localhost";
		public int port;
		public int defaultTimeoutMs = 10000;
		public bool useCompression;
		public HeaderExternalizer headerExternalizer = new ();
	}

	public class HeaderExternalizer
	{
		public byte[] GetBytes (ClientServerMessageHeader header) {
			MemoryStream stream = new ();
			Serializer.Serialize (stream, header);
			return stream.ToArray ();
		}

		public ClientServerMessageHeader GetHeader (byte[] bytes, int offset, int count) {
			// Reads only count bytes from offset, which leaves the payload after the header
			// untouched.
			return Serializer.Deserialize<ClientServerMessageHeader> (new MemoryStream (bytes, offset, count));
		}
	}

	public class NetworkResponse
	{
		public ClientServerMessageHeader header;
		public byte[] payload;
	}

	public static class NetworkUtils
	{
		public static byte[] intToByteArray (int value) {
			// The most significant byte comes first, so 258 gives 00 00 01 02.
			return new byte[] { (byte) (value >> 24), (byte) (value >> 16), (byte) (value >> 8), (byte) value };
		}
	}
}
