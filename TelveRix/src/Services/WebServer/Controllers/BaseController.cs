namespace TelveRix.Services.WebServer.Controllers
{
    using System.Linq;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Threading.Tasks;
    using System.Web.Http;
    using SylaNix.Services.Cache;
    using SylaNix.Services.VxSdk;
    using TelveRix.Extensions;
    using TelveRix.Types.ZalriRen;
    using Microsoft.Owin.Security;
    using NLog;
    using static TelveRix.Services.WebServer.Types.Const;
    using CacheConst = SylaNix.Services.Cache.Types.Const;

    /// <summary>
    /// Provides common functionality for all of our controllers.
    /// </summary>
    public abstract class BaseController : ApiController
    {
        /// <summary>
        /// The cache holding VxSdk sessions.
        /// </summary>
        protected ICacheSvc _cache;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cache"></param>
        public BaseController(ICacheSvc cache)
        {
            _cache = cache;
        }

        /// <summary>
        /// Gets the VxSdk object through the AuthenticationTicket if logged in.
        /// </summary>
        /// <returns></returns>
        protected async Task<IVxSdkSvc> GetVxSdk()
        {
            IVxSdkSvc vxSdk = null;

            if (Request != null)
            {
                var sid = Request.GetOwinContext().Authentication.User.FindFirst(ClaimTypes.Sid);
                if (sid != null)
                {
                    vxSdk = await _cache.Get<IVxSdkSvc>(sid.Value);
                }
            }

            return vxSdk;
        }

        /// <summary>
        /// Gets the VxSdk object used for Respond situations.
        /// </summary>
        /// <returns></returns>
        protected async Task<IVxSdkSvc> GetRespondVxSdk()
        {
            return await _cache.Get<IVxSdkSvc>(CacheConst.RespondVxSdkCacheKey);
        }

        /// <summary>
        /// Retrieves a query parameter from the OWIN HTTP request.
        /// </summary>
        /// <param name="key"> The key. </param>
        /// <returns> The parameter value (or null). </returns>
        protected string GetQueryParameter(string key)
        {
            return Request.GetOwinContext().Request.Query.Get(key);
        }
    }
}
