/*
 * Request whose SettingsInfo payload carries host and port values, tagged by MessageType.
 */
namespace SylaNix.Types.Messages.Requests
{
    public class SetSettingsInfoRequest : BaseMessage
    {
        public SettingsInfo SettingsInfo { get; set; }

        public SetSettingsInfoRequest()
        {
            MessageType = "SetSettingsInfoRequest";
        }
    }
}
