/*
 * Delegate signature for reporting a failed URL with an error code and text.
 */
namespace SylaNix.Events {
    public delegate void ErrorEvent(string failedUrl, string errorCode, string errorText);
}
