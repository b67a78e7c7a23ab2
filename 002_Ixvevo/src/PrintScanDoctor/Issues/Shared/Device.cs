/*
 * Groups identity and addressing details about one device into a single object. All members are
 * plain settable properties with no validation or behavior, so any of them may be left null or
 * zero by whoever fills it.
 */
namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    class Device
    {
        internal string ModelName { get; set; }
        internal string FullName { get; set; }
        internal string SerialNumber { get; set; }
        internal string IpAddress { get; set; }
        internal string Ipv6Address { get; set; }
        internal string Ipv4Address { get; set; }
        internal string HostName { get; set; }
        internal string MdnsHostName { get; set; }
        internal string ContainerId { get; set; }
        internal uint VendorId { get; set; }
        internal uint ProductId { get; set; }
        internal string VidPidString { get; set; }
        internal Enums.DeviceConnectionType ConnectionType { get; set; }
    }
}
