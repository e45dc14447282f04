/*
 * Lifecycle of the manager service: start, stop, and whether it runs.
 */
using System.Threading.Tasks;

namespace TelveRix.Services.Manager
{
    public interface IManagerSvc
    {
        bool IsStarted { get; }
        Task Start();
        Task Stop();
    }
}
