/*
 * Pairs a network interface's name with an IP address and stores both exactly as passed.
 */
using System.Net;

public class NetworkInterfaceData
{
    public string InterfaceName = default;
    public IPAddress IpAddress = null;

    public NetworkInterfaceData(string InterfaceName, IPAddress IpAddress)
    {
        this.InterfaceName = InterfaceName;
        this.IpAddress = IpAddress;
    }
}
