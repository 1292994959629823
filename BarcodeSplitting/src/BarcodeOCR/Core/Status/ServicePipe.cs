using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using BarcodeOCR.Contracts.Models;

namespace BarcodeOCR.Core.Status
{
    /// <summary>
    /// Implements the service contract
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public partial class ServicePipe : ICommunication
    {
        /// <summary>
        /// One shared list for every client, since the service runs as a single instance. It is
        /// locked while it is read or changed; a client that can no longer be reached is removed.
        /// </summary>
        private readonly IList<ICommunicationCallback> callbackChannels;
        private readonly IHostApplication _hostApplication;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServicePipe"/> class.
        /// </summary>
        /// <param name="hostApplication">The host application.</param>
        public ServicePipe(IHostApplication hostApplication)
        {
            callbackChannels = new List<ICommunicationCallback>();
            _hostApplication = hostApplication;
            _hostApplication.QueueChanged += HostApplicationQueueChanged;
        }

        /// <summary>
        /// Hosts the application queue changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="BarcodeOCR.Core.EventArgs{Queue{QueueData}}"/> instance containing the event data.</param>
        private void HostApplicationQueueChanged(object sender, EventArgs<Queue<QueueData>> e)
        {
            // Every registered client gets the full queue each time it changes, in registration
            // order. The clients are copied first, so a registration meanwhile changes no list
            // being read.
            ICommunicationCallback[] clients;
            lock (callbackChannels)
                clients = callbackChannels.ToArray();
            foreach (ICommunicationCallback callbackChannel in clients)
            {
                try
                {
                    // The queue is copied into a list because the callback contract takes a list,
                    // and each client receives its own copy.
                    callbackChannel.QueueChanged(e.Data.ToList());
                }
                catch (Exception)
                {
                    // A client that has gone away is dropped; the others still get the queue.
                    lock (callbackChannels)
                        callbackChannels.Remove(callbackChannel);
                }
            }
        }

        /// <summary>
        /// Registers the client for queue data changes
        /// </summary>
        public void RegisterForQueueChanges()
        {
            // This call only works inside a client request on a duplex channel, because the
            // session supplies the callback channel.
            ICommunicationCallback callbackChannel = OperationContext.Current.GetCallbackChannel<ICommunicationCallback>();
            if (callbackChannel != null)
            {
                lock (callbackChannels)
                    callbackChannels.Add(callbackChannel);
            }
        }
    }
}
