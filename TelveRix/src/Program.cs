namespace TelveRix
{
    using System;
    using System.ServiceProcess;

    /// <summary>
    /// The main class.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Main function.
        /// </summary>
        private static void Main()
        {
            // Any command line containing "debug" in any letter case, including in the executable
            // path, runs in the console instead of as a Windows service.
            if (Environment.CommandLine.ToLowerInvariant().Contains("debug"))
            {
                // When we are in debug mode, we just want to start up and not block
                new ZalriRenMiddleware().OnDebugStart();
                return;
            }

            // This is standard, you shouldn't need to modify the below.
            ServiceBase[] ServicesToRun = { new ZalriRenMiddleware() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
