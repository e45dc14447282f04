/*
 * Request carrying only its MessageType, with no payload fields.
 */
namespace SylaNix.Types.Messages.Requests
{
    public class GetSettingsInfoRequest : BaseMessage
    {
        public GetSettingsInfoRequest()
        {
            MessageType = "GetSettingsInfoRequest";
        }
    }
}
