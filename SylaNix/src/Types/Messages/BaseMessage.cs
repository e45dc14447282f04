/*
 * Base message; each subclass sets MessageType to its own class name, and it is empty here.
 */
namespace SylaNix.Types.Messages
{
    public class BaseMessage
    {
        public string MessageType { get; set; }

        public BaseMessage()
        {
            MessageType = string.Empty;
        }
    }
}
