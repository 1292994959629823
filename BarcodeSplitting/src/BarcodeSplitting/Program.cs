using System.Threading;

namespace BarcodeSplitting
{
    internal static class Program
    {
        /// <summary>
        /// Starts the service. The watchers and timers work on their own threads, so the main
        /// thread only keeps the process alive.
        /// </summary>
        private static void Main()
        {
            StartupTasks.RunStartup();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
