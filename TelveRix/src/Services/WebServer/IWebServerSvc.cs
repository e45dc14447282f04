/*
 * Lifecycle of the web server: start, stop, and whether it runs.
 */
using System.Threading.Tasks;

namespace TelveRix.Services.WebServer
{
    public interface IWebServerSvc
    {
        bool IsStarted { get; }
        Task Start();
        Task Stop();
    }
}
