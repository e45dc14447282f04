/*
 * Holds one live-stream endpoint string under the JSON key endpoint.
 */
namespace TelveRix.Types.ZalriRen
{
    public class BCLiveEndpoint
    {
        public string endpoint { get; set; }
    }
}
