/*
 * Asynchronous two-way lookup between string IDs and integer sequence IDs, with explicit load and
 * save.
 */
using System.Threading.Tasks;

namespace SylaNix.Services.IdManager {
    public interface IIdManagerSvc {
        Task Load();
        Task Save();
        Task<int> Add(string id);
        Task<int> Get(string id);
        Task<string> Get(int seqId);
    }
}
