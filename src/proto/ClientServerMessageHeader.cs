/*
 * Protobuf header sent ahead of each payload, plus gateway status and client platform codes.
 */
using ProtoBuf;

namespace com.torvinex.network.proto
{
	[ProtoContract]
	public class ClientServerMessageHeader
	{
		/// <summary>
		/// Compared against each response header's token to pair replies with their calls.
		/// </summary>
		[ProtoMember (1)] public string tokenid;
		[ProtoMember (2)] public bool supportsCompression;
	}

    public enum GatewayStatus
	{
		GW_OK =  1,
		GW_ERROR = 2,
		GW_WAIT_AND_RETRY = 3,
		GW_UNDER_MAINTENANCE = 4,
		GW_FORCED_UPGRADE_REQUIRED = 5,
		GW_ACCESS_DENIED = 6,
		GW_NO_HTTP_RESPONSE = 10,
		GW_REDIRECT = 11,
		UNUSED12 = 12,
		UNUSED13 = 13
	}
	public enum Platform
	{
		NA = 0,
		IOS = 1,
		ANDROID = 2,
		WEB = 3,
		WINDOWS_PHONE = 4,
		UNUSED5 = 5,
		UNUSED6 = 6
	}
}
