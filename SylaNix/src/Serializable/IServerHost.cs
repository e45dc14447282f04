/*
 * Contract for a server host that is given a client host and publishes page-change and error
 * notifications.
 */
namespace SylaNix.Serializable {
    public interface IServerHost {
        IClientHost ClientHost { set; }
        void PublishWebPageChanged(string newWebPage);
        void PublishError(string failedUrl, string errorCode, string errorText);
    }
}
