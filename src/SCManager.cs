/*
 * Sets the recovery actions of an installed Windows service through the Service Control Manager in
 * Advapi32. Open acquires three handles in order: the manager, a lock on its database, and the
 * service. Close releases them, and SetFailureActions must be called between the two because it
 * uses the service handle. It builds a native SERVICE_FAILURE_ACTIONS struct with three SC_ACTION
 * entries and passes it to ChangeServiceConfig2A. Failures are reported as false rather than as
 * exceptions.
 */
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace TalleRia.InterActive.Internal
{
    public class SCManager
    {
        /// <summary>
        /// Each value equals the native SC_ACTION_TYPE code, so a FailureAction can be cast
        /// straight to that type.
        /// </summary>
        public enum FailureAction
        {
            None = (int)Advapi.SC_ACTION_TYPE.SC_ACTION_NONE,
            Reboot = (int)Advapi.SC_ACTION_TYPE.SC_ACTION_REBOOT,
            Restart = (int)Advapi.SC_ACTION_TYPE.SC_ACTION_RESTART,
            RunCommand = (int)Advapi.SC_ACTION_TYPE.SC_ACTION_RUN_COMMAND
        }

        /// <summary>
        /// These handles stay zero until Open obtains them, and Close does not reset them.
        /// </summary>
        System.IntPtr _hScm = System.IntPtr.Zero;
        System.IntPtr _hLock = System.IntPtr.Zero;
        System.IntPtr _hService = System.IntPtr.Zero;

        public bool Open(string machineName, string serviceName)
        {
            try
            {
                // Any handle that comes back zero throws into the catch, which closes whatever was
                // opened and returns false.
                _hScm = Advapi.OpenSCManagerA(machineName, null, (int)Advapi.SCM_ACCESS_TYPE.SC_MANAGER_ALL_ACCESS);
                if (_hScm == System.IntPtr.Zero)
                    throw new System.Exception();

                // This lock is held until Close releases it with UnlockServiceDatabase.
                _hLock = Advapi.LockServiceDatabase(_hScm);
                if (_hLock == System.IntPtr.Zero)
                    throw new System.Exception();

                _hService = Advapi.OpenServiceA(_hScm, serviceName, (int)Advapi.ACCESS_TYPE.SERVICE_ALL_ACCESS);
                if (_hService == System.IntPtr.Zero)
                    throw new System.Exception();
            }
            catch
            {
                Close();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Releases in reverse order of Open and ignores exceptions; a zero handle left by a
        /// partial Open is passed to the API as is.
        /// </summary>
        public void Close()
        {
            try
            {
                Advapi.CloseServiceHandle(_hService);
                Advapi.UnlockServiceDatabase(_hLock);
                Advapi.CloseServiceHandle(_hScm);
            }
            catch
            {
            }
        }
        /// <summary>
        /// The same delay is used for all three actions. Under the Win32 SC_ACTION and
        /// SERVICE_FAILURE_ACTIONS definitions, delay is in milliseconds and resetPeriod in
        /// seconds. Returns the API result, or false if any step throws.
        /// </summary>
        public bool SetFailureActions(FailureAction action1, FailureAction action2, FailureAction action3, string command, int delay, int resetPeriod)
        {
            
            bool result = false;
            try
            {
                Advapi.SERVICE_FAILURE_ACTIONS failureActions = new Advapi.SERVICE_FAILURE_ACTIONS();

                ScActionArray array = new ScActionArray();
                array.action1.Delay = delay;
                array.action1.Type = (Advapi.SC_ACTION_TYPE)action1;
                array.action2.Delay = delay;
                array.action2.Type = (Advapi.SC_ACTION_TYPE)action2;
                array.action3.Delay = delay;
                array.action3.Type = (Advapi.SC_ACTION_TYPE)action3;

                failureActions.dwResetPeriod = resetPeriod;
                failureActions.lpCommand = command;
                failureActions.lpRebootMsg = null;
                // Must match the three SC_ACTION fields of ScActionArray.
                failureActions.cActions = 3;

                // The actions are copied into unmanaged memory because the native struct holds a
                // pointer to them; the block is freed after the call.
                System.IntPtr unmanagedStruct = System.Runtime.InteropServices.Marshal.AllocHGlobal(
                                                      System.Runtime.InteropServices.Marshal.SizeOf(array));
                System.Runtime.InteropServices.Marshal.StructureToPtr(array, unmanagedStruct, true);
                failureActions.lpsaActions = unmanagedStruct;

                // SERVICE_FAILURE_ACTIONS is a class, so it is marshaled by reference as the
                // pointer the native call expects.
                result = Advapi.ChangeServiceConfig2A(_hService, (int)Advapi.INFO_LEVEL.SERVICE_CONFIG_FAILURE_ACTIONS, failureActions);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(unmanagedStruct);
            }
            catch
            {
                return false;
            }
            return result;
        }

        /// <summary>
        /// Sequential layout places the three entries back to back, matching a native array of
        /// three SC_ACTION structs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential), System.Serializable()]
        private class ScActionArray
        {

            // create array of 3 actions (need updating if cActions
            // changes)
            public Advapi.SC_ACTION action1 = new Advapi.SC_ACTION();
            public Advapi.SC_ACTION action2 = new Advapi.SC_ACTION();
            public Advapi.SC_ACTION action3 = new Advapi.SC_ACTION();
        }

        /// <summary>
        /// P/Invoke declarations for the ANSI entry points of the service control functions, plus
        /// the native types they use.
        /// </summary>
        private abstract class Advapi
        {
            [DllImport("Advapi32.dll")]
            public static extern System.IntPtr OpenSCManagerA(string lpMachineName, string lpDatabaseName, int dwDesiredAccess);

            [DllImport("Advapi32.dll")]
            public static extern System.IntPtr OpenServiceA(System.IntPtr hSCManager, string lpServiceName, int dwDesiredAccess);

            [DllImport("Advapi32.dll")]
            public static extern bool CloseServiceHandle(System.IntPtr handle);

            [DllImport("Advapi32.dll")]
            public static extern bool ChangeServiceConfig2A(System.IntPtr hService, int dwInfoLevel, SERVICE_FAILURE_ACTIONS lpInfo);

            [DllImport("Advapi32.dll")]
            public static extern System.IntPtr LockServiceDatabase(System.IntPtr scmHandle);

            [DllImport("Advapi32.dll")]
            public static extern bool UnlockServiceDatabase(System.IntPtr lockHandle);


            public enum ACCESS_TYPE : int
            {
                SERVICE_ALL_ACCESS = 983551,
                SERVICE_CHANGE_CONFIG = 0x00000002,
                SERVICE_ENUMERATE_DEPENDENTS = 0x00000008,
                SERVICE_INTERROGATE = 0x00000080,
                SERVICE_PAUSE_CONTINUE = 0x00000040,
                SERVICE_QUERY_CONFIG = 0x00000001,
                SERVICE_QUERY_STATUS = 0x00000004,
                SERVICE_START = 0x00000010,
                SERVICE_STOP = 0x00000020,
                SERVICE_USER_DEFINED_CONTROL = 0x00000100
            }
            public enum INFO_LEVEL : int
            {
                SERVICE_CONFIG_DELAYED_AUTO_START_INFO = 3,
                SERVICE_CONFIG_DESCRIPTION = 1,
                SERVICE_CONFIG_FAILURE_ACTIONS = 2,
                SERVICE_CONFIG_FAILURE_ACTIONS_FLAG = 4,
                SERVICE_CONFIG_PREFERRED_NODE = 9,
                SERVICE_CONFIG_PRESHUTDOWN_INFO = 7,
                SERVICE_CONFIG_REQUIRED_PRIVILEGES_INFO = 6,
                SERVICE_CONFIG_SERVICE_SID_INFO = 5,
                SERVICE_CONFIG_TRIGGER_INFO = 8
            }
            /// <summary>
            /// SCM access types
            /// </summary>
            public enum SCM_ACCESS_TYPE : int
            {
                SC_MANAGER_ALL_ACCESS = 0xF003F,//983103
                SC_MANAGER_CREATE_SERVICE = 0x0002,
                SC_MANAGER_CONNECT = 0x0001,
                SC_MANAGER_ENUMERATE_SERVICE = 0x0004,
                SC_MANAGER_LOCK = 0x0008,
                SC_MANAGER_MODIFY_BOOT_CONFIG = 0x0020,
                SC_MANAGER_QUERY_LOCK_STATUS = 0x0010
            }

            /// <summary>
            /// Field order follows the native struct: reset period, reboot message, command, action
            /// count, then the pointer to the actions.
            /// </summary>
            [StructLayout(LayoutKind.Sequential), System.Serializable()]
            public class SERVICE_FAILURE_ACTIONS
            {
                public int dwResetPeriod;
                public string lpRebootMsg;
                public string lpCommand;
                public int cActions;
                public System.IntPtr lpsaActions;
            }
            /// <summary>
            /// Each entry is two ints: the action type, then its delay.
            /// </summary>
            [StructLayout(LayoutKind.Sequential), System.Serializable()]
            public class SC_ACTION
            {
                public SC_ACTION_TYPE Type = 0;
                public int Delay;
            }
            public enum SC_ACTION_TYPE : int
            {
                SC_ACTION_NONE = 0,
                SC_ACTION_REBOOT = 2,
                SC_ACTION_RESTART = 1,
                SC_ACTION_RUN_COMMAND = 3
            }
        }
    }
} 
