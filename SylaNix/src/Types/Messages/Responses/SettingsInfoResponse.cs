/*
 * Response carrying a SettingsInfo, tagged "SettingsInfoResponse" in MessageType.
 */
namespace SylaNix.Types.Messages.Responses
{
    public class SettingsInfoResponse : BaseMessage
    {
        public SettingsInfo SettingsInfo { get; set; }

        public SettingsInfoResponse()
        {
            MessageType = "SettingsInfoResponse";
        }
    }
}
