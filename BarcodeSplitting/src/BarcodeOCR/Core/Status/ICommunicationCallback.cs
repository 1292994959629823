using System.Collections.Generic;
using System.ServiceModel;
using BarcodeOCR.Contracts.Models;

namespace BarcodeOCR.Core.Status
{
    /// <summary>
    /// Service contract for client application - these are the methods that the client will implement - the services call these methods in order to update
    /// the client application
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ICommunicationCallback
    {
        /// <summary>
        /// Called when the queue has changed - update the client display
        /// </summary>
        /// <param name="queueEntries"></param>
        [OperationContract(IsOneWay = true)]
        void QueueChanged(List<QueueData> queueEntries);
    }
}
