/*
 * Joins the distinct, non-empty physical addresses of Ethernet and Gigabit Ethernet adapters with
 * commas, in the order the system lists them; with no such adapter the result is an empty string.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace BarcodeSplitting {
    internal partial class SystemInfo {
        /// <summary>
        /// The MAC addresses of the machine's Ethernet adapters, comma-separated.
        /// </summary>
        internal static string GetEthernetMacs() {
            return string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(mac => mac.Length > 0)
                .Distinct());
        }
    }
}
