/*
 * Returns the text form of a local unicast address of the requested family by scanning every
 * network interface. Each match overwrites the previous one, so the result is the last matching
 * address found, or an empty string if there is none.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;

public enum ADDRESSFAM
{
    IPv4, IPv6
}
public class IPManager
{
    public static string GetIP(ADDRESSFAM Addfam)
    {
        //Return null if ADDRESSFAM is Ipv6 but Os does not support it
        if (Addfam == ADDRESSFAM.IPv6 && !Socket.OSSupportsIPv6)
        {
            // If IPv6 is requested on a system without IPv6 support, the result is null rather
            // than an empty string, so callers need to handle both.
            return null;
        }

        string output = "";

        foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
        {
            foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
            {
                if (Addfam == ADDRESSFAM.IPv4)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        // Overwrites any earlier match instead of returning it.
                        output = ip.Address.ToString();
                    }
                }
                else if (Addfam == ADDRESSFAM.IPv6)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        output = ip.Address.ToString();
                    }
                }
            }
        }
        return output;
    }
}
