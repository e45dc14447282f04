/*
 * Delegate signature for a notification carrying the new web page value.
 */
namespace SylaNix.Events {
    public delegate void WebPageChangedEvent(string newWebPage);
}
