using System.ServiceModel;

namespace BarcodeOCR.Core.Status
{
    /// <summary>
    /// Define WCF service contract for status TCP duplex pipe - client calls are defined here
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ICommunicationCallback))]
    public interface ICommunication
    {
        /// <summary>
        /// Registers the client for queue data changes
        /// </summary>
        [OperationContract]
        void RegisterForQueueChanges();

        /// <summary>
        /// Gets the queue data for a specific element
        /// </summary>
        /// <param name="fileName">Client will subscribe to queue data for this file</param>
        [OperationContract]
        void GetStatusForSpecificQueueElement(string fileName);
    }
}
