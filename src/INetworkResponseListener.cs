/*
 * Receives a call's response and supplies that call's timeout in milliseconds.
 */
namespace com.torvinex.network
{
	public interface INetworkResponseListener
	{
		void OnNetworkResponse (NetworkResponse response);

		int TimeoutMilliseconds { 
			get;
		}
	}
}
