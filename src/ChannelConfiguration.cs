/*
 * Holds the port and security flag for one server channel; a new instance starts with port -1 and
 * unsecured.
 */
using System.Security.Cryptography.X509Certificates;

namespace TalleRia.InterActive.Internal
{
    public class ChannelConfiguration
    {
        public int m_iPort;
        public bool m_bSecured;

        public ChannelConfiguration()
        {
            m_iPort = -1;
            m_bSecured = false;
        }
    }
}
