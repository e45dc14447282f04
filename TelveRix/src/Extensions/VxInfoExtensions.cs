/*
 * Copies host, username and password into Credentials; the port and the auth token are dropped.
 */
using SylaNix.Serializable.Types;
using SylaNix.Services.VxSdk.Types;

namespace TelveRix.Extensions
{
    public static class VxInfoExtensions
    {
        public static Credentials ToCredentials(this VxInfo me)
        {
            return new Credentials { Host = me.Host, Username = me.Username, Password = me.Password };
        }
    }
}
