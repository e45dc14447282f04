/*
 * Named-pipe settings, where server "." is the local machine, plus a lifetime-manager name.
 */
namespace SylaNix.Types
{
    public class Const
    {
        public const string PipeServerName = ".";
        public const string PipeName = "ZalriRenMiddlewarePipe";
        public const string TransientLifetime = "TransientLifetimeManager";
    }
}
