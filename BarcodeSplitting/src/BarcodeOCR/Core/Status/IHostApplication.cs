using System.Collections.Generic;
using BarcodeOCR.Contracts.Models;

namespace BarcodeOCR.Core.Status
{
    /// <summary>
    /// External interface for the status pipe - allows the server to get access to the current queue data and register for changes in queue related
    /// date
    /// </summary>
    public interface IHostApplication
    {
        /// <summary>
        /// Raised with the whole current queue, not just the change, so listeners can replace what
        /// they show.
        /// </summary>
        event System.EventHandler<EventArgs<Queue<QueueData>>> QueueChanged;
        Queue<QueueData> GetStatusForSpecificQueueElement(string fileName);
    }
}
