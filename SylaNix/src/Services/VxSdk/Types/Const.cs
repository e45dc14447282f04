/*
 * Fixed VX SDK values: the credentials for IsServerAvailable's probe login, the key given to each
 * VXSystem, an encoding id, and the Respond situation's type and name.
 */
namespace SylaNix.Services.VxSdk.Types
{
    public class Const
    {
        public const string TestConnectionUsername = "Username";
        public const string TestConnectionPassword = "Password";
        public const string VxSdkKey = "YOUR_VXSDK_KEY";
        public const string PrimaryDataEncodingId = "primary";
        public const string RespondSituationType = "external/ZalriRen/Respond";
        public const string RespondSituationName = "ZalriRen Respond";
    }
}
