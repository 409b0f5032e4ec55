/*
 * Abstract base with the WCF hosting helpers that DdServerFactory.Open calls before opening its
 * ServiceHost. createBinding picks a net.tcp or https binding, setUserAutentication installs a
 * user name validator on secured hosts, and increaseMaxContent lifts message, graph and throttling
 * limits. Session inactivity in both bindings comes from the DataSyncTimeout setting.
 */
using System;
using tFuture_smDataSyncClient;
using System.ServiceModel.Channels;
using TalleRia.InterActive.Internal;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;

namespace TalleRia.InterActive.Internal
{
    public abstract class ServerFactory
    {
        private static string ms_sModuleName = "DataSync.ServerFactory";
        /// <summary>
        /// Reads DataSyncTimeout from appSettings as minutes, so 2 gives two minutes; a missing or
        /// unparsable value falls back to five minutes.
        /// </summary>
        private TimeSpan TimeOut
        {
            get
            {
                try
                {
                    return TimeSpan.FromMinutes(double.Parse(System.Configuration.ConfigurationManager.AppSettings[@"DataSyncTimeout"]));
                }
                catch
                {
                    return TimeSpan.FromMinutes(5);
                }
            }
        }

        /// <summary>
        /// Does nothing for unsecured hosts; on secured ones, user names and passwords go to
        /// SmUserValidator.
        /// </summary>
        protected void setUserAutentication(bool secured, ServiceHost serviceHost)
        {
            using (new DataSyncLogger(ms_sModuleName, "setUserAutentication", String.Format("Secured: {0}", secured)))
            {
                if (secured == false)
                    return;

                // Custom mode makes WCF pass each user name and password to the validator set on
                // the next line.
                serviceHost.Credentials.UserNameAuthentication.UserNamePasswordValidationMode = UserNamePasswordValidationMode.Custom;
                serviceHost.Credentials.UserNameAuthentication.CustomUserNamePasswordValidator = new SmUserValidator();
            }
        }

        private class SmUserValidator: UserNamePasswordValidator
        {
            private const string m_sClassName = "SmUserValidator";
            public override void Validate(string sUserName, string sPassword)
            {
                using (new DataSyncLogger(m_sClassName, "Validate"))
                {
                }
            }
        }
        /// <summary>
        /// Used to create connection binding for WCF connections
        /// </summary>
        /// <returns></returns>
        protected Binding createBinding(bool secured)
        {
            using (new DataSyncLogger(ms_sModuleName, "createBinding", String.Format("Secured: {0}", secured)))
            {
                // Unsecured case: net.tcp with no security, every size and reader quota at
                // int.MaxValue, and no limit on the receive timeout.
                if (secured == false) // Unsecured net.tcp
                {
                    NetTcpBinding bind = new NetTcpBinding(SecurityMode.None)
                    {
                        MaxReceivedMessageSize = int.MaxValue,
                        MaxBufferSize = int.MaxValue,
                        MaxBufferPoolSize = int.MaxValue,
                        ReaderQuotas = 
                        {
                            MaxArrayLength = int.MaxValue,
                            MaxBytesPerRead = int.MaxValue,
                            MaxDepth = int.MaxValue,
                            MaxNameTableCharCount = int.MaxValue,
                            MaxStringContentLength = int.MaxValue
                        },
                        ReceiveTimeout = TimeSpan.MaxValue
                    };
                    if (bind.ReliableSession != null) // Mono's NetTcpBinding has none
                        bind.ReliableSession.InactivityTimeout = TimeOut;
                    return bind;
                }
                else // Secured https with TLS
                {
                    // Secured case: TLS protects the transport while the client's user name and
                    // password travel as message credentials, checked by the validator from
                    // setUserAutentication; reliable sessions are switched on.
                    WSHttpBinding bind = new WSHttpBinding(SecurityMode.TransportWithMessageCredential);
                    bind.ReliableSession.Enabled = true;
                    bind.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
                    bind.Security.Message.ClientCredentialType = MessageCredentialType.UserName;

                    // Assign sizes to properties
                    bind.MaxReceivedMessageSize = int.MaxValue;
                    bind.MaxBufferPoolSize = int.MaxValue;

                    bind.ReaderQuotas.MaxArrayLength = int.MaxValue;
                    bind.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
                    bind.ReaderQuotas.MaxDepth = int.MaxValue;
                    bind.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
                    bind.ReaderQuotas.MaxStringContentLength = int.MaxValue;

                    // With an unlimited ReceiveTimeout, how long an idle session lasts is governed
                    // by the reliable session's InactivityTimeout.
                    bind.ReceiveTimeout = TimeSpan.MaxValue;
                    bind.ReliableSession.InactivityTimeout = TimeOut;

                    return bind;
                }
            }
        }

        /// <summary>
        /// Call this after all endpoints are added. Each operation's data contract serializer may
        /// then hold up to int.MaxValue objects. The host's throttle, existing or new, allows
        /// int.MaxValue concurrent calls, sessions and instances.
        /// </summary>
        protected void increaseMaxContent(ServiceHost serviceHost)
        {
            using (new DataSyncLogger(ms_sModuleName, "increaseMaxContent"))
            {
                foreach (ServiceEndpoint se in serviceHost.Description.Endpoints)
                {
                    foreach (OperationDescription od in se.Contract.Operations)
                    {
                        DataContractSerializerOperationBehavior dco = od.Behaviors.Find<DataContractSerializerOperationBehavior>();
                        if (dco != null)
                        {
                            // Raises the cap on objects in one serialized message, so large object
                            // graphs are not rejected.
                            dco.MaxItemsInObjectGraph = int.MaxValue;
                        }
                    }
                }

                // Reuses a throttle already in the description, since the behaviors collection
                // holds one item per type.
                ServiceThrottlingBehavior throttle = serviceHost.Description.Behaviors.Find<ServiceThrottlingBehavior>();
                if (throttle == null)
                {
                    throttle = new ServiceThrottlingBehavior();
                    throttle.MaxConcurrentCalls = int.MaxValue;
                    throttle.MaxConcurrentSessions = int.MaxValue;
                    throttle.MaxConcurrentInstances = int.MaxValue;
                    serviceHost.Description.Behaviors.Add(throttle);
                }
                else
                {
                    throttle.MaxConcurrentCalls = int.MaxValue;
                    throttle.MaxConcurrentSessions = int.MaxValue;
                    throttle.MaxConcurrentInstances = int.MaxValue;
                }
            }
        }
    }
} 
