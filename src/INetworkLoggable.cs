/*
 * Receives network log lines, with errors reported through a separate method.
 */
namespace com.torvinex.network {

	public interface INetworkLoggable {

		void LogNetwork (string message);
        void LogNetworkError(string message);
	}
}
