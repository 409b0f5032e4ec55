using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace TalleRia.InterActive.Internal
{
    public static class DataSyncHelper
    {
        public static string TrunctedAddress(string address)
        {
            if (!IsHTTPS(address) && !IsTCP(address) && !IsHTTP(address))
                return address;
            return address.Substring(address.IndexOfAny("\\/".ToCharArray()) + 2);
        }

        public static string AddressWithoutPort(string address)
        {
            try
            {
                return address.Remove(address.LastIndexOf(':', address.Length - 1, TrunctedAddress(address).Length));
            }
            catch
            {
                return address;
            }
        }
        public static string BaseAddress(string address)
        {
            string truncatedAddress = TrunctedAddress(address);
            try
            {
                // Keeps the text before the first colon, e.g. host; with no colon, Substring
                // throws and the whole stripped address, path included, is returned.
                return truncatedAddress.Substring(0, truncatedAddress.IndexOf(':'));
            }
            catch
            {
                return truncatedAddress;
            }
        }
        public static bool IsHTTPS(string address)
        {
            return address.StartsWith("https:\\\\", StringComparison.InvariantCultureIgnoreCase) ||
                address.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool IsHTTP(string address)
        {
            return address.StartsWith("http:\\\\", StringComparison.InvariantCultureIgnoreCase) ||
                address.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool IsTCP(string address)
        {
            return address.StartsWith("net.tcp:\\\\", StringComparison.InvariantCultureIgnoreCase) ||
                address.StartsWith("net.tcp://", StringComparison.InvariantCultureIgnoreCase) ||
                address.StartsWith("tcp:\\\\", StringComparison.InvariantCultureIgnoreCase) ||
                address.StartsWith("tcp://", StringComparison.InvariantCultureIgnoreCase);
        }
        public static int Port(string address)
        {
            try
            {
                string s = TrunctedAddress(address);
                // Parses everything after the first colon, so host:8085 gives 8085 but
                // host:8085/Svc fails to parse; every failure, a null address included, becomes
                // ArgumentException.
                return int.Parse(s.Substring(s.IndexOf(':') + 1));
            }
            catch
            {
                throw (new ArgumentException("Incorrect port number"));
            }
        }
    }
}
