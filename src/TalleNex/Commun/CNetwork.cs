/*
 * Lists the IPv4 addresses of Ethernet and Wi-Fi interfaces that are up and reports the first one
 * as this machine's address, also kept in monAdresseIP. IPv6 addresses and other interface types
 * are skipped, and the result is "" when no match exists.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace TalleNex.commun
{
    public static  class CNetwork
    {
        static List<IPAddress> listeIP = new List<IPAddress>();
        public static  string monAdresseIP = "";
        public static string myIP() 
        {
            //récupération des ip 
            NetworkInterface[] listInterface = NetworkInterface.GetAllNetworkInterfaces();
            // Resetting both keeps an address from an earlier call from surviving a call that
            // finds none.
            listeIP.Clear();
            monAdresseIP = "";
            //parcourir les interfaces et rechercher les interfaces actives ethernet et wifi
            foreach (NetworkInterface item in listInterface)
            {
                if ((item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                    || item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    && item.OperationalStatus == OperationalStatus.Up)
                {
                    UnicastIPAddressInformationCollection listeAdrressesIP = item.GetIPProperties().UnicastAddresses;
                    foreach (UnicastIPAddressInformation item2 in listeAdrressesIP)
                    {
                        if (item2.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            listeIP.Add(item2.Address);
                        }
                    }
                }
            }
            if (listeIP.Count > 0)
            {
                // "First" follows the order GetAllNetworkInterfaces returns, so with Wi-Fi and
                // Ethernet both up, that order decides.
                monAdresseIP = listeIP[0].ToString();
            }
            return monAdresseIP;
        }
    }
}
