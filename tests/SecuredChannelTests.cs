/*
 * Checks the secured host: it opens on HTTPS with custom user name validation and a reliable
 * session whose inactivity timeout comes from the settings, five minutes without them. The private
 * host field is read by reflection, and the protected binding factory is reached through a
 * subclass. The default is read in a separate AppDomain started with no settings.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Security;
using TalleRia.InterActive.Internal;
using Xunit;

namespace Backend.Tests
{
    public class SecuredChannelTests
    {
        private class BindingFactory : DdServerFactory<TestService>
        {
            public WSHttpBinding Secured() { return (WSHttpBinding)createBinding(true); }
        }

        private static ServiceHost OpenSecured(DdServerFactory<TestService> factory, int port)
        {
            factory.Open("127.0.0.1", "SecuredSync", new ChannelConfiguration { m_iPort = port, m_bSecured = true });
            // Reads the private field by name, so renaming it in DdServerFactory breaks this
            // lookup.
            return (ServiceHost)typeof(DdServerFactory<TestService>).GetField("_serviceHost", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(factory);
        }

        [Fact]
        public void SecuredChannelOpensOnHttpsWithUserValidation()
        {
            DdServerFactory<TestService> factory = new DdServerFactory<TestService>();
            ServiceHost host = OpenSecured(factory, 18443);
            try
            {
                Assert.Equal(CommunicationState.Opened, host.State);
                Assert.Equal("https://127.0.0.1:18443/SecuredSync", host.Description.Endpoints[0].Address.Uri.ToString());
                Assert.Equal(UserNamePasswordValidationMode.Custom, host.Credentials.UserNameAuthentication.UserNamePasswordValidationMode);
                WSHttpBinding binding = (WSHttpBinding)host.Description.Endpoints[0].Binding;
                Assert.True(binding.ReliableSession.Enabled);
                // Seven minutes is the value from the settings, distinct from the five-minute
                // default the next test checks.
                Assert.Equal(TimeSpan.FromMinutes(7), binding.ReliableSession.InactivityTimeout);
            }
            finally
            {
                factory.Close();
            }
        }

        private static void ReadSecuredTimeout()
        {
            // Runs in the other domain, so the value comes back through SetData rather than a
            // return.
            AppDomain.CurrentDomain.SetData("timeout", new BindingFactory().Secured().ReliableSession.InactivityTimeout);
        }

        [Fact]
        public void SessionTimeoutIsFiveMinutesWithoutTheSetting()
        {
            // The configuration file none.config gives the new domain no settings, so the binding
            // takes its default.
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = "none.config" };
            AppDomain domain = AppDomain.CreateDomain("WithoutSettings", null, setup);
            try
            {
                domain.DoCallBack(ReadSecuredTimeout);
                Assert.Equal(TimeSpan.FromMinutes(5), domain.GetData("timeout"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
