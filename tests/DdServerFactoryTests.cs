/*
 * Runs one unsecured host of TestService on a fixed port and checks that data and arguments cross
 * the channel and that the host stops serving after Close. The assembly attribute turns off
 * parallel runs for all test classes, since several bind fixed ports and one sets a process-wide
 * environment variable.
 */
using System;
using System.ServiceModel;
using TalleRia.InterActive.Internal;
using TalleRia.Interop.SmIa;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    public class DdServerFactoryTests
    {
        [Fact]
        public void UnsecuredChannelServesSessionsUntilClosed()
        {
            IDdServerFactory factory = new DdServerFactory<TestService>();
            factory.Open("127.0.0.1", "DataSync", new ChannelConfiguration { m_iPort = 18184 });
            ChannelFactory<IDataSyncronization> client = new ChannelFactory<IDataSyncronization>(
                new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:18184/DataSync");
            try
            {
                Assert.Equal("DataSync", factory.ServiceName());
                IDataSyncronization session = client.CreateChannel();
                // Only 2 bytes of the first write count, so the store holds 1, 2, 4 and Read with
                // room for 10 returns 3.
                session.Write(new byte[] { 1, 2, 3 }, 2);
                session.Write(new byte[] { 4 }, 1);
                byte[] buffer = new byte[0];
                Assert.Equal(3, session.Read(ref buffer, 10));
                Assert.Equal(new byte[] { 1, 2, 4 }, buffer);

                SInputChannel ic = new SInputChannel { bw = Bandwidth.Wide, res = Resolution.Bits16, type = InputChannelId.Microphone };
                Assert.Equal(new[] { "Wide|Bits16|Microphone", "German/Radiology" },
                    session.QueryUsers(ic, LanguageId.German, "Radiology"));
                ((IClientChannel)session).Close();
            }
            finally
            {
                factory.Close();
            }
            // A new channel after Close must fail, as nothing listens on the port any more.
            Assert.ThrowsAny<Exception>(() => client.CreateChannel().Write(new byte[] { 1 }, 1));
        }
    }
}
