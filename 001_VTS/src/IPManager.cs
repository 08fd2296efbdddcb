/*
 * Lists this machine's non-loopback IPv4 and IPv6 addresses and turns them into a text block with
 * bold headers for display. GetIP1 reads the addresses DNS returns for the host's own name. GetIP2
 * walks the network interfaces that are up and are of Ethernet or Wi-Fi type. Both return null
 * only when they caught an exception, and an empty list when nothing matched.
 * GetFormattedIPListString relies on that difference: it calls GetIP1 for each family and uses
 * GetIP2 only for a family whose GetIP1 result was null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

public class IPManager
{
    public const string LOOPBACK_127_0_0_1 = "127.0.0.1";
    public static readonly string[] loopback = { "::1", "localhost", "127.0.0.1" };

    /// <summary>
    /// Gets the network IP. (1st version)
    /// </summary>
    /// <param name="addressFam">IPv4 or IPv6</param>
    /// <returns></returns>
    public static List<IPAddress> GetIP1(ADDRESSFAM addressFam)
    {
        List<IPAddress> addrList = new List<IPAddress>();

        // Just like NetworkInterface.GetAllNetworkInterfaces() but for platforms that don't have this call (e.g. Universal Windows Platform)
        try
        {
            // Resolves the host's own name to get every address the resolver knows for it; a
            // failed lookup throws and lands in the catch below.
            IPAddress[] addr = Dns.GetHostEntry(Dns.GetHostName()).AddressList;


            for (int i = 0; i < addr.Length; i++)
            {
                IPAddress ipv6 = addr[i];
                string ipStringv6 = ipv6.ToString();
                // Link-local IPv6 addresses (fe80::/10) are dropped whatever family was requested,
                // and addresses of any family other than IPv4 or IPv6 fall through both branches.
                if (ipv6.AddressFamily == AddressFamily.InterNetworkV6 && ipv6.IsIPv6LinkLocal == false)
                {
                    if ((addressFam == ADDRESSFAM.Any || addressFam == ADDRESSFAM.IPv6) && Array.IndexOf(loopback, ipStringv6) == -1)
                    {
                        addrList.Add(addr[i]);
                    }
                }
                else if (ipv6.AddressFamily == AddressFamily.InterNetwork) //IPv4
                {
                    if (addressFam == ADDRESSFAM.Any || addressFam == ADDRESSFAM.IPv4)
                    {
                        if (Array.IndexOf(loopback, ipStringv6) == -1)
                        {
                            addrList.Add(addr[i]);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Returning null instead of the partial list marks the lookup as failed, which is what
            // makes GetFormattedIPListString try GetIP2 for this family.
            UnityEngine.Debug.LogError("Exception (IP-1) while trying to get IPs for type: " + addressFam.ToString());
            UnityEngine.Debug.LogError(e.Message + "\n" + e.StackTrace);
            return null;
        }

        return addrList;
    }


    /// <summary>
    /// Gets the network IP. (2nd version)
    /// </summary>
    /// <param name="addressFam">IPv4 or IPv6</param>
    /// <returns></returns>
    public static List<IPAddress> GetIP2(ADDRESSFAM addressFam)
    {
        List<IPAddress> addrList = new List<IPAddress>();

        // Returns an empty list, not null, on smartphones, so the caller treats this as having no
        // addresses rather than as a failure.
        if (PlatformHelper.IsSmartphone)
        {
            // We don't want to scan on mobile. Ethernet USB support iOS is handled differently.
            return addrList;
        }

        // When the OS reports no IPv6 support, an IPv6 request ends here with an empty list
        // instead of enumerating interfaces.
        if (addressFam == ADDRESSFAM.IPv6 && !Socket.OSSupportsIPv6)
        {
            return addrList;
        }

        try
        {
            foreach (NetworkInterface nwIface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Connection via LAN is sometimes "Ethernet" and sometimes "GigabitEthernet" on Mac

                NetworkInterfaceType type_LAN = NetworkInterfaceType.Ethernet;
                NetworkInterfaceType type_WiFi = NetworkInterfaceType.Wireless80211;

                // Only Ethernet and Wireless80211 interfaces that are up are read, so loopback,
                // tunnel and other interface types add nothing.
                if (nwIface.NetworkInterfaceType == type_LAN || nwIface.NetworkInterfaceType == type_WiFi)
                {
                    if (nwIface.OperationalStatus == OperationalStatus.Up)
                    {
                        foreach (UnicastIPAddressInformation ipAddressInfo in nwIface.GetIPProperties().UnicastAddresses)
                        {
                            if (addressFam == ADDRESSFAM.IPv4)
                            {
                                //IPv4
                                if (ipAddressInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    if (Array.IndexOf(loopback, ipAddressInfo.Address.ToString()) == -1)
                                    {
                                        addrList.Add(ipAddressInfo.Address);
                                    }
                                }
                            }
                            else if (addressFam == ADDRESSFAM.IPv6)
                            {
                                //IPv6
                                if (ipAddressInfo.Address.AddressFamily == AddressFamily.InterNetworkV6
                                    && ipAddressInfo.Address.IsIPv6LinkLocal == false)
                                {   //don't send linklocal, e.g. fe80

                                    if (Array.IndexOf(loopback, ipAddressInfo.Address.ToString()) == -1)
                                    {
                                        addrList.Add(ipAddressInfo.Address);
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Exception (IP-2) while trying to get IPs for type: " + addressFam.ToString());
            UnityEngine.Debug.LogError(e.Message + "\n" + e.StackTrace);
            return null;
        }

        return addrList;
    }

    public static string GetFormattedIPListString()
    {
        // Try IPInformation List (1st approach)
        List<IPAddress> IPv4Addresses = GetIP1(ADDRESSFAM.IPv4);
        // Each family is looked up and falls back on its own, so a failure for IPv6 does not
        // discard a working IPv4 result.
        List<IPAddress> IPv6Addresses = GetIP1(ADDRESSFAM.IPv6);

        if (IPv4Addresses == null)
        {
            // In case this approach fails try the second one
            IPv4Addresses = GetIP2(ADDRESSFAM.IPv4);
        }

        if (IPv6Addresses == null)
        {
            // In case this approach fails try the second one
            IPv6Addresses = GetIP2(ADDRESSFAM.IPv6);
        }

        // Make empty ones if we failed.
        if (IPv4Addresses == null)
        {
            // Once both attempts have failed, the family becomes an empty list, so the Count
            // checks below never see null.
            IPv4Addresses = new List<IPAddress>();
        }

        if (IPv6Addresses == null)
        {
            IPv6Addresses = new List<IPAddress>();
        }

        // Could do some fancier formatting here in the future but for now just a simple list
        string formattedIPs = string.Empty;
        // The b tags are rich-text bold markup for the UI label; each address adds its own line
        // under the header.
        string IPv4String = "<b>IPv4:</b>\n";
        string IPv6String = "<b>IPv6:</b>\n";

        foreach (IPAddress IPv4 in IPv4Addresses)
        {
            IPv4String += IPv4 + "\n";
        }

        foreach (IPAddress IPv6 in IPv6Addresses)
        {
            IPv6String += IPv6 + "\n";
        }

        // A family with no addresses is replaced by its no_ip string instead of a bare header, and
        // the two parts are always joined by a newline.
        if (IPv4Addresses.Count == 0 && IPv6Addresses.Count > 0)
        {
            formattedIPs = L.GetString("no_ip_v4") + "\n" + IPv6String;
        }
        else if (IPv4Addresses.Count > 0 && IPv6Addresses.Count == 0)
        {
            formattedIPs = IPv4String + "\n" + L.GetString("no_ip_v6");
        }
        else if (IPv4Addresses.Count == 0 && IPv6Addresses.Count == 0)
        {
            formattedIPs = L.GetString("no_ip_v4") + "\n" + L.GetString("no_ip_v6");
        }
        else
        {
            formattedIPs = IPv4String + "\n" + IPv6String;
        }

        return formattedIPs;
    }


    public enum ADDRESSFAM
    {
        IPv4 = 0,
        IPv6 = 1,
        Any = 2
    }
}
