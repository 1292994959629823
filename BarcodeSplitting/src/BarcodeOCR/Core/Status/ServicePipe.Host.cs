using System;
using System.Linq;
using System.ServiceModel;
using BarcodeSplitting;
using NLog;

namespace BarcodeOCR.Core.Status
{
    public partial class ServicePipe
    {
        /// <summary>
        /// The address when the StatusEndpointAddress setting is empty: this machine only.
        /// </summary>
        internal const string DefaultAddress = "net.tcp://localhost:8745/BarcodeOCR/Status";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The open status endpoint, kept for the life of the process.
        /// </summary>
        private static ServiceHost _serviceHost;

        /// <summary>
        /// Answers the caller through its callback channel with the queue entries of the file.
        /// </summary>
        public void GetStatusForSpecificQueueElement(string fileName)
        {
            ICommunicationCallback callbackChannel = OperationContext.Current.GetCallbackChannel<ICommunicationCallback>();
            if (callbackChannel != null)
            {
                callbackChannel.QueueChanged(_hostApplication.GetStatusForSpecificQueueElement(fileName).ToList());
            }
        }

        /// <summary>
        /// Opens the status endpoint (WCF duplex over net.tcp, no security) for the host
        /// application at the address of the StatusEndpointAddress setting. A failure is logged
        /// and the service goes on without it.
        /// </summary>
        internal static void Open(IHostApplication hostApplication)
        {
            string address = AppSettings.readGlobalSettings("StatusEndpointAddress");
            if (string.IsNullOrEmpty(address))
                address = DefaultAddress;
            try
            {
                ServiceHost serviceHost = new ServiceHost(new ServicePipe(hostApplication), new Uri(address));
                serviceHost.AddServiceEndpoint(typeof(ICommunication), new NetTcpBinding(SecurityMode.None), "");
                serviceHost.Open();
                _serviceHost = serviceHost;
                Logger.Info("Status endpoint opened at " + address);
            }
            catch (Exception ex)
            {
                Logger.Error("Status endpoint at " + address + " could not be opened: " + ex.Message);
            }
        }
    }
}
