/*
 * Names the shared cache instance and one key used with it.
 */
namespace SylaNix.Services.Cache.Types
{
    public class Const
    {
        public const string CacheName = "VxCache";
        public const string RespondVxSdkCacheKey = "RespondVxSdkCacheKey";
    }
}
