using System;
using System.Threading.Tasks;

namespace TelveRix.Services.PipeServer
{
    public interface IPipeServerSvc
    {
        /// <summary>
        /// Raised after a SetSettingsInfoRequest has saved the new settings.
        /// </summary>
        event EventHandler<EventArgs> OnSet;

        bool IsStarted { get; }
        Task Start();
        Task Stop();
    }
}
