/*
 * Kinds of fatal network error, with UNKNOWN as the zero default.
 */
namespace com.torvinex.network
{
	public enum NetworkErrorType
	{
		UNKNOWN = 0,
		DISCONNECT,
		TIMEOUT,
		DECODE		
	}
}
