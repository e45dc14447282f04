/*
 * Event argument type with no data, raised through OnSet after settings are stored.
 */
using System;

namespace TelveRix.Services.PipeServer.Types
{
    internal class SetSettingsEventArgs : EventArgs
    {
        public SetSettingsEventArgs() : base()
        {
        }
    }
}
