/*
 * Checks that SCManager opens a service by name and passes failure actions on. The service list is
 * set through an environment variable, and the native side's report is read from standard error,
 * which CaptureStandardError swaps for a temp file while the action runs.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using TalleRia.InterActive.Internal;
using Xunit;

namespace Backend.Tests
{
    public class SCManagerTests
    {
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        [DllImport("libc")]
        private static extern int dup(int fd);

        [DllImport("libc")]
        private static extern int dup2(int fd, int fd2);

        [DllImport("libc")]
        private static extern int close(int fd);

        // What native code writes to standard error while the action runs.
        private static string CaptureStandardError(Action action)
        {
            string path = Path.GetTempFileName();
            // Keeps a copy of the current standard error so it can be put back.
            int saved = dup(2);
            using (FileStream file = File.Create(path))
            {
                dup2((int)file.SafeFileHandle.DangerousGetHandle(), 2);
                try
                {
                    action();
                }
                finally
                {
                    // Restored in finally, so later output reaches the real standard error even
                    // when an assertion inside the action throws.
                    dup2(saved, 2);
                    close(saved);
                }
            }
            // Read only after the using block has closed the file.
            string text = File.ReadAllText(path);
            File.Delete(path);
            return text;
        }

        public SCManagerTests()
        {
            // Overwrite 1 replaces any earlier value; the variable holds for the whole process,
            // not just this test.
            setenv("ADVAPI32_STUB_SERVICES", "OtherService," + Configuration.ServiceName, 1);
        }

        [Fact]
        public void FailureActionsReachTheServiceControlManager()
        {
            SCManager scm = new SCManager();
            string report = CaptureStandardError(() =>
            {
                Assert.True(scm.Open(null, Configuration.ServiceName));
                Assert.True(scm.SetFailureActions(SCManager.FailureAction.Restart, SCManager.FailureAction.Restart, SCManager.FailureAction.None, "notify.cmd", 60000, 86400));
                scm.Close();
            });
            Assert.Contains("failure actions of SmDataDistribution: reset period 86400, command 'notify.cmd', " +
                "Restart after 60000 ms, Restart after 60000 ms, None after 60000 ms", report);
        }

        [Fact]
        public void UnknownServiceIsRefusedAndTheDatabaseUnlocked()
        {
            // The name is not in the list, so Open fails; the following Open must still succeed,
            // showing the failed one left the database unlocked.
            Assert.False(new SCManager().Open(null, "SmData"));
            SCManager scm = new SCManager();
            Assert.True(scm.Open(null, Configuration.ServiceName));
            scm.Close();
        }
    }
}
