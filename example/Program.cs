/*
 * Hosts UserStoreService through DdServerFactory and calls it as its own client, printing each
 * result or exception. Main fills the static user list from the arguments and sets
 * restart-on-failure actions for the installed service through SCManager. It then opens the host
 * on the configured port and builds a client whose scheme and binding match the host: net.tcp
 * without security, or HTTPS with a user name credential when --secured comes first. The host is
 * closed in finally, so it stops even when building the client throws.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using tFuture_smDataSyncClient;
using TalleRia.InterActive.Internal;

namespace Example
{
    // The caller's part: hosts UserStoreService with the library and calls it as its own client.
    // Usage: Example.exe [--secured] user...
    public static class Program
    {
        private static void Print(string call, Func<string> result)
        {
            try
            {
                Console.WriteLine("{0}: {1}", call, result());
            }
            catch (Exception exc)
            {
                Console.WriteLine("{0}: {1}: {2}", call, exc.GetType().Name, exc.Message);
            }
        }

        public static int Main(string[] args)
        {
            // Only the first argument is checked; with no arguments FirstOrDefault gives null, so
            // the channel stays unsecured.
            bool secured = args.FirstOrDefault() == "--secured";
            UserStoreService.Users = args.Skip(secured ? 1 : 0).ToArray();

            SCManager scm = new SCManager();
            // SetFailureActions runs only if Open succeeded; the SCManager test shows the
            // arguments as restart, restart, none, no command, 60000 ms before each action and a
            // reset period of 86400.
            bool failureActionsSet = scm.Open(null, Configuration.ServiceName) &&
                scm.SetFailureActions(SCManager.FailureAction.Restart, SCManager.FailureAction.Restart, SCManager.FailureAction.None, "", 60000, 86400);
            scm.Close();
            Console.WriteLine("Failure actions of service {0}: {1}", Configuration.ServiceName, failureActionsSet ? "set" : "not set");

            // An empty or missing setting falls back to the default port; a non-numeric one makes
            // int.Parse throw before anything is hosted.
            string port = Configuration.GetServerConfig(Configuration.BackendServerConfigKeys.Port);
            ChannelConfiguration config = new ChannelConfiguration
            {
                m_iPort = String.IsNullOrEmpty(port) ? (int)Configuration.DefaultPorts.BackendServerDefaultPort : int.Parse(port),
                m_bSecured = secured
            };
            DdServerFactory<UserStoreService> factory = new DdServerFactory<UserStoreService>();
            factory.Open("127.0.0.1", "DataSync", config);
            try
            {
                string address = String.Format("{0}://127.0.0.1:{1}/DataSync", secured ? "https" : "net.tcp", config.m_iPort);
                Binding binding = secured ? (Binding)new WSHttpBinding(SecurityMode.TransportWithMessageCredential, true) : new NetTcpBinding(SecurityMode.None);
                if (secured)
                    ((WSHttpBinding)binding).Security.Message.ClientCredentialType = MessageCredentialType.UserName;
                ChannelFactory<IDataSyncronization> client = new ChannelFactory<IDataSyncronization>(binding, address);
                client.Endpoint.Behaviors.Add(new ExtendedServiceBehavior());
                client.Credentials.UserName.UserName = Environment.UserName;
                client.Credentials.UserName.Password = "";
                Console.WriteLine("Serving {0} on {1}", DdServerFactory<UserStoreService>.ServiceName(), address);

                Print("QueryAllUsers", () => String.Join(", ", client.CreateChannel().QueryAllUsers()));
                Print("Write then Read", () =>
                {
                    // Write and Read share one channel so they reach the same per-session service
                    // instance; a new channel would get an empty store.
                    IDataSyncronization session = client.CreateChannel();
                    byte[] data = Encoding.UTF8.GetBytes("user data of " + String.Join(", ", UserStoreService.Users));
                    session.Write(data, data.Length);
                    byte[] buffer = new byte[0];
                    session.Read(ref buffer, 1024);
                    return Encoding.UTF8.GetString(buffer);
                });
                // Unless 'nobody' is among the users, CheckUser throws on the service and Print
                // shows that exception's type and message.
                Print("QueryConTexts(nobody)", () => String.Join(", ", client.CreateChannel().QueryConTexts("nobody", UserStoreService.Language)));
                client.Abort();
            }
            finally
            {
                factory.Close();
            }
            return 0;
        }
    }
}
