/*
 * Tracing helper that writes through SmIaTrace, tagging each line with the module and method names
 * given at construction. Creating one in a using block logs ENTER when the block starts and EXIT
 * when Dispose runs at its end. The Log methods add messages in between, each at its own severity.
 */
using System;
using System.Runtime.InteropServices;
using TalleRia.Interop.SmIa;

namespace TalleRia.InterActive.Internal
{
    ///////////////////////////////////////////////////////////////////////
    // ATTENTION: This class is NOT the equivalent of SmLog class in SmIa
    // Logging mechanism for SmDataSync, it wraps the SmIaTrace class
    // and not the SMLog class in SmIa
    ///////////////////////////////////////////////////////////////////////
    [ComVisible(false)]
    public class DataSyncLogger : System.IDisposable
    {
        private string moduleName;
        private string methodName;

        public DataSyncLogger(string moduleName, string methodName)
        {
            this.moduleName = moduleName;
            this.methodName = methodName;
            LogInfo(String.Format("ENTER {0}", methodName));
        }
        /// <summary>
        /// Same as the two-argument form, but appends message, such as the call's arguments, to the
        /// ENTER line.
        /// </summary>
        public DataSyncLogger(string moduleName, string methodName, string message)
        {
            this.moduleName = moduleName;
            this.methodName = methodName;
            LogInfo(String.Format("ENTER {0} {1}",methodName, message));
        }

        /// <summary>
        /// Releases nothing: Dispose only writes the EXIT line, and each further call writes
        /// another one.
        /// </summary>
        public void Dispose()
        {
            LogInfo(String.Format("EXIT {0} ", methodName));
        }

        public void LogInfo(string text)
        {
            SmIaTrace.Write(moduleName, methodName, text, SmIaErrorLevel.IaInfo);
        }

        public void LogWarning(string text)
        {
            SmIaTrace.Write(moduleName, methodName, text, SmIaErrorLevel.IaWarning);
        }

        public void LogError(string text)
        {
            SmIaTrace.Write(moduleName, methodName, text, SmIaErrorLevel.IaError);
        }

        public void LogFatalError(string text)
        {
            SmIaTrace.Write(moduleName, methodName, text, SmIaErrorLevel.IaFatal);
        }
    }
}
