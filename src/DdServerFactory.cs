/*
 * Hosts service type C as a WCF service over net.tcp, or https when secured, exposing the
 * IDataSyncronization contract. The address is built from ip, port and channel name. Open(ip,
 * channel, configuration) stores the address and then calls Open(bool), which builds the
 * ServiceHost with the ServerFactory helpers. Close tears the host down so that a later Open can
 * build a new one.
 */
using System;
using tFuture_smDataSyncClient;
using System.ServiceModel.Channels;
using TalleRia.InterActive.Internal;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel;

namespace TalleRia.InterActive.Internal
{
	// The installed windows services will register themself as DataSync service container
	// With SM DataSync Optimizer, the DataSync service will be the Cache service managing the bridge between the Backend & cached service(s)
	public class DdServerFactory<C> : ServerFactory, IDdServerFactory where C : class
    {
        private static string ms_sModuleName = "DataSync.DdServerFactory";
        private ServiceHost _serviceHost;
        /// <summary>
        /// Static, so it is shared by every instance with the same C; ServiceName returns the
        /// channel from the latest Open.
        /// </summary>
        private static string _channel = null;
        private string _channelName;
        private ChannelConfiguration _config;

        public void Open(string ip, string channel, ChannelConfiguration configuration)
        {
            using (new DataSyncLogger(ms_sModuleName, "Open", String.Format("{0}, {1}, {2}, {3}", ip, channel, configuration.m_iPort, configuration.m_bSecured)))
            {
                _channel = channel;
                _channelName = String.Format("{0}://{1}:{2}/{3}", configuration.m_bSecured == true ? "https" : "net.tcp", ip, configuration.m_iPort.ToString(), channel);
                _config = configuration;

                Open(configuration.m_bSecured);
            }
        }

        /// <summary>
        /// Relies on _channelName set by the other Open, and does nothing while a host already
        /// exists.
        /// </summary>
        public void Open(bool secured)
        {
            using (new DataSyncLogger(ms_sModuleName, "Open"))
            {
                if (_serviceHost != null)
                    return;

                _serviceHost = new ServiceHost(typeof(C), new Uri(_channelName));
                _serviceHost.AddServiceEndpoint(typeof(IDataSyncronization), createBinding(secured), _channelName);
                _serviceHost.Description.Behaviors.Add(new ExtendedServiceBehavior());
                _serviceHost.OpenTimeout = TimeSpan.MaxValue; 

                // Credentials, quotas and throttling are set before Open because WCF reads the
                // description when the host opens. increaseMaxContent must also follow
                // AddServiceEndpoint so that it sees the endpoint.
                setUserAutentication(secured, _serviceHost);
                increaseMaxContent(_serviceHost);
                _serviceHost.Open();
            }
        }

        public static string ServiceName()
        {
            using (new DataSyncLogger(ms_sModuleName, "ServiceName"))
            {
                return _channel;
            }
        }

        string IDdServerFactory.ServiceName()
        {
            return ServiceName();
        }

        public void Close()
        {
            using (DataSyncLogger l = new DataSyncLogger(ms_sModuleName, "Close"))
            {
                if (_serviceHost != null)
                {
                    l.LogInfo("Unregistering channel '" + _serviceHost.ToString() + "' ...");

                    try
                    {
                        _serviceHost.Close();  // Stop everything gracefully

                        _serviceHost = null;
                    }
                    catch (Exception exc)
                    {
                        // When closing fails, the host is aborted, dropped and the error rethrown,
                        // so the factory can still be opened again.
                        _serviceHost.Abort();
                        _serviceHost.Close();

                        _serviceHost = null;
                        l.LogError("Error closing WCF channel. " + exc.ToString());
                        throw;
                    }


                    l.LogInfo("Channel unregistered.");

                    l.LogInfo("Triggering final garbage collection ...");

                    // Collects right after the host is released so that its finalizers run before
                    // Close returns.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
        }
    } 
} 
