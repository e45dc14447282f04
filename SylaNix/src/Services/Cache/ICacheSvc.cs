/*
 * Asynchronous keyed cache holding typed values, with and without expiration, and able to clear
 * everything.
 */
using System.Threading.Tasks;

namespace SylaNix.Services.Cache {
    public interface ICacheSvc {
        Task AddOrUpdate<T>(string key, T data);
        Task AddOrUpdateNoExpiration<T>(string key, T data);
        Task<T> Get<T>(string key);
        Task Clear();
    }
}
