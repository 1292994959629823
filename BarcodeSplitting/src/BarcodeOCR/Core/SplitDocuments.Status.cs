using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Core.Status;

namespace BarcodeOCR.Core
{
    /// <summary>
    /// The queue as the status endpoint (<see cref="ServicePipe"/>) sees it.
    /// </summary>
    public partial class SplitDocuments : IHostApplication
    {
        public event EventHandler<EventArgs<Queue<QueueData>>> QueueChanged;

        /// <summary>
        /// The queued entries whose file name matches the given file name (or path's file name).
        /// </summary>
        public Queue<QueueData> GetStatusForSpecificQueueElement(string fileName)
        {
            lock (_splitDocumentsQueue)
            {
                return new Queue<QueueData>(_splitDocumentsQueue.ToArray().Cast<QueueData>()
                    .Where(q => string.Equals(Path.GetFileName(q.FilePath), Path.GetFileName(fileName), StringComparison.OrdinalIgnoreCase)));
            }
        }

        /// <summary>
        /// Raises <see cref="QueueChanged"/> with the whole queue. A listener that fails is only
        /// logged, so processing goes on.
        /// </summary>
        private void OnQueueChanged()
        {
            EventHandler<EventArgs<Queue<QueueData>>> handler = QueueChanged;
            if (handler == null)
                return;
            try
            {
                Queue<QueueData> queue;
                lock (_splitDocumentsQueue)
                {
                    queue = new Queue<QueueData>(_splitDocumentsQueue.ToArray().Cast<QueueData>());
                }
                handler(this, new EventArgs<Queue<QueueData>>(queue));
            }
            catch (Exception ex)
            {
                Logger.Warn("Sending the queue to the status clients failed: " + ex.Message);
            }
        }
    }
}
